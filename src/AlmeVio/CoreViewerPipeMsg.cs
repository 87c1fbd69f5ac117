/*
 * Integer codes for messages to and from the core viewer, grouped in ranges: broadcasts at 10 to
 * 12, multi-monitor at 500, connection progress and errors from 1001, whiteboard at 1020, general
 * notifications from 2003, and one high code for reconnecting as administrator.
 */
using System;
using System.IO.Pipes;
using System.Windows;
using System.Runtime.InteropServices.ComTypes;
namespace AlmeVio
{
    public enum CoreViewerPipeMsg
    {
        DefaultValue = 0,

        //broad cast messages
        BroadCastMsg    = 10,
        AttendedBroadCastMsg    = 11,
        FileTransferBroadCastMsg    = 12,


        //connection
        MultiMonitor    = 500,

        //Progress messages
		Connecting = 1001,
		Authenticated = 1002,
		Authenticating = 1004,

		RetryConnection = 1007,
		
		CancellConnection = 1011,

		//Connection msg
		UnableToConnectError = 1014,
		EnterValidKeyError = 1015,
		UnableToConnectTryAgainError = 1016,
		ConnectionFailureError = 1017,
		TooManyFailedAttemptsError = 1021,
		BlockTimeError = 1030,
		IPBlockError = 1031,
		RefusedConnection = 1032,
        WaitingForRemoteUser=1033,
		
		/// <summary>
		/// CoreViewerClosed is 1018 though it is listed after 1033, so a new code must be checked
		/// against the whole list, not just its group.
		/// </summary>
		CoreViewerClosed=1018,
        
        // Whiteboard
        ShowWhiteBoardPopup = 1020,

        //general messages
        ShowScreenShotNotification=2003,
        
        TokenValidationFailedLogout = 2004,

        ShowPrintScreenPopup = 2024,
        ShowWhiteBoardErrorPopup = 2025,
        CloseWhiteBoardErrorPopup = 2027,
        LaunchClassicChat = 2028,
        ShowSessionStartEndNotification = 2029,

        //Scheduled Support
        ReConnectAsAdmin=87983

	}

}
