/*
 * Connection status codes whose values 1000 to 1015 match ConnectionProgressStatus in both name
 * and number; later ones differ, and 1019 to 1022 and 1025 to 1027 are unused, so casting such a
 * number yields an unnamed value.
 */
namespace AlmeVio
{
    public enum CodeEngineConnectionProgressStatus
    {
        Connecting = 1000,
        Authenticating = 1001,
        AuthenticationCancelled = 1002,
        AuthenticationSuccess = 1003,
        ConnectionSuccess = 1004,
        WaitingforthePermission = 1005,
        PermissionDenied = 1006,
        PermissionGranted = 1007,
        SetStartTime = 1008,
        ConnectionType = 1009,
        ChatStarted = 1010,
        ChatClosed = 1011,
        FTUStarted = 1012,
        FTUClosed = 1013,
        CodecClosed = 1014,
        ConnectionFlowUpdate = 1015,
        RDPSwitchSession=1016,
        ProxyServerFail = 1017,
        InvalidToken = 1018,
        LaunchClassicFT = 1023,
        LaunchClassicWhiteBoard = 1024,
        ShowSessionStartNotification = 1028,
        ShowSessionEndNotification = 1029
    }
}
