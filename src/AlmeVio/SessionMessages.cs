using System;
using System.Diagnostics;
using System.IO.Pipes;
using System.Runtime.InteropServices;

#pragma warning disable 1591

namespace AlmeVio
{
    /// <summary>
    /// The host of this session, from App.CmdLineArgs with its Base64 values decoded.
    /// </summary>
    public class HostDetailsMessage
    {
        public string macId;
        public string username;
        public string ownerTopicId;
        public string hostDesc;
        public string brokerServer;
        public string hostIp;
        public string host_publicip;
        public string hostVersion;
        public string hostOSVersion;
        public string host_os;
        public string proxy;
        public string viewerAccessToken;
        public string webLoginUser;
        public string flag12;
    }

    /// <summary>
    /// One codec engine that this launcher started, with the pipe it talks over.
    /// </summary>
    public class CodeEngineConnectionDetails
    {
        public string MachineID { get; set; }
        public string UserTopic { get; set; }
        public PerformanceHostConnectionState ConnectionState { get; set; }
        public int ProccessID { get; set; }
        public bool IsConnected { get; set; }
        public string ProxyServer { get; set; }
        public Process ViewerProcess { get; set; }
        public string PolicyUniqueId { get; set; }
        public bool EnableFT { get; set; }
        public NamedPipeServerStream NamedPipeServer { get; set; }
    }

    public class AuthenticationCredentials
    {
        public string HostPersonalKeyEntered { get; set; }
        public string HostProfileUsernameEntered { get; set; }
        public string HostProfilePasswordEntered { get; set; }
        public bool IsHostAuthenticationRemembered { get; set; }
    }

    /// <summary>
    /// A message from the host on the codec websocket: msg is "command?key=value&amp;...".
    /// </summary>
    public class PerformanceHostWebsocketJson
    {
        public string msg { get; set; }
        public string from_machine_id { get; set; }
        public string from_username { get; set; }
    }

    public class PerformanceHostMsgTo
    {
        public string message_type { get; set; }
        public string to_machine_id { get; set; }
        public string to_username { get; set; }
        public PerformanceHostMessageDetails message_details { get; set; }
    }

    public class PerformanceHostMessageDetails
    {
        public string msg { get; set; }
        public string viewer_username { get; set; }
        public string viewer_topicid { get; set; }
    }

    /// <summary>
    /// The startHost query, in this order.
    /// </summary>
    public class PerformanceHostMessageDetailProperties
    {
        public string machineId { get; set; }
        public string userName { get; set; }
        public string viewerVersion { get; set; }
        public string remoteOS { get; set; }
        public string viewerIp { get; set; }
        public string hostName { get; set; }
        public string viewerName { get; set; }
        public string registeredEmailId { get; set; }
        public string fileTransferAuth { get; set; }
        public string enableAuth { get; set; }
        public string personalKey { get; set; }
        public string userNameWin { get; set; }
        public string password { get; set; }
        public string connectionId { get; set; }
        public string enableFT { get; set; }
        public string enableRemotePrint { get; set; }
        public string lut { get; set; }
        public string lst { get; set; }
    }

    /// <summary>
    /// The host's startViewer answer.
    /// </summary>
    public class PerformanceHostDeatils
    {
        public string serverUrl { get; set; }
        public bool useSSL { get; set; }
        public string sessionKey { get; set; }
        public string connectionId { get; set; }
        public string hostVersion { get; set; }
        public string deploymentId { get; set; }
        public string policyUniqueId { get; set; }
        public bool enableFT { get; set; }
        public bool enableUDP { get; set; }
        public bool enableClipboard { get; set; }
        public bool enableRestart { get; set; }
        public bool enableRecording { get; set; }
        public bool enableChat { get; set; }
        public bool enableWhiteboard { get; set; }
        public bool enableBHS { get; set; }
        public bool enableTakeScreenshot { get; set; }
        public bool enableBlockInput { get; set; }
        public bool enableRemoteSound { get; set; }
        public bool lockOnSessionEnd { get; set; }
    }

