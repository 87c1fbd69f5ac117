/*
 * Command codes at 1017 to 1025, and general session commands at 2001 to 2005.
 */
namespace AlmeVio
{
    public enum CalvaBexPerformanceCommand
    {
        ConnectToHost=1017,
        ExitApp=1018,
        ConnectToChat=1019,
        ConnectToFTU=1020,
        Restart=1021,
        RestartSafeMode=1022,
        CancelConnection=1023,
        SendErrorReport=1024,
        CancelFTConnection=1025
    }

    public enum CalvaBexPerformanceGeneralCommands
    {
        SessionId = 2001,  
        WindowsLogin = 2002,
        UserWebSettingChange = 2003,
        UACModeSendAdminStatus = 2004,
        CloseAllAppBeforeExit = 2005
    }
}
