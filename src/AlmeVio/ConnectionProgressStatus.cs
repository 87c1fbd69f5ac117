/*
 * Status codes reported while a connection runs, from 1000 to 1045 in steps of one: connection and
 * authentication stages, permission, chat and FTU start and close, busy or unready host cases,
 * codec fallbacks to a regular connection, error report upload, and FT host failures.
 */
namespace AlmeVio
{
    public enum ConnectionProgressStatus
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
        /// <summary>
        /// From here the numbers part from CodeEngineConnectionProgressStatus, where 1016 is
        /// RDPSwitchSession and InvalidToken is 1018, so a value must never be cast from one enum
        /// to the other by number.
        /// </summary>
        InvalidToken = 1016,
        HostNotReady = 1017,
        BrokerNotReady = 1018,
        FTUErrorLogOffState = 1019,
        SwitchToRegularAsNoSuchHost = 1020,
        PreviousConnectionRequestInProgress = 1021,
        PreviousHostConnectionExits = 1022,
        HostInConnectionStateAsHostOffine = 1023,
        HostConnectionRequestReceived = 1024,
        PreviousFTRequestInProgress = 1025,
        FTInSessiont = 1026,
        PreviousChatRequestInProgress = 1027,
        Codec30TimeOutSwitchToRegular = 1028,
        CodecWebsocketNotReadySwitchToRegular = 1029,
        CodecInvalidTokenErrorSwitchToRegular = 1030,
        SendErrorReportStarted = 1031,
        PreviousErrorReportRequestInProgress = 1032,
        Codecnoerrorreportstoupload = 1033,
        CodecErrorreportsendingfailed = 1034,
        Codecpercentage = 1035,
        Codecuploadpath = 1036,
        FTHostNotReady = 1037,
        FTHostDetailsNotAvailable = 1038,
        FTAuthCancelled = 1039,
        FTHostOffline = 1040,
        FTHostAndViewerSame = 1041,
        FTHost30secRequestTimeout = 1042,
        FTHostWebsocketconnectionNotReady = 1043,
        FTHostBrokerNotReady = 1044,
        FTHostTokenInvalid = 1045,
    }
}