    /// <summary>
    /// RPCCodecEngine.exe's command line: each property is one --name=value, in this order.
    /// </summary>
    public class PerformanceConnectionCommandLineArgs
    {
        public int enableConsole { get; set; }
        public string appMode { get; set; }
        public string url { get; set; }
        public int useSSL { get; set; }
        public string userName { get; set; }
        public string machineId { get; set; }
        public string machineDesc { get; set; }
        public string token { get; set; }
        public int enableUDP { get; set; }
        public int enableClipboard { get; set; }
        public int udpSwitchingDelay { get; set; }
        public int enableFileTransfer { get; set; }
        public int enableRemotePrint { get; set; }
        public string hostIP { get; set; }
        public string tokenOwner { get; set; }
        public string sessionKey { get; set; }
        public string connectionId { get; set; }
        public string remoteVersion { get; set; }
        public string viewerName { get; set; }
        public int parentProcessId { get; set; }
        public uint hardwareStatus { get; set; }
        public int enableChat { get; set; }
        public int enableWhiteboard { get; set; }
        public int enableRecording { get; set; }
        public int enableBHS { get; set; }
        public int enableTakeScreenshot { get; set; }
        public int enableBlockRemoteInput { get; set; }
        public int enableRestart { get; set; }
        public int inactivityTimeout { get; set; }
        public int enableAutoLogin { get; set; }
        public int enableRemoteSound { get; set; }
        public int enableLockOnSessionEnd { get; set; }
        public int enableAutoRecording { get; set; }
        public int attendedAccess { get; set; }
        public string deploymentId { get; set; }
        public string policyId { get; set; }
        public string recordingPath { get; set; }
        public string encryptKeySelectMode { get; set; }
        public int enableClassicFT { get; set; }
        public int enableClassicWhiteboard { get; set; }
        public string enableScheduledAccess { get; set; }
        public string enableBHSBRIScheduledAccess { get; set; }
        public string scheduledStartTime { get; set; }
        public string scheduledEndTime { get; set; }
        public string sessionDisconnectOnSheduleEnd { get; set; }
        public string notifyUserBeforeSessionEnd { get; set; }
    }

    public class PerformanceRequestPermissionMsgDetails
    {
        public string permissionStatus { get; set; }
    }

    public class PerformanceAuthFailMsgDetails
    {
        public bool isAuthenticated { get; set; }
        public int waitTime { get; set; }
        public bool isLocked { get; set; }
        public string authenticatedType { get; set; }
        public bool hostLoggedInDifferentAccount { get; set; }
    }

    public class PerformanceSessionIDMsgDetails
    {
        public string sessionId { get; set; }
    }

    public class HostLoggInStateMessageTo
    {
        public string message_type { get; set; }
        public string to_machine_id { get; set; }
        public string to_username { get; set; }
        public HostLoggInStateMessageToDetails message_details { get; set; }
    }

    public class HostLoggInStateMessageToDetails
    {
        public string type { get; set; }
        public string operation { get; set; }
        public string connection_type { get; set; }
        public string scheduler_uid { get; set; }
    }

    /// <summary>
    /// The host's logged-in-state reply: state "0" logged in, "1" locked, "2" signed out or busy.
    /// </summary>
    public class HostLoggInResultDetails
    {
        public string type { get; set; }
        public string operation { get; set; }
        public string state { get; set; }
        public string from_machine_id { get; set; }
        public string idle_time { get; set; }
    }

    public class HostConnectionTimer
    {
        public ResponseFromHostMessageTo Operation { get; set; }
        public string HostMachineID { get; set; }
    }

    public class FTMessageTO
    {
        public string message_type { get; set; }
        public string to_machine_id { get; set; }
        public string to_username { get; set; }
        public FTMessageToDetails message_details { get; set; }
    }

    /// <summary>
    /// The file transfer connect request; fields left null are not for the host's version.
    /// </summary>
    public class FTMessageToDetails
    {
        public string type { get; set; }
        public string hostdesc { get; set; }
        public string conntype { get; set; }
        public string vproxy { get; set; }
        public string hostOsname { get; set; }
        public string hostOspass { get; set; }
        public string reconnect { get; set; }
        public string allow_deny { get; set; }
        public string localip { get; set; }
        public string ip { get; set; }
        public string emailid { get; set; }
        public string unicode { get; set; }
        public string viewer_u_desc { get; set; }
        public string firstname { get; set; }
        public string use_old_websocket { get; set; }
    }

    /// <summary>
    /// The file transfer request sent straight to the host's service on the LAN, as raw bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct HostDiscovery
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] public string m_hostDesc;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string m_hostIP;
        public int m_msgType;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] public string m_userName;
        public int m_port;
        public int m_ViewerType;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] public string m_firstName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] public string m_hostOsname;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] public string m_hostOspass;
        public int m_reconnect;
        public int m_WinAutoLogin;
        public int m_allowDenySupport;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string m_LocalIP;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] public string m_EmailID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] public string m_proxyTopic;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)] public string m_viewerToken;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] public string m_viewer_u_desc;
    }
}
