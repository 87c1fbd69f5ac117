namespace AlmeVio
{
    public class PredefinedElements
    {
        #region Filed Declaration

        public const int Windows = 1;
        public const int Mac = 2;
        public const int Linux = 6;
        public const int Android = 4;
        public const int IOS = 5;
        public const int Web = 7;

        #region Host 
        public const int WindowsHostCompactUIVersion = 7689;
        #endregion

        #region Performance Optimization
        public const int RPC_HOST_STATE_TIME_OUT = 15000;
        public const int PERFORMANCE_HOST_SERVICE_DEEPINTEGRATION_WIN_VERSIONSUPPORT = 7691;
        public const string RPC_HOST_STATE_OP_FT = "file_transfer";
        public const string RPC_HOST_STATE_OP_WHITEBOARD = "whiteboard";
        public const string RPC_HOST_STATE_OP_CHAT = "chat";
        public const string RPC_HOST_STATE_OP_SCH_CONNECTION = "scheduler_connection";
        public const string RPC_WEBSOCKET_GET_HOST_LOGGED_IN_STATE = "get_logged_in_state";
        public const string RPC_WEBSOCKET_HOST_LOGGED_IN_STATE = "hostlogin_state";
        public const string RPC_WEBSOCKET_UPDATE_USER_COMPUTR_SETTINGS = "update_user_computer_settings";
        public const string RPC_WEBSOCKET_CURRENT_HOST_LOGGED_IN_STATE = "current_hostlogin_state";
        public const string RPC_HOST_STATE_LOGGEDIN = "0";
        public const string RPC_HOST_STATE_LOCK = "1";
        public const string RPC_HOST_STATE_SIGNOUT = "2";
        #endregion

        #region Scheduler Host
        public const int WindowsHostSchedulerVersion = 7691;
        public const int MacHostSchedulerVersion = 7738;
        public const int LinuxHostSchedulerVersion = 5102;

        #endregion

        #region etc
        public const int NOTIFICATION_TIME_OUT = 5; //Notification timeout,
        public const int SCH_NOTIFICATION_TIME_OUT = 15; //Notification timeout,
        #endregion

        #endregion
    }
}
