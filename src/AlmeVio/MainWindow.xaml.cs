/*
 * A WPF window that launches viewer-side tools and links them to a separate core viewer process.
 * ListenToCoreviewerPipe starts a named-pipe server once and a reader thread. That thread takes
 * '|'-separated messages from a shared queue, parses the first field as a CoreViewerPipeMsg and
 * dispatches it to the chat, whiteboard, notification or close handlers. Chat is started in two
 * ways: by sending MESSAGE_TO JSON to the host over the websocket, and by launching Chat.exe with
 * a quoted, query-string-style argument. The performance-viewer path sets install paths, feature
 * flags and a per-machine settings JSON, and copies saved credentials between that JSON and an XML
 * host-description store. Most members read the shared objHostDetails and App state, so these must
 * be filled before the handlers run.
 */
using CalvaBexAppLauncher;
using ZaldaRio;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System.Reflection;
using WebSocketSharp;
using WebSocketSharp.Server;
using System.Management;
using System.Web;
using ZaldaRio.Properties;
using System.Windows.Documents;
using System.Timers;
using System.Diagnostics.Eventing.Reader;
using Path = System.IO.Path;
using Timer = System.Timers.Timer;

namespace AlmeVio
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Called by GetHandleWindow with a null class name, so it matches on the exact window
        /// title only and returns IntPtr.Zero when no window has that title.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// Winsock htonl converts a 32-bit value from host byte order to network (big-endian) byte
        /// order.
        /// </summary>
        [DllImport("ws2_32.dll")]
        private static extern int htonl(int hostLong);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Fills the struct with the current time-zone rules; SetLastError lets
        /// Marshal.GetLastWin32Error report why a call failed.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern uint GetTimeZoneInformation(out TIME_ZONE_INFORMATION lpTimeZoneInformation);

        /// <summary>
        /// Returns true when the system reports an internet connection; Description receives
        /// connection flags and ReservedValue must be 0.
        /// </summary>
        [DllImport("wininet.dll")]
        private static extern bool InternetGetConnectedState(out int Description, int ReservedValue);

        /// <summary>
        /// Holds the chat process most recently started by either chat launch path; each launch
        /// overwrites it.
        /// </summary>
        private Process ChatProcess;
        /// <summary>
        /// Assembly directory with a trailing backslash, set in InitializePerformanceViewer; the
        /// classic chat launch appends a subfolder by plain concatenation, so it depends on that
        /// trailing separator.
        /// </summary>
        private string appPath;
        private RPCMessageBox msgboxFTDisable;

        /// <summary>
        /// Platform codes are not in declaration order (Android is 4, Linux is 6), so compare
        /// against the named constants rather than assuming a sequence.
        /// </summary>
        public const int Windows = 1;
        public const int Mac = 2;
        public const int Linux = 6;
        public const int Android = 4;
        public const int IOS = 5;
        public const int Web = 7;

        #region Deep Integration Flags
        public const string PERFORMANCE_DEEPINTEGRATION_WIN_PERFVEIWERVERSION = "1.0.282.0";
        public const string START_HOST = "startHost";
        public const string START_VIEWER = "startViewer";
        public const int DEEPINTEGRATION_WINDOWS_VERSIONSUPPORT = 7689;
        public Process CodecProcess = null;
        DispatcherTimer ErrorMsgUpdateTimer = null;
        public HostKeyPopUp objHostKeyPopUp;

        int WaitTime = 30;
        RPCMessageBox msgboxFileTransferError;
        RPCMessageBox msgboxChatError;
        RPCMessageBox msgboxWhiteBoardError;
        public Timer CodecEngineResponseWaitTimer = null;
        public bool IsDeepIntPerfConnectionSuccess = false;

        //----------- IPC -------------
        CoreViewerPipeServer CoreViewerPipeServer;
        /// <summary>
        /// Collects connection details of performance viewer sessions.
        /// </summary>
        public List<CodeEngineConnectionDetails> PerformanceViewerSessionDetailsList = new List<CodeEngineConnectionDetails>();

        private uint PerformanceHardWareStatus = 0;
        #endregion

        #region Authentication Credentails
        private AuthenticationCredentials hostAuthenticationCredentials;
        #endregion

        //---------- Performance viewer websocket connection ---------------------

        RPCWebSocketClientCodec objRPCWebSocketClientCodec;
        public const string RPC_INI_BROKER1 = "broker1.example";

        /// <summary>
        /// Starts at zero; counts reconnect attempts after the viewer-side websocket drops.
        /// </summary>
        int ViewerSideWebscoketDisconnectRetryCount;

        public int m_proxyPort;

        #region Webopener variables
        public const string LAN_CONNECTION = "GO_LAN";
        public const string TCP_CONNECTION = "GO_TCP";
        public const string UDP_CONNECTION = "GO_UDP";
        public const string RPC_INI_SEC_GEN = "General Settings";

        private RPCWebSocketClientCodec objRPCWebSocketClient;
        private HostDetailsMessage objHostDetails;
        #endregion

        DispatcherTimer dispatcherTimer1032;
        DispatcherTimer dispatcherTimer1033;

        ResourceSchedulerGroup ResourceSchedulerGroupItem;
        public bool isClassicConnectionSuccess = false;

        #region --------------------------------IPC----------------------------------------------------
        /// <summary>
        /// Creates the pipe server at most once per window: the null check makes repeat calls only
        /// log. objHostDetails must already be set, because a null there throws before the server
        /// exists and the exception is only logged.
        /// </summary>
        private void ListenToCoreviewerPipe()
        {
            try
            {
                Log.WriteErrorLog("ListenToCoreviewerPipe Started.");
                if (CoreViewerPipeServer == null)
                {
                    // For a macId of "ABC" the name is "ApplauncherPipe_ABC" and the server
                    // listens on \\.\pipe\RPCApplauncherPipe_ABC.
                    string pipeName = "ApplauncherPipe_" + objHostDetails.macId;

                    IniFile ini = new IniFile("RPCSettings.ini");
                    // The ini gets the short name without the "\\.\pipe\RPC" prefix, so whoever
                    // reads it must add that prefix to reach this server.
                    ini.Write("Pipe", pipeName, objHostDetails.macId);
                    CoreViewerPipeServer = new CoreViewerPipeServer
                    {
                        PipeName = @"\\.\pipe\RPC" + pipeName
                    };

                    CoreViewerPipeServer.Start();
                    Log.WriteErrorLog("CreateCoreviewerPipe created [" + pipeName + "]");
                    // The thread is not marked as background, so its endless loop keeps the
                    // process alive until the process is ended explicitly.
                    Thread senderthread = new Thread(() =>
                    {
                        ReadCoreViewerPipeMessages();
                    });

                    // Handlers shown here that open dialogs still marshal them through
                    // Application.Current.Dispatcher rather than relying on this thread's
                    // apartment.
                    senderthread.SetApartmentState(ApartmentState.STA);
                    senderthread.Start();
                }
                else
                {

                    Log.WriteErrorLog("CreateCoreviewerPipe already created");
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ CreateCoreviewerPipe : " + ex.ToString());
            }
        }

        /// <summary>
        /// This method listen for messages comes from the pipeserver. 
        /// </summary>
        private void ReadCoreViewerPipeMessages()
        {
            Log.WriteErrorLog("CoreViewer Pipe Message : ReadCoreViewerPipeMessages Started");
            while (true)
            {
                try
                {
                    try
                    {
                        CoreViewerPipeMessageQue.GetInstance.CoreviewerMsgSemaphore.WaitOne();
                    }
                    catch (Exception ex)
                    {
                        Log.WriteErrorLog("CoreViewer Pipe Message : E @ ReadCoreViewerPipeMessages WaitOne : " + ex.ToString());
                        // After the pause, control still falls through to DequeMessage; if that
                        // returns null, Split throws and the outer catch logs it.
                        System.Threading.Thread.Sleep(1500);
                    }

                    string PridavexCoreViewerMessage = CoreViewerPipeMessageQue.GetInstance.DequeMessage();
                    Log.WriteErrorLog("Pipe Message from CoreViewer : " + PridavexCoreViewerMessage);
                    // For example "ShowSessionStartEndNotification|x|5|END" becomes four fields,
                    // and field 0 selects the handler.
                    var receivedCoreViewerMessageList = PridavexCoreViewerMessage.Split('|').ToList();

                    string enumStr = receivedCoreViewerMessageList.ElementAtOrDefault(0) ?? string.Empty;

                    // Enum.TryParse here is case-sensitive and also accepts numeric text, so a
                    // number that matches no member parses and then falls to the switch default.
                    if (!Enum.TryParse(enumStr, out CoreViewerPipeMsg result))
                    {
                        Log.WriteErrorLog("CoreViewer Pipe Message : Invalid protocol received: " + enumStr);
                        continue;
                    }

                    ProcessStatusMessageFromCoreViewer(result, receivedCoreViewerMessageList);
                }
                catch (Exception ex)
                {
                    Log.WriteErrorLog("CoreViewer Pipe Message : E @ ReadCoreViewerPipeMessages : " + ex.ToString());
                }
            }
        }

        /// <summary>
        /// This method process messages comes from the pipeserver.
        /// </summary>
        /// <param name="statusType">Pipe Message type</param>
        /// <param name="receivedCoreViewerMessageList">Pipe Full Message list</param>

        private void ProcessStatusMessageFromCoreViewer(CoreViewerPipeMsg statusType, List<string> receivedCoreViewerMessageList)
        {
            try
            {
                switch (statusType)
                {
                    case CoreViewerPipeMsg.LaunchClassicChat:
                        Log.WriteErrorLog("LaunchClassicChat Started.");
                        // The start request goes out before the timer starts, so the timeout
                        // measures how long the host takes to answer this request.
                        SendChatStartMessageToRPCHost();
                        StartConnectionTimer(ResponseFromHostMessageTo.Chat, objHostDetails.macId, PredefinedElements.RPC_HOST_STATE_TIME_OUT);
                        break;

                    case CoreViewerPipeMsg.ShowWhiteBoardPopup:
                        Log.WriteErrorLog("Classic Whiteboard Launch started");
                        ShowWhiteBoardPopup();
                        break;

                    case CoreViewerPipeMsg.ShowScreenShotNotification:
                        Log.WriteErrorLog("Classic ShowScreenShotNotification started.");
                        ProcessScreenShotNotification(receivedCoreViewerMessageList);

                        break;

                    case CoreViewerPipeMsg.CoreViewerClosed:
                        CloseLauncherOnViewerClose();
                        Log.WriteErrorLog("Classic CoreViewerClosed.");
                        break;

                    case CoreViewerPipeMsg.ShowWhiteBoardErrorPopup:
                        ProcessWhiteBoardErrorPopupMessage(receivedCoreViewerMessageList);
                        Log.WriteErrorLog("Classic ShowWhiteBoardErrorPopup ");
                        break;

                    case CoreViewerPipeMsg.CancellConnection:
                        CloseLauncherOnViewerClose();
                        break;

                    case CoreViewerPipeMsg.ConnectionFailureError:
                        // Dispatcher.Invoke waits for the modal dialog to close, so the reader
                        // thread handles no further pipe messages while it is open.
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            RPCMessageBox objRPCMessageBox = new RPCMessageBox(this, true, MessageBoxOperationType.None);
                            objRPCMessageBox.txtMessage.Text = ZaldaRio.Properties.strings.String_UnableToConnect;
                            objRPCMessageBox.ShowDialog();
                        }));

                        break;

                    case CoreViewerPipeMsg.ShowSessionStartEndNotification:
                        Log.WriteErrorLog("Received 2029 to show session time left notification");
                        ProcessClassicSessionStartEndNotification(receivedCoreViewerMessageList);
                        break;

                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("CoreViewer Pipe Message : E @ ReadCoreViewerPipeMessages : " + ex.ToString());
            }
        }

        /// <summary>
        /// Shows the unlock message only when the host description is non-empty; otherwise it only
        /// logs. The field list is not read.
        /// </summary>
        private void ProcessWhiteBoardErrorPopupMessage(List<string> receivedCoreViewerMessageList)
        {
            if (!string.IsNullOrEmpty(objHostDetails.hostDesc))
            {
                ShowErrorPopup("Unlock the remote computer to access Whiteboard.", false);
            }
            else
            {
                Log.WriteErrorLog("ProcessWhiteBoardErrorPopupMessage : Username is null ");
            }

        }

        /// <summary>
        /// Field 2 holds the minutes and field 3 must be exactly "END" for the end notice.
        /// "X|a|5|END" gives an end notice with "5"; "X|a|1" gives a start notice with "1". With
        /// fewer than three fields, minutes is "", which takes the plural unit text.
        /// </summary>
        private void ProcessClassicSessionStartEndNotification(List<string> receivedCoreViewerMessageList)
        {
            string minutes = receivedCoreViewerMessageList.Count > 2 ? receivedCoreViewerMessageList[2] : "";
            bool isEndNotification = receivedCoreViewerMessageList.Count > 3 ? receivedCoreViewerMessageList[3] == "END" : false;

            if (isEndNotification)
                DisplaySessionEndNotification(App.HostDescription, minutes);
            else
                DisplaySessionStartNotification(App.HostDescription, minutes);
        }


        /// <summary>
        /// Only the exact text "1" takes the singular unit, so "01" reads as plural; host, count
        /// and unit go to the resource format string as arguments 0, 1 and 2.
        /// </summary>
        private void DisplaySessionStartNotification(string hostDesc, string timeOut)
        {
            string minText = timeOut == "1" ? ZaldaRio.Properties.strings.minute : ZaldaRio.Properties.strings.String_Minutes;
            string message = String.Format(ZaldaRio.Properties.strings.Remote_Session_Disconnect_Notice, hostDesc, timeOut, minText);

            ZaldaRio.CommonMethods.GetInstance.DisplayNotification(message, 15);
        }

        /// <summary>
        /// Differs from the start notice only in the resource format string it uses.
        /// </summary>
        private void DisplaySessionEndNotification(string hostDesc, string timeOut)
        {
            string minText = timeOut == "1" ? ZaldaRio.Properties.strings.minute : ZaldaRio.Properties.strings.String_Minutes;

            string message = String.Format(ZaldaRio.Properties.strings.Remote_Session_Auto_Disconnect, hostDesc, timeOut, minText);

            ZaldaRio.CommonMethods.GetInstance.DisplayNotification(message, 15);
        }

        #endregion
        //--- Web Opener pipe ChatConnection  
        public void SendChatStartMessageToRPCHost()
        {
            try
            {
                HostLoggInStateMessageTo launchChlDetails = new HostLoggInStateMessageTo();
                launchChlDetails.message_type = "MESSAGE_TO";
                launchChlDetails.to_machine_id = objHostDetails.macId;
                launchChlDetails.to_username = objHostDetails.username;

                int hostOS;
                int.TryParse(App.CmdLineArgs.host_os, out hostOS);

                int hostChlVersion;
                // Dots are removed before parsing, so "3.2.1" becomes 321; text that does not
                // parse leaves 0.
                int.TryParse(objHostDetails.hostVersion.Replace(".", ""), out hostChlVersion);

                HostLoggInStateMessageToDetails messageDetails = new HostLoggInStateMessageToDetails();
                messageDetails.type = GetHostStateTypeToSendHost(hostOS, hostChlVersion);

                messageDetails.operation = "chat";
                messageDetails.connection_type = "1";

                launchChlDetails.message_details = messageDetails;
                string JsonMessage = JsonConvert.SerializeObject(launchChlDetails);
                BroadCastMessageToWebSocketClient(JsonMessage, false);
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ SendChatStartMessageToRPCHost : " + ex.ToString());
            }
        }

        /// <summary>
        /// Returns the host part of the first entry in a comma-separated proxy list, cutting at the
        /// last colon: "hostA:443,hostB:443" gives "hostA". An entry with no colon, or with the
        /// colon first, gets the fixed fallback host, and so does a null input after its exception
        /// is logged.
        /// </summary>
        private string GetBestProxyOfHost(string hostProxyAddress)
        {
            try
            {
                var proxyString = hostProxyAddress.Split(',');
                if (proxyString.Length > 0)
                {
                    var ipport = proxyString[0];
                    var indexofcol = ipport.LastIndexOf(":");
                    if (indexofcol > 0)
                    {
                        return ipport.Substring(0, indexofcol);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ GetBestProxyOfHost : " + ex.ToString());
            }
            return "california.example";
        }

        /// <summary>
        /// Masks every occurrence of the viewer access token with "****" before logging. Input
        /// comes back unchanged when the text or the token is null or empty, including when
        /// objHostDetails is null.
        /// </summary>
        private string HideAccessToken(string text)
        {
            string token = objHostDetails?.viewerAccessToken;
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(token))
                return text;
            return text.Replace(token, "****");
        }

        /// <summary>
        /// Classic chat path. It first sends the chat details to the host, then starts Chat.exe
        /// with one quoted argument of '&amp;'-joined key=value pairs that carry the chosen proxy
        /// endpoint, proxy topic, token and connection id. The machine id is the local MAC, the
        /// host machine id and "_Chat" joined by underscores.
        /// </summary>
        private void SendChatMessageToHostAndLaunchChat()
        {
            try
            {
                string remoteMachineName = objHostDetails.hostDesc;
                string bestProxy = GetBestProxyOfHost(objHostDetails.proxy);
                string username = GetProxyTopic();
                string token = objHostDetails.viewerAccessToken;
                string proxyIP = objHostDetails.proxy;
                string tokenOwner = objHostDetails.username;
                string machineId = GetMACAddress(string.Empty) + "_" + objHostDetails.macId + "_Chat";
                string connectionId = GetPerformanceViewerConnectionId();
                string hostOS = objHostDetails.host_os.ToString();

                //best_proxy, machine_id, connection_id, remote_machine_name, remote_os
                ChatDetails chatDetails = new ChatDetails();
                chatDetails.best_proxy = bestProxy;
                chatDetails.machine_id = machineId;
                chatDetails.connection_id = connectionId;
                // Sent to the host, the "remote" name and OS describe this local machine; 1
                // matches the Windows constant.
                chatDetails.remote_machine_name = Environment.MachineName;
                chatDetails.remote_os = 1.ToString();

                SendChatDataMessageToRPCHost(chatDetails);

                Log.WriteErrorLog("chatDetails = " + chatDetails);

                var cmd = "action=connect_to_host_machine" +
                        "&serverEndpoint=wss://" + bestProxy + "/proxy/connect" +
                        "&username=" + username +
                        "&machine_id=" + machineId +
                        "&aesKey=" + username +
                        "&token=" + token +
                        "&connection_id=" + connectionId +
                        "&socketCount=1" +
                        "&token_owner=" + tokenOwner;

                if (!string.IsNullOrEmpty(remoteMachineName))
                {
                    // The name is wrapped in backslash-escaped quotes so that, inside the outer
                    // quoted argument, the Windows command-line parser keeps a name with spaces
                    // such as My PC as one value.
                    cmd = cmd + "&remote_machine_name=\\\"" + remoteMachineName + "\\\"";
                }

                if (!string.IsNullOrEmpty(hostOS))
                {
                    cmd = cmd + "&remote_os=" + hostOS;
                }
                // Quoting the whole string makes it reach Chat.exe as a single argument even when
                // values contain spaces.
                cmd = "\"" + cmd + "\"";

                Log.WriteErrorLog("CMD for chat " + HideAccessToken(cmd));
                Log.WriteErrorLog("appPath: " + appPath);

                // appPath is concatenated with the subfolder and must therefore end in a
                // separator; Path.Combine then adds Tools and Chat.exe.
                string codecPath = System.IO.Path.Combine(appPath + @"CalvaBexPerformance\RpcApp", "Tools", @"Chat.exe");

                Log.WriteErrorLog("CodecPath: " + codecPath);

                ProcessStartInfo PSInfo = new ProcessStartInfo(codecPath, $"{cmd}");
                // The file's existence is not checked. A missing exe throws into the catch below
                // after the host has already been sent the chat details.
                ChatProcess = Process.Start(PSInfo);
                Log.WriteErrorLog("CoreViewer Pipe Message : Codec Chat Launched with cmd : " + HideAccessToken(cmd));
                Log.WriteErrorLog("CoreViewer Pipe Message : Codec Chat Launched with pid : " + ChatProcess.Id);
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ SendChatMessageToHostAndLaunchChat : " + ex.ToString());
            }
        }

        /// <summary>
        /// Serializes the chat details to JSON and passes the text through ConvertToBase64, then
        /// nests the result as chat_details under type "Chat". Unlike the start request,
        /// to_username here is the proxy topic, not the host username.
        /// </summary>
        public void SendChatDataMessageToRPCHost(ChatDetails chatDetails)
        {
            try
            {
                ChatMessageTO objChatMessageTO = new ChatMessageTO();
                objChatMessageTO.message_type = "MESSAGE_TO";
                objChatMessageTO.to_machine_id = objHostDetails.macId;
                objChatMessageTO.to_username = GetProxyTopic();

                ChatDataMessageToDetails messageDetails = new ChatDataMessageToDetails();
                messageDetails.type = "Chat";
                string chatCmd = JsonConvert.SerializeObject(chatDetails);
                messageDetails.chat_details = ConvertToBase64(chatCmd);

                objChatMessageTO.message_details = messageDetails;

                string JsonMessage = JsonConvert.SerializeObject(objChatMessageTO);
                BroadCastMessageToWebSocketClient(JsonMessage, false);
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ SendChatDataMessageToRPCHost : " + ex.ToString());
            }
        }

        /// <summary>
        /// Opens a modal message box on the UI thread; the text is fixed and does not use hostDesc,
        /// and Invoke blocks the caller until the box is closed.
        /// </summary>
        void ShowChatErrorPopup(string hostDesc)
        {
            try
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    RPCMessageBox objRPCMessageBox = new RPCMessageBox(this, true, MessageBoxOperationType.None);
                    objRPCMessageBox.txtMessage.Text = "Ensure that a user is logged in on the remote computer to initiate chat.";
                    objRPCMessageBox.ShowDialog();
                }));
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("CoreViewer Pipe Message : E @ ShowChatErrorPopup : " + ex.ToString());
            }
        }

        /// <summary>
        /// Deserialization errors are not caught here and reach the caller; JSON that yields null
        /// launches nothing.
        /// </summary>
        private void ParsePerformanceHostStartChatDetails(PerformanceHostWebsocketJson phDetailsJsonObj, string json)
        {
            PerformanceStartChatClientMsgDetails serverDetails = JsonConvert.DeserializeObject<PerformanceStartChatClientMsgDetails>(json);
            if (serverDetails != null)
            {
                var clientCmdLine = GetPerformanceChatClientCommandLineArgs(phDetailsJsonObj, serverDetails);
                LaunchPerformanceChatExe(clientCmdLine);
            }
        }

        /// <summary>
        /// Empty command lines are ignored, and the exe is started only if it exists in the
        /// performance app's Tools folder; the path is quoted so it survives spaces.
        /// </summary>
        private void LaunchPerformanceChatExe(string cmdLine)
        {
            if (!string.IsNullOrEmpty(cmdLine))
            {
                string processToLaunch = System.IO.Path.Combine(GetPerformanceRpcAppDir(), "Tools", "Chat.exe");
                if (System.IO.File.Exists(processToLaunch))
                {
                    processToLaunch = "\"" + processToLaunch + "\"";
                    ProcessStartInfo PSInfo = new ProcessStartInfo(processToLaunch, $"{cmdLine}");
                    ChatProcess = Process.Start(PSInfo);
                    Log.WriteErrorLog("CoreViewer Pipe Message : Codec Chat Launched with cmd : " + HideAccessToken(cmdLine));
                    Log.WriteErrorLog("CoreViewer Pipe Message : Codec Chat Launched with pid : " + ChatProcess.Id);
                }
                else
                {
                    Log.WriteErrorLog("Performance Viewer Chat exe doesn't exists : " + processToLaunch);
                }
            }
        }
        /// <summary>
        /// Performance chat variant: the server endpoint comes from the host's message rather than
        /// the proxy list. The machine id has the form PH_&lt;sender id&gt;_PV_&lt;local
        /// MAC&gt;_Chat, so from_machine_id "PH_ABC" with MAC "001122" gives
        /// "PH_ABC_PV_001122_Chat". Here the remote machine name is appended without the escaped
        /// quotes the classic path uses.
        /// </summary>
        public string GetPerformanceChatClientCommandLineArgs(PerformanceHostWebsocketJson phDetailsJsonObj, PerformanceStartChatClientMsgDetails perfChatMsgDetailsObj)
        {
            string machineID = MachineIDFromPerformanceHost(phDetailsJsonObj.from_machine_id);
            var hostMachineMACAddress = GetMACAddress(string.Empty);
            var performanceChatCodecMachineId = "PH_" + machineID + "_PV_" + hostMachineMACAddress + "_Chat";

            string serverUrl = perfChatMsgDetailsObj.serverUrl;
            string connectionId = perfChatMsgDetailsObj.connectionId;

            string hostDesc = objHostDetails.hostDesc;
            string remoteUserName = phDetailsJsonObj.from_username;
            string hostVersion = perfChatMsgDetailsObj.hostVersion;

            string remoteMachineName = objHostDetails.hostDesc;
            string username = GetProxyTopic();
            string token = objHostDetails.viewerAccessToken;
            string proxyIP = objHostDetails.proxy;
            string tokenOwner = objHostDetails.username;
            string hostOS = ConvertHostOSToremoteOS(objHostDetails.host_os.ToString());

            var cmd = "action=connect_to_host_machine" +
                        "&serverEndpoint=wss://" + serverUrl + "/proxy/connect" +
                        "&username=" + username +
                        "&machine_id=" + performanceChatCodecMachineId +
                        "&aesKey=" + username +
                        "&token=" + token +
                        "&connection_id=" + connectionId +
                        "&socketCount=1" +
                        "&token_owner=" + tokenOwner +
                        "&remote_machine_name=" + hostDesc +
                        "&remote_os=" + hostOS;

            cmd = "\"" + cmd + "\"";

            Log.WriteErrorLog("CMD for chat " + HideAccessToken(cmd));
            return cmd;
        }

        /// <summary>
        /// Strips a leading "PH_" only when more text follows: "PH_X" gives "X", while "PH_",
        /// "ph_X", null and blank come back unchanged.
        /// </summary>
        private string MachineIDFromPerformanceHost(string machineID)
        {
            if (!string.IsNullOrWhiteSpace(machineID) && machineID.Length > 3)
            {
                if (machineID.Substring(0, 3) == "PH_")
                {
                    machineID = machineID.Substring(3);
                }
            }
            return machineID;
        }

        /// <summary>
        /// Matches the exact window title only; the result is IntPtr.Zero when no such window
        /// exists.
        /// </summary>
        public IntPtr GetHandleWindow(string title)
        {
            return FindWindow(null, title);
        }

        /// <summary>
        /// Filled by getHandle from the window's Win32 handle.
        /// </summary>
        public IntPtr applicationHandle
        {
            get;
            set;
        }

        //---------------------------- performance viewer v2changes---------------------------------
        private void CreatePerformanceViewerSettingsJsonFile()
        {
            try
            {
                App.CalvaBexPerformanceViewerZipPath = Assembly.GetExecutingAssembly().Location.Substring(0, Assembly.GetExecutingAssembly().Location.LastIndexOf("\\") + 1) + @"CalvaBexPerformance\";
                Log.WriteErrorLog("Perfpath : " + App.CalvaBexPerformanceViewerZipPath);
                string jsonPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\CalvaBex Performance Viewer\" + "settings_" + Base64Decode(App.MachineId) + ".json";
                Log.WriteErrorLog("settingsjsonpath : " + jsonPath);

                PerformanceCodecJson.Instance.JsonForPerformanceCodecSettings(jsonPath);

            }
            catch (Exception ex) { Log.WriteErrorLog("Exception @ CreatePerformanceViewerSettingsJsonFile [" + ex.ToString() + "]"); }
        }

        /// <summary>
        /// Starts the web launcher from the package path with four space-separated key=value
        /// tokens; the decoded machine id is not quoted, so a space in it would split that token.
        /// </summary>
        private void LaunchPerformanceViewer()
        {
            try
            {
                string processToLaunch = App.CalvaBexPerformanceViewerZipPath + @"CalvaBexPerformanceWebLauncher.exe";
                string cmdLine = "appMode=viewer launchMode=start connectionId=" + Base64Decode(App.MachineId) + " appType=weblauncher";
                Log.WriteErrorLog("Lauch Performace Viewer from [" + processToLaunch + "]and CMD [" + cmdLine + "]");
                Process processToRun = Process.Start(new ProcessStartInfo(processToLaunch, cmdLine));
                Log.WriteErrorLog("RPC : Performance Viewer Launched with pid : " + processToRun.Id);
            }
            catch (Exception ex) { Log.WriteErrorLog("Exception @ LaunchPerformanceViewer [" + ex.ToString() + "]"); }

        }

        /// <summary>
        /// Order matters: it reads the ProgramData path, sets appPath, fetches the user type and
        /// then sets feature flags. Those flags must be in place before
        /// PopulatePerformanceViewerJson copies them, and the host connection is started last on
        /// its own thread. A failure at any step, for example a null App.username, skips every
        /// later step.
        /// </summary>
        private void InitializePerformanceViewer()
        {
            try
            {
                IniFile ini = new IniFile("Path.INI");
                App.ProgramDataPath = ini.Read("path", "Path");
                string path = Assembly.GetExecutingAssembly().Location;
                appPath = path.Substring(0, path.LastIndexOf("\\") + 1);
                App.bLaunchPerformanceViewer = true;
                GetUserTypeJson();
                App.bGetUserTypeCalled = true;

                // A non-owner (non-empty owner topic that differs from the username) gets only
                // file transfer, and only when FTAllowed is true. The owner, or anyone when the
                // owner topic is empty, gets file transfer, reboot, input blocking and blank
                // screen.
                if ((!App.username.Equals(App.OwnerTopicId)) && (!string.IsNullOrEmpty(App.OwnerTopicId)))
                {
                    if (App.FTAllowed == true)
                    {
                        App.userComputerSettingsPerf.file_transfer = "1";
                        App.hostfeatures.enableFileTransfer = true;
                    }
                    else
                    {
                        App.userComputerSettingsPerf.file_transfer = "0";
                        App.hostfeatures.enableFileTransfer = false;
                    }
                }
                else
                {
                    App.userComputerSettingsPerf.file_transfer = "1";
                    App.userComputerSettingsPerf.remote_reboot = "1";
                    App.userComputerSettingsPerf.block_remote_input = "1";
                    App.userComputerSettingsPerf.blank_host_screen = "1";
                    App.hostfeatures.enableFileTransfer = true;
                    App.hostfeatures.enableRestart = true;
                    App.hostfeatures.enableBlockInput = true;
                    App.hostfeatures.enableBHS = true;
                }
                PopulatePerformanceViewerJson();


                Thread lConnectToPerformanceThread = new Thread(() =>
                {
                    ConnectToPerformanceHost();
                });
                // Running the connection on its own thread keeps InitializePerformanceViewer from
                // waiting on it.
                lConnectToPerformanceThread.SetApartmentState(ApartmentState.STA);
                lConnectToPerformanceThread.Start();

            }
            catch (Exception ex) { Log.WriteErrorLog("Exception @ InitializePerformanceViewer [" + ex.ToString() + "]"); }
        }

        /// <summary>
        /// Windows authentication and personal-key flags are only ever set to true here, when the
        /// App value is exactly "1", so an earlier true is never cleared. The broker server is
        /// Base64-decoded before it is stored.
        /// </summary>
        private void PopulatePerformanceViewerJson()
        {
            try
            {
                if (App.IsWinAuthSet == "1")
                {
                    App.hostfeatures.enableWindowsAuthentication = true;
                    App.hostaccesscontrol.enableWindowsAuthentication = true;
                    App.userComputerSettingsPerf.sys_auth = "1";
                }

                if (App.IsHostKeySet == "1")
                {
                    App.hostaccesscontrol.enablePersonalKeyAuthentication = true;
                }

                PerformanceCodecJson.Instance.UpdateJsonSettingCommandLineParameters(App.CmdLineArgs.webLoginUser, Base64Decode(App.CmdLineArgs.brokerServer),
                    App.Base64Decode(App.CmdLineArgs.username), App.GetMACAddress(string.Empty), App.CmdLineArgs.viewerAccessToken, App.CmdLineArgs.sessionIdleTimeout);

                PerformanceCodecJson.Instance.UpdateJsonSettinguserTypeInfo(App.userTypeInfoPerf, App.userComputerSettingsPerf);
                PerformanceCodecJson.Instance.UpdateJsonSettingAccessControlAndFaeture(App.hostfeatures, App.hostaccesscontrol);
            }
            catch (Exception ex) { Log.WriteErrorLog("Exception @ PopulatePerformanceViewerJson [" + ex.ToString() + "]"); }
        }

        /// <summary>
        /// JSON takes precedence: XML credentials are copied into JSON only when the JSON step
        /// reports no entry for this machine.
        /// </summary>
        private void SyncJsonAndXmlCredentials()
        {
            try
            {
                if (!SyncJsonToXmlCredentials()) // If credential not exists in json 
                {
                    SyncXmlToJsonCredentials();
                }
            }
            catch (Exception ex) { Log.WriteErrorLog("Exception @ SyncJsonAndXmlCredentials [" + ex.ToString() + "]"); }

        }

        /// <summary>
        /// When a JSON entry exists, its decrypted username and password are written to XML if
        /// either is present. For the personal key the V2 value is used first and the legacy AES
        /// key second. If the legacy key's Base64 check sets isRMTrue, neither that key nor the
        /// remember flag is written. The result is true for any non-null entry, even an empty one.
        /// </summary>
        private bool SyncJsonToXmlCredentials()
        {
            bool isCredExists = false;
            try
            {
                SessionSettings jsonAuthentication = PerformanceCodecJson.Instance.GetJsonSettingAuthentication(Base64Decode(App.MachineId));
                if (jsonAuthentication != null)
                {

                    IniFile ini = new IniFile("RPCSettings.ini");
                    bool isRMTrue = false;
                    if (!string.IsNullOrEmpty(jsonAuthentication.authentication.userName) || !string.IsNullOrEmpty(jsonAuthentication.authentication.password))
                    {
                        string UserName = PerformanceCodecJson.Instance.AESDecrypted(jsonAuthentication.authentication.userName);
                        string Password = PerformanceCodecJson.Instance.AESDecrypted(jsonAuthentication.authentication.password);

                        ZaldaRio.ReadWriteHostDetails.AddToHostDescriptionXML(App.HostDescription, null, UserName, Password);
                    }

                    string personalKeyV2 = PerformanceV2.Instance.decryptV2(jsonAuthentication.authentication.personalKeyV2);
                    if (!string.IsNullOrEmpty(personalKeyV2))
                    {
                        ZaldaRio.ReadWriteHostDetails.AddToHostDescriptionXML(App.HostDescription, personalKeyV2, null, null);
                    }
                    else if (!string.IsNullOrEmpty(jsonAuthentication.authentication.personalKey))
                    {
                        string personalKey = PerformanceCodecJson.Instance.AESDecrypted(jsonAuthentication.authentication.personalKey);
                        ZaldaRio.Utilities.ConvertToBase64ForPK(personalKey, ref isRMTrue);
                        if (!isRMTrue)
                            ZaldaRio.ReadWriteHostDetails.AddToHostDescriptionXML(App.HostDescription, personalKey, null, null);
                    }

                    //add rememberme value to xml
                    if (!isRMTrue)
                    {
                        if (jsonAuthentication.authentication.remember)
                        {
                            ZaldaRio.ReadWriteHostDetails.AddToHostDescriptionRMXML(App.HostDescription, "1");
                            ini.Write("RMValue", "1", App.HostDescription);
                        }
                        else
                        {
                            ZaldaRio.ReadWriteHostDetails.AddToHostDescriptionRMXML(App.HostDescription, "0");
                            ini.Write("RMValue", "0", App.HostDescription);
                        }
                    }
                    isCredExists = true;
                }
            }
            catch (Exception ex) { Log.WriteErrorLog("Exception @ SyncJsonToXmlCredentials [" + ex.ToString() + "]"); }
            return isCredExists;
        }

        /// <summary>
        /// Acts only when XML holds a remember-me value for this host. The entry written always
        /// carries the machine id and the remember flag; key, username and password are added as
        /// read from XML when any of them exists, and otherwise stay null.
        /// </summary>
        private void SyncXmlToJsonCredentials()
        {
            try
            {
                bool rememberMe = false;
                if (IsRMValueExistsinXML(ref rememberMe))
                {
                    SessionSettings syncCredentials = new SessionSettings();
                    syncCredentials.authentication = new authentication();

                    syncCredentials.machineID = Base64Decode(App.MachineId);
                    syncCredentials.authentication.remember = rememberMe;
                    string StorePersonalKey = string.Empty;
                    string StoreOSUsername = string.Empty;
                    string StoreOSPassword = string.Empty;
                    if (IsCredentialsExistsinXML(ref StorePersonalKey, ref StoreOSUsername, ref StoreOSPassword))
                    {
                        syncCredentials.authentication.personalKey = StorePersonalKey;

                        syncCredentials.authentication.userName = StoreOSUsername;
                        syncCredentials.authentication.password = StoreOSPassword;
                    }
                    PerformanceCodecJson.Instance.UpdateJsonSettingAuthentication(syncCredentials);
                }
            }
            catch (Exception ex) { Log.WriteErrorLog("Exception @ SyncXmlToJsonCredentials [" + ex.ToString() + "]"); }
        }

        /// <summary>
        /// Removes the stored authentication for this machine's decoded id from the settings JSON.
        /// </summary>
        private void RemoveCredentialFromJson()
        {
            PerformanceCodecJson.Instance.RemoveJsonSettingAuthentication(Base64Decode(App.MachineId));
        }

        /// <summary>
        /// Looks up the host description with its case unchanged. "1" gives rememberme true; any
        /// other non-empty value, such as "0", gives false but still counts as existing. When the
        /// value is missing or empty, false is returned and rememberme is left as it was.
        /// </summary>
        public bool IsRMValueExistsinXML(ref bool rememberme)
        {
            bool IsRMExists = false;
            try
            {
                Dictionary<string, string> dicStoreHostRememberMeValuesFromXML = new Dictionary<string, string>();
                ZaldaRio.ReadWriteHostDetails.ReadHostDescRMXML(out dicStoreHostRememberMeValuesFromXML);

                if (dicStoreHostRememberMeValuesFromXML != null)
                {
                    string remember = string.Empty;
                    //checking host description contains in xml or not
                    if (dicStoreHostRememberMeValuesFromXML.Count > 0)
                    {
                        dicStoreHostRememberMeValuesFromXML.TryGetValue(App.HostDescription, out remember);
                        if (!string.IsNullOrEmpty(remember))
                        {
                            if (remember == "1")
                            {
                                rememberme = true; IsRMExists = true;
                            }
                            else
                            {
                                rememberme = false; IsRMExists = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex) { Log.WriteErrorLog("Exception @ IsRMValueExistsinXML [" + ex.ToString() + "]"); }
            return IsRMExists;
        }

        /// <summary>
        /// Keys are the lower-cased host description and the same text followed by "osuser" and
        /// "ospass"; "Office-PC" gives "office-pc", "office-pcosuser" and "office-pcospass". Each
        /// non-empty value found sets its ref parameter and makes the result true, while values not
        /// found leave their refs unchanged.
        /// </summary>
        public bool IsCredentialsExistsinXML(ref string personalKey, ref string userName, ref string password)
        {
            bool IsCredExists = false;
            try
            {
                string UserNameKeyFormat = App.HostDescription.ToLower() + "osuser";
                string PasswordKeyFormat = App.HostDescription.ToLower() + "ospass";
                string perKey = string.Empty; string username = string.Empty; string pass = string.Empty;
                Dictionary<string, string> dicStoreKeysValuesFromXML = new Dictionary<string, string>();
                ZaldaRio.ReadWriteHostDetails.ReadHostDescriptionsXML(out dicStoreKeysValuesFromXML);
                //checking host description contains in xml or not
                if (dicStoreKeysValuesFromXML != null && dicStoreKeysValuesFromXML.Count > 0)
                {
                    dicStoreKeysValuesFromXML.TryGetValue(App.HostDescription.ToLower(), out perKey);
                    if (!string.IsNullOrEmpty(perKey))
                    {
                        personalKey = perKey; IsCredExists = true;
                    }
                    dicStoreKeysValuesFromXML.TryGetValue(UserNameKeyFormat, out username);
                    if (!string.IsNullOrEmpty(username))
                    {
                        userName = username; IsCredExists = true;
                    }
                    dicStoreKeysValuesFromXML.TryGetValue(PasswordKeyFormat, out pass);
                    if (!string.IsNullOrEmpty(pass))
                    {
                        password = pass; IsCredExists = true;
                    }
                }
            }
            catch (Exception ex) { Log.WriteErrorLog("Exception @ IsCredentialsExistsinXML [" + ex.ToString() + "]"); }
            return IsCredExists;
        }
        //---------------------------- performance viewer v2 changes---------------------------------

        //----------------------------------  Deep integration Code ----------------------------------------
        public bool CheckRegularConnectedORNotExists(string _machineName)
        {
            try
            {
                try
                {
                    foreach (string wTitle in GetListOfWindowsTitle())
                    {
                        if (wTitle.Contains(_machineName + " - "))
                        {
                            return true;
                        }
                    }
                }
                catch (Exception)
                {
                }
                return false;
            }
            catch (Exception ex) { Log.WriteErrorLog("Exception @ CheckRegularConnectedORNotExists : " + ex.ToString()); return false; }
        }

        /// <summary>
        /// Needs an exact title match of the name plus the performance suffix; comparing the handle
        /// text to "0" is the same as testing for IntPtr.Zero.
        /// </summary>
        public bool CheckPerfConnectedORNotExists(string _machineName)
        {
            try
            {
                IntPtr Hwnd = IntPtr.Zero;
                string _host;
                _host = _machineName + " - CalvaBex Performance";
                Hwnd = GetHandleWindow(_host);
                if (Hwnd.ToString() != "0")
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex) { Log.WriteErrorLog("Exception @ CheckPerfConnectedORNotExists : " + ex.ToString()); return false; }
        }


        /// <summary>
        /// Only processes with a non-empty main window title are listed, and processes without a
        /// main window report "". An error stops the scan and returns the titles gathered up to
        /// that point.
        /// </summary>
        public static List<string> GetListOfWindowsTitle()
        {
            List<string> titles = new List<string>();
            try
            {
                Process[] prs = Process.GetProcessesByName("RPCCoreViewer");

                foreach (Process pr in prs)
                {
                    if (pr.MainWindowTitle != "")
                    {
                        titles.Add(pr.MainWindowTitle);
                    }
                }
            }
            catch (Exception)
            {
            }
            return titles;
        }

        /// <summary>
        /// Only logs the marker for the start of the deep-integration flow.
        /// </summary>
        public void CodecConnection()
        {
            try
            {
                Log.WriteErrorLog("CODEC ENGINE DEEP INTEGRATION FLOW BEGINS");
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception @ CodecConnection(): " + ex.ToString());
            }
        }

        /// <summary>
        /// EnsureHandle creates the Win32 window handle even if the window has not been shown.
        /// Running it through the window's Dispatcher lets other threads call this method, and an
        /// error is only logged, leaving applicationHandle as it was.
        /// </summary>
        private void getHandle()
        {
            WindowInteropHelper Window = new WindowInteropHelper(this);

            try
            {
                this.Dispatcher.Invoke(() =>
                {
                    applicationHandle = Window.EnsureHandle();

                });
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception @ getHandle(): " + ex.ToString());
            }
        }
    }
}
