/*
 * Turns codec status messages into UI reactions and starts a separate file-transfer viewer process
 * for the current host. onMessageRecieved parses a "status|machine id" string into
 * ConnectionProgressStatus and sends each status to a dialog, the animation window, a credential
 * sync or a restart of the opener on the UI thread. LaunchFileTransferToHost first asks
 * ValidateFTRunningOrNot whether a viewer is already running, using a process id kept in
 * RPCSettings.ini. It then applies the flag12 policy, broadcasts a start message over the
 * WebSocket client and starts a response timer. PopulateINIValuesAndGetCmdForFileTransferLaunch
 * writes host data into RPCSettings.ini, chooses LAN or relay, can notify the host by UDP or
 * WebSocket, and then starts RPCFTViewer.exe. The INI file and objHostDetails are the state these
 * methods share, with sections keyed by machine id and by base64 host description.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using WebSocketSharp;

namespace AlmeVio
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Expects "&lt;status name&gt;|&lt;machine id&gt;", for example "ConnectionSuccess|ABC",
        /// which gives the status ConnectionSuccess and the id "ABC". Only the first token decides
        /// the action; the machine id is only logged.
        /// </summary>
        private void onMessageRecieved(string message)
        {
            try
            {
                // Rejecting null or empty input here means the split below always yields a first
                // element, so lstMessage[0] is safe to read.
                if (String.IsNullOrEmpty(message))
                {
                    Log.WriteErrorLog("onMessageRecieved Codec - empty string received");
                    return;
                }

                // Tokens after the second are ignored, so "Connecting|ABC|extra" behaves like
                // "Connecting|ABC".
                string[] lstMessage = message.Split(new char[] { '|' });
                string strMachineID = string.Empty;
                // A message with no '|' is still handled, with an empty machine id.
                if (lstMessage.Length > 1)
                {
                    strMachineID = lstMessage[1];
                }
                // Enum.Parse is case-sensitive and throws ArgumentException for an unknown name.
                // The outer catch then logs the message and it is dropped. A numeric first token
                // also parses, as the enum value with that number.
                ConnectionProgressStatus NewStatus = (ConnectionProgressStatus)Enum.Parse(typeof(ConnectionProgressStatus), lstMessage[0]);

                Log.WriteErrorLog("onMessageRecieved Codec, MAC ID: " + strMachineID + ", status Type: " + NewStatus.ToString() + ", protocol : " + lstMessage[0]);

                switch (NewStatus)
                {
                    // Ends the whole process with exit code 0. No other handler or cleanup in this
                    // method runs afterwards.
                    case ConnectionProgressStatus.AuthenticationCancelled:
                        Environment.Exit(0);
                        break;
                    case ConnectionProgressStatus.WaitingforthePermission:
                        {
                            // Shows the waiting text in the animation window; the UI work is
                            // marshalled inside that method.
                            CodecMsgWaitingForRemoteUser();
                            break;
                        }
                    case ConnectionProgressStatus.ConnectionSuccess:
                        {
                            // A successful connection only hands off to SyncJsonToXmlCredentials;
                            // nothing else in this switch reacts to it.
                            SyncJsonToXmlCredentials();
                            break;
                        }
                    case ConnectionProgressStatus.PermissionDenied:
                        {
                            CodecMsgConnectionRefused();
                            break;
                        }

                    // Although the log line says ignore, this status still re-runs
                    // InitializeRPCOpener(true) on the UI thread, the same way the fallback
                    // statuses below do.
                    case ConnectionProgressStatus.InvalidToken:
                        {
                            Log.WriteErrorLog("Received 1016 for Password Change from Performance Viewer - Ignore");

                            // Dispatcher.Invoke runs the delegate on the UI thread and blocks the
                            // calling thread until it has finished.
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                InitializeRPCOpener(true);

                            }));
                            break;
                        }

                    // All seven of these statuses share one outcome: InitializeRPCOpener(true) on
                    // the UI thread.
                    case ConnectionProgressStatus.HostNotReady:
                    case ConnectionProgressStatus.BrokerNotReady:
                    case ConnectionProgressStatus.SwitchToRegularAsNoSuchHost:
                    case ConnectionProgressStatus.HostInConnectionStateAsHostOffine:
                    case ConnectionProgressStatus.Codec30TimeOutSwitchToRegular:
                    case ConnectionProgressStatus.CodecWebsocketNotReadySwitchToRegular:
                    case ConnectionProgressStatus.CodecInvalidTokenErrorSwitchToRegular:
                        {
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                InitializeRPCOpener(true);

                            }));
                            break;
                        }
                    // Connecting and Authenticating do nothing. Any enum value not listed in this
                    // switch also falls through silently.
                    case ConnectionProgressStatus.Connecting:
                        break;
                    case ConnectionProgressStatus.Authenticating:
                        {
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception @ onMessageRecieved : " + ex.ToString());
            }
        }

        /// <summary>
        /// The animation window is hidden before the modal box is shown, so only the refusal dialog
        /// stays visible. Because ShowDialog runs inside Invoke, the caller stays blocked until the
        /// user closes the box.
        /// </summary>
        public void CodecMsgConnectionRefused()
        {
            try
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    this.objAnimationWindow.Hide();

                    CalvaBexAppLauncher.RPCMessageBox rPCMessageBox = new CalvaBexAppLauncher.RPCMessageBox(this, true, MessageBoxOperationType.None);
                    rPCMessageBox.txtMessage.Text = ZaldaRio.Properties.strings.String_ConnFailedRemoteRefused;
                    rPCMessageBox.ShowDialog();
                }));
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ CodecMsgConnectionRefused : " + ex.ToString());
                // If the UI work throws, the whole process exits instead of leaving the window in
                // a partial state.
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Reuses the animation window as a waiting indicator, giving the text box a fixed margin,
        /// width and height before showing it.
        /// </summary>
        public void CodecMsgWaitingForRemoteUser()
        {
            string WaitingForRemoteUser;
            try
            {
                WaitingForRemoteUser = "Waiting for the remote user to respond to the connection request.";

                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    this.objAnimationWindow.TextContent.Margin = new Thickness(-5, 20, 0, 35);
                    this.objAnimationWindow.TextContent.Width = 250;
                    this.objAnimationWindow.TextContent.Text = WaitingForRemoteUser;
                    this.objAnimationWindow.TextContent.Height = 50;
                    // Text over 66 characters is cut to 63 characters plus "...", which is 66 in
                    // total. The current 65-character literal is shown whole.
                    if (WaitingForRemoteUser.Length > 66)
                    {
                        this.objAnimationWindow.TextContent.Text = WaitingForRemoteUser.Substring(0, 63) + "...";
                    }
                    // The tooltip always carries the full text, so nothing is lost when the
                    // visible text is cut.
                    this.objAnimationWindow.TextContent.ToolTip = WaitingForRemoteUser;
                    this.objAnimationWindow.Show();

                }));
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ CodecMsgWaitingForRemoteUser : " + ex.ToString());
            }
        }

        #region FT
        /// <summary>
        /// Returns true only when the process id saved under "FtPid" for this host still belongs to
        /// a process named RPCFTViewer. In that case its window is brought to the front, and
        /// callers stop instead of starting a second viewer.
        /// </summary>
        public bool ValidateFTRunningOrNot()
        {
            try
            {
                string strAttended = string.Empty;
                IniFile objIniFile = new IniFile("RPCSettings.ini");
                // LaunchFileTransfer writes this value when it starts the viewer, using the same
                // key and the host's machine id.
                strAttended = objIniFile.Read("FtPid", this.objHostDetails.macId);

                int ftProcessId = 0;

                // An empty value means no viewer was recorded for this host, so the method returns
                // false.
                if (!string.IsNullOrEmpty(strAttended))
                {
                    // A value that is not a number leaves ftProcessId at 0. Whatever
                    // GetProcessById then does, the result is false unless the name check below
                    // matches.
                    Int32.TryParse(strAttended, out ftProcessId);

                    Process process = null;
                    try
                    {
                        // GetProcessById throws when no process has that id; the empty catch turns
                        // that into "not running". The name check keeps a reused id that now
                        // belongs to another program from counting as the viewer.
                        process = Process.GetProcessById(ftProcessId);
                        if (process?.ProcessName == "RPCFTViewer")
                        {
                            StaticElements.BringWindowForeground(process.MainWindowHandle);
                            Log.WriteErrorLog("File Transfer : File Transfer is Running so bring front");
                            return true;
                        }
                    }
                    catch (Exception)
                    {

                    }

                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("File Transfer : E @ FileTransferRunningorNot : " + ex.ToString());
            }
            // Any exception, a missing id or a name mismatch all end here as false.
            return false;
        }

        /// <summary>
        /// Starts a file transfer by asking the host first: it sends a start message and arms a
        /// timer, and does not launch the viewer itself. isPerformanceViewerFT only changes the
        /// connection_type sent to the host.
        /// </summary>
        public void LaunchFileTransferToHost(bool isPerformanceViewerFT = false)
        {
            try
            {
                Log.WriteErrorLog("File Transfer Host : " + App.CmdLineArgs.hostDesc);

                // If a viewer is already running, this call only brings it to the front and sends
                // nothing.
                if (ValidateFTRunningOrNot())
                {
                    return;
                }

                try
                {
                    // Only the empty string takes the else branch. Any other value, including
                    // malformed JSON, goes to the parser, and parse failures are caught by the
                    // inner catch.
                    if (this.objHostDetails.flag12 != "")
                    {
                        Flag12Class objFlag12Json = JsonConvert.DeserializeObject<Flag12Class>(this.objHostDetails.flag12);
                        if (objFlag12Json != null)
                        {
                            // Only ft equal to "2" blocks the transfer; any other or missing value
                            // lets the start message go out.
                            if (objFlag12Json.ft == "2")
                            {
                                Log.WriteErrorLog("FT disable for this remote machine [" + App.CmdLineArgs.hostDesc + "]");
                                string WaitingForRemoteUser = "The option is not available due to being limited by policy control. Please contact your admin for more details.";

                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    // At most one policy box per host is kept. A repeat request
                                    // re-activates the existing box instead of stacking another
                                    // one.
                                    if (!this.msgboxFTDisableDictionary.ContainsKey(this.objHostDetails.hostDesc))
                                    {
                                        this.msgboxFTDisable = new CalvaBexAppLauncher.RPCMessageBox(this, false, MessageBoxOperationType.None);
                                        this.msgboxFTDisable.Title = App.HostDescription;
                                        this.msgboxFTDisable.txtMessage.Text = WaitingForRemoteUser;
                                        this.msgboxFTDisableDictionary.Add(App.HostDescription, this.msgboxFTDisable);
                                        // Clearing the field and the dictionary entry on close
                                        // lets the next blocked request build a new box.
                                        this.msgboxFTDisable.Closing += (sender, e) =>
                                        {
                                            try
                                            {
                                                this.msgboxFTDisable = null;
                                                this.msgboxFTDisableDictionary.Remove(App.HostDescription);
                                            }
                                            catch (Exception)
                                            {

                                            }
                                        };
                                        // ShowDialog is modal, so this Invoke, and so the caller,
                                        // waits until the user dismisses the box.
                                        this.msgboxFTDisable.ShowDialog();
                                    }
                                    else
                                    {
                                        // Setting Topmost to true and then back to false lifts the
                                        // existing box above other windows without leaving it
                                        // pinned on top.
                                        this.msgboxFTDisable.Topmost = true;
                                        this.msgboxFTDisable.Topmost = false;
                                        this.msgboxFTDisable.Focus();
                                        this.msgboxFTDisable.BringIntoView();
                                    }
                                }));

                                // Returning here skips both the start message and the timer, so a
                                // blocked host receives nothing.
                                return;

                            }
                        }
                    }
                    else
                    {
                        // With no flag12 data, six deployment keys are written as empty strings
                        // under the section named by the base64-decoded command-line machine id.
                        IniFile objIniFile = new IniFile("RPCSettings.ini");
                        objIniFile.Write("bhs_deploy_insession", string.Empty, Base64Decode(App.CmdLineArgs.macId));
                        objIniFile.Write("bhs_deployment", string.Empty, Base64Decode(App.CmdLineArgs.macId));
                        objIniFile.Write("rs_deployment", string.Empty, Base64Decode(App.CmdLineArgs.macId));
                        objIniFile.Write("file_transfer", string.Empty, Base64Decode(App.CmdLineArgs.macId));
                        objIniFile.Write("ls_deployment", string.Empty, Base64Decode(App.CmdLineArgs.macId));
                        objIniFile.Write("bri_deployment", string.Empty, Base64Decode(App.CmdLineArgs.macId));
                    }
                }
                catch (Exception ex)
                {
                    // A parse failure is only logged. Execution continues to the start message as
                    // if no policy had been given.
                    Log.WriteErrorLog("E @ SNC Flag12 parsing [" + ex.ToString() + "][" + App.CmdLineArgs.flag12 + "]");
                }

                // The message goes out first and the timer second. The timer waits
                // PredefinedElements.RPC_HOST_STATE_TIME_OUT for the host's reply to this
                // file-transfer request.
                this.SendFileTransferStartMessageToRPCHost(this.objHostDetails.macId, this.objHostDetails.username, isPerformanceViewerFT);
                StartConnectionTimer(ResponseFromHostMessageTo.FileTransfer, this.objHostDetails.macId, PredefinedElements.RPC_HOST_STATE_TIME_OUT);
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("File Transfer : E @ LaunchFileTransferToHost : " + ex.ToString());
            }

        }

        /// <summary>
        /// Builds a "MESSAGE_TO" JSON envelope with operation "file_transfer". It is addressed to
        /// the host machine id and to the topic from GetProxyTopic(), then broadcast through the
        /// WebSocket client.
        /// </summary>
        public void SendFileTransferStartMessageToRPCHost(string hostMachineID, string hostUserTopic, bool isPerformanceViewerFT)
        {
            try
            {
                HostLoggInStateMessageTo hostLoggInStateMessageTo = new HostLoggInStateMessageTo();
                hostLoggInStateMessageTo.message_type = "MESSAGE_TO";
                hostLoggInStateMessageTo.to_machine_id = hostMachineID;
                hostLoggInStateMessageTo.to_username = GetProxyTopic();

                int hostOS;
                // A host_os value that does not parse leaves hostOS at 0 for the type lookup.
                Int32.TryParse(App.CmdLineArgs.host_os, out hostOS);
                // to check latest host yes or not
                int VersionNumber;
                // The version number is the version string with its dots removed, for example
                // "7.6.45" gives 7645. A value that fails to parse leaves 0.
                Int32.TryParse(this.objHostDetails.hostVersion.Replace(".", ""), out VersionNumber);

                HostLoggInStateMessageToDetails hostLoggInStateMessageToDetails = new HostLoggInStateMessageToDetails();
                hostLoggInStateMessageToDetails.type = GetHostStateTypeToSendHost(hostOS, VersionNumber);
                hostLoggInStateMessageToDetails.operation = "file_transfer";
                // The connection type is "2" for a performance-viewer transfer and "1" otherwise.
                hostLoggInStateMessageToDetails.connection_type = isPerformanceViewerFT ? "2" : "1";
                hostLoggInStateMessageTo.message_details = hostLoggInStateMessageToDetails;

                string payLoadClipboardSync = JsonConvert.SerializeObject(hostLoggInStateMessageTo);

                // The second argument is passed as false, as in the other broadcasts in this file.
                BroadCastMessageToWebSocketClient(payLoadClipboardSync, false);
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ SendFileTransferStartMessageToRPCHost : " + ex.ToString());
            }
        }

        /// <summary>
        /// Starts RPCFTViewer.exe from appPath with the prepared arguments and records its process
        /// id under "FtPid" for the host. ValidateFTRunningOrNot later reads that id to detect a
        /// running viewer.
        /// </summary>
        private void LaunchFileTransfer(string cmdLine, string hostMachineID)
        {
            try
            {
                string sFTPath = Path.Combine(appPath, "RPCFTViewer.exe");
                IniFile objIniFile = new IniFile("RPCSettings.ini");
                Log.WriteErrorLog("File Transfer : RPCFTViewer exe path : " + sFTPath);
                // Disposing the Process object only releases this process's handle to it; the
                // started viewer keeps running.
                using (Process p = Process.Start(new ProcessStartInfo(sFTPath, cmdLine)))
                {
                    int processId = p.Id;
                    objIniFile.Write("FtPid", processId.ToString(), hostMachineID);
                    Log.WriteErrorLog("File Transfer : RPCFTViewer Launched with pid : " + p.Id);
                };
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("File Transfer : E @ LaunchFileTransfer : " + ex.ToString());
            }
        }

        /// <summary>
        /// Maps the three inputs to a code from 0 to 5. Without a policy id, the result is 1 if the
        /// account flag is set, otherwise 0. With a policy id, an enabled account gives 2 when
        /// enableFT is true and 3 when it is false, and a disabled account gives 4 or 5 the same
        /// way. For example, a policy id, enableFT true and account false give 4.
        /// </summary>
        private int GetEnableFileTransferModeValue(string policyUniqueId, bool enableFT, bool isFTEnabledForUserAccount)
        {
            int EnableFileTransfer = 0;

            // A policy id made only of whitespace counts as no policy id.
            if (!string.IsNullOrWhiteSpace(policyUniqueId))
            {
                var isFTDisabled = enableFT;

                if (isFTEnabledForUserAccount)
                {
                    if (isFTDisabled)
                        EnableFileTransfer = 2;
                    else
                        EnableFileTransfer = 3;
                }
                else
                {
                    if (isFTDisabled)
                        EnableFileTransfer = 4;
                    else
                        EnableFileTransfer = 5;
                }
            }
            else
            {
                if (isFTEnabledForUserAccount)
                    EnableFileTransfer = 1;
                else
                    EnableFileTransfer = 0;
            }
            return EnableFileTransfer;
        }

        /// <summary>
        /// Prepares and launches the viewer directly. It writes host details into RPCSettings.ini
        /// under both the machine id and the base64 host description, decides between LAN and
        /// relay, and can notify the host. Every INI write happens before LaunchFileTransfer starts
        /// the process.
        /// </summary>
        private void PopulateINIValuesAndGetCmdForFileTransferLaunch(bool canSendMessageTo)
        {
            string cmdLine = string.Empty;

            try
            {
                // A viewer that is already running is brought forward, and no INI values are
                // rewritten.
                if (ValidateFTRunningOrNot())
                {
                    return;
                }

                bool isLANConnection = false;

                // to check latest host yes or not
                int VersionNumber;
                Int32.TryParse(this.objHostDetails.hostVersion.Replace(".", ""), out VersionNumber);

                // The host description arrives URL-encoded on the command line. Its base64 form
                // becomes the second INI section key used below.
                string hostMachinename = HttpUtility.UrlDecode(App.CmdLineArgs.hostDesc);
                string hostMachineID = this.objHostDetails.macId;
                string machineOS = App.CmdLineArgs.host_os;
                var hostOSVersion = this.objHostDetails.hostOSVersion;
                var hostVersion = this.objHostDetails.hostVersion;
                var proxyTopic = GetProxyTopic();
                var hostLocalIP = this.objHostDetails.hostIp;
                var hostPublicIP = this.objHostDetails.host_publicip;

                var hostProxyAddress = this.objHostDetails.proxy;

                IniFile objInifIle = new IniFile("RPCSettings.ini");
                var webLoginUser = App.CmdLineArgs.webLoginUser;
                var targetMachineOwnerTopic = this.objHostDetails.ownerTopicId;
                Log.WriteErrorLog(webLoginUser + " " + targetMachineOwnerTopic);
                string viewerAccessToken = App.CmdLineArgs.viewerAccessToken;
                string hostBrokerServer = this.objHostDetails.brokerServer;

                var base64hostDesc = ConvertToBase64(hostMachinename);

                // These four writes run on every launch. The last two go to the fixed
                // "RPCAppLauncher" section rather than a host section.
                objInifIle.Write("FTAppLauncher", "1", hostMachineID);
                objInifIle.Write("FTAppLauncherEmailID", webLoginUser, hostMachineID);
                objInifIle.Write("LaunchedFromWeb", "TRUE", "RPCAppLauncher");
                objInifIle.Write("TokenOwner", Base64Decode(App.CmdLineArgs.username), "RPCAppLauncher");

                try
                {
                    if (!string.IsNullOrEmpty(hostPublicIP))
                    {
                        // Keeps only the part before the first ':', so "host:port" is stored as
                        // "host". A value without a colon is stored unchanged.
                        var publicIP = hostPublicIP.Split(':')[0];
                        objInifIle.Write("hostpublicIP", publicIP, base64hostDesc);
                        objInifIle.Write("hostpublicIP", publicIP, hostMachineID);
                    }
                    else
                    {
                        Log.WriteErrorLog("File Transfer : Host public ip empty");
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteErrorLog("File Transfer : Exception @ hostgetting public ip [" + ex.ToString() + "]");
                }

                // An empty local IP is replaced with a fixed literal, so FTHostIPAddress and the
                // command line never get an empty value. IsFTConnectionTypeLAN below still reads
                // objHostDetails.hostIp, which stays empty.
                if (string.IsNullOrEmpty(hostLocalIP))
                {
                    Log.WriteErrorLog("File Transfer : hostipaddress empty - so setting [1.1.1.1]");
                    hostLocalIP = "1.1.1.1";
                }

                // Writes the comma-separated proxy list. GetBestProxyToConnect later reads it back
                // when building the relay payload.
                this.WriteBestProxies(hostProxyAddress, hostMachinename, hostMachineID, base64hostDesc);

                objInifIle.Write("HostOS", machineOS, base64hostDesc);
                objInifIle.Write("HostOS", machineOS, hostMachineID);
                objInifIle.Write("Attended", "0", hostMachineID);
                objInifIle.Write("HostOSDetails", hostOSVersion, hostMachineID);
                objInifIle.Write("FTHostIPAddress", hostLocalIP, hostMachineID);

                int hostOS;
                Int32.TryParse(machineOS, out hostOS);
                int hostVersionNumber;

                Int32.TryParse(this.objHostDetails.hostVersion.Replace(".", ""), out hostVersionNumber);

                // Hosts that pass VersionCheckForServicePerformanceMsgToSupport are always treated
                // as non-LAN. Only the others are checked for a shared public IP and a ping.
                if (VersionCheckForServicePerformanceMsgToSupport(hostOS, hostVersionNumber))
                {
                    isLANConnection = false;
                }
                else
                {
                    isLANConnection = this.IsFTConnectionTypeLAN(hostPublicIP, this.objHostDetails.hostIp, machineOS);
                }

                // The same LAN decision is passed to the viewer and to SendMessageToHost, so both
                // use the same route.
                cmdLine = GetFTCommandLineParameters(false, true, hostMachineID, hostMachinename, machineOS, hostVersion, VersionNumber, proxyTopic, "", "", "", hostPublicIP, hostLocalIP, viewerAccessToken, hostBrokerServer, isLANConnection);

                // The host is only notified when the caller allows it and the host is a Windows
                // host at or above DEEPINTEGRATION_WINDOWS_VERSIONSUPPORT.
                bool HostConfigConnectMessageVersionSupport = VersionCheckForHostGetHostStateSupport(hostOS, hostVersionNumber);
                if (canSendMessageTo && HostConfigConnectMessageVersionSupport)
                {
                    // The host is notified before the viewer process is started.
                    this.SendMessageToHost(isLANConnection);
                }

                Log.WriteErrorLog("fileTransferCmdLineArgs built for " + hostMachineID);

                LaunchFileTransfer(cmdLine, this.objHostDetails.macId);

            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("File Transfer : E @ PopulateINIValuesAndGetCmdForFileTransferLaunch : " + ex.ToString());
            }
        }


        /// <summary>
        /// Compares the dot-free version number, so "7.6.45" is checked as 7645. Non-Windows hosts
        /// always return false.
        /// </summary>
        private bool VersionCheckForHostGetHostStateSupport(int hostMachineOS, int hostVersionNumber)
        {
            if (hostMachineOS == ProcessTypes.Win)
            {

                if (hostVersionNumber >= DEEPINTEGRATION_WINDOWS_VERSIONSUPPORT)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Splits the comma-separated proxy list and writes HostBestProxy1 to HostBestProxyN plus
        /// HostBestProxyCount under both section keys. For example, "a:1,b:2" gives
        /// HostBestProxy1="a:1", HostBestProxy2="b:2" and a count of 2. Entries are stored without
        /// trimming.
        /// </summary>
        private void WriteBestProxies(string hostProxyAddress, string machineName, string machineID, string base64hostDesc)
        {
            try
            {
                // A null list throws here, the outer catch logs it, and nothing is written.
                string[] proxyIps = hostProxyAddress.Split(',');
                IniFile objIniFile = new IniFile("RPCSettings.ini");

                // String.Split always returns at least one element. An empty list therefore still
                // writes HostBestProxy1 as an empty string with a count of 1.
                if (proxyIps.Length > 0)
                {
                    try
                    {
                        for (int i = 1; i <= proxyIps.Length; i++)
                        {
                            objIniFile.Write(("HostBestProxy" + i.ToString()), proxyIps[i - 1], base64hostDesc);
                            objIniFile.Write(("HostBestProxy" + i.ToString()), proxyIps[i - 1], machineID);
                        }
                        objIniFile.Write("HostBestProxyCount", proxyIps.Length.ToString(), base64hostDesc);
                        objIniFile.Write("HostBestProxyCount", proxyIps.Length.ToString(), machineID);
                    }
                    catch (Exception ex)
                    {
                        // If the numbered writes fail, only the older two-key form is written, and
                        // it uses trimmed first and second entries.
                        Log.WriteErrorLog("CoreViewer Launch : Exception while writing best proxies in ini file, so we are going to old method. [" + ex.ToString() + "]");

                        string bestProxy = "";
                        string secondBestProxy = "";

                        bestProxy = proxyIps[0].Trim();
                        if (proxyIps.Length > 1)
                        {
                            secondBestProxy = proxyIps[1].Trim();
                        }

                        objIniFile.Write("HostBestProxy", bestProxy, base64hostDesc);
                        objIniFile.Write("HostSecondBestProxy", secondBestProxy, base64hostDesc);
                        objIniFile.Write("HostBestProxy", bestProxy, machineID);
                        objIniFile.Write("HostSecondBestProxy", secondBestProxy, machineID);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("CoreViewer Launch : E @ WriteBestProxies : " + ex.ToString());
            }
        }

        #region send proces to start host

        /// <summary>
        /// Tries the LAN route first and falls back to the WebSocket route. The loop body runs at
        /// most once, because success returns and failure clears isLanConnection.
        /// </summary>
        public void SendMessageToHost(bool isLanConnection)
        {
            string description = this.objHostDetails.macId;
            IniFile objIniFile = new IniFile("RPCSettings.ini");

            while (isLanConnection)
            {
                bool bLanStructSendSucccess = false;
                byte[] LanStruct = GetViewerPayLoadForLAN();
                if (LanStruct != null)
                {
                    // This key is written as soon as a LAN payload exists, even if the send below
                    // then fails.
                    objIniFile.Write("MessageToViaSuiteForFT", "1", description);
                    bLanStructSendSucccess = SendLanStructToHostService(LanStruct, this.objHostDetails.hostIp);
                }
                if (bLanStructSendSucccess)
                {
                    // Reaching this point means the UDP datagram was handed to the socket. The
                    // second key marks the LAN path, and the WebSocket route is skipped.
                    objIniFile.Write("MessageToViaSuitePipeForFT", "1", description);
                    return;
                }
                else
                {
                    isLanConnection = false;
                }
            }

            // An empty payload means building it failed. In that case nothing is broadcast and no
            // key is written.
            string payLoad = GetViewerPayLoadForTCP();
            if (!string.IsNullOrEmpty(payLoad))
            {
                BroadCastMessageToWebSocketClient(payLoad, false);

                objIniFile.Write("MessageToViaSuiteForFT", "1", description);
            }
        }

        /// <summary>
        /// Wraps the details from GetViewerPayLoadMessageDetails in a "MESSAGE_TO" envelope for the
        /// host and proxy topic. It returns an empty string when anything throws.
        /// </summary>
        private string GetViewerPayLoadForTCP()
        {
            string FTLaunchPayLoad = string.Empty;
            try
            {
                FTMessageTO ftMessageTO = new FTMessageTO();
                ftMessageTO.message_type = "MESSAGE_TO";
                ftMessageTO.to_machine_id = this.objHostDetails.macId;
                ftMessageTO.to_username = GetProxyTopic();
                FTMessageToDetails ftMessageToDetails = GetViewerPayLoadMessageDetails();
                ftMessageTO.message_details = ftMessageToDetails;

                FTLaunchPayLoad = JsonConvert.SerializeObject(ftMessageTO);
                Log.WriteErrorLog("FT Payload prepared for : " + ftMessageTO.to_machine_id);
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("File Transfer : E @ GetViewerPayLoadForTCP : " + ex.ToString());
            }
            return FTLaunchPayLoad;
        }

        /// <summary>
        /// Chooses the relay host name: the numbered HostBestProxy1 first, then the older
        /// HostBestProxy key. A trailing ":port" is removed, for example "relay:443" becomes
        /// "relay".
        /// </summary>
        private string GetBestProxyToConnect(string hostMachineID)
        {
            int bestproxyToConnect = 1;
            IniFile objIniFile = new IniFile("RPCSettings.ini");

            var hostProxy = objIniFile.Read("HostBestProxy" + bestproxyToConnect.ToString(), hostMachineID);
            if (string.IsNullOrEmpty(hostProxy))
            {
                hostProxy = objIniFile.Read("HostBestProxy", hostMachineID);
            }

            int colonLastIndex = hostProxy.LastIndexOf(":");
            // The last colon is used, so only the final segment is dropped. A colon at index 0 is
            // left in place.
            if (colonLastIndex > 0)
            {
                hostProxy = hostProxy.Substring(0, colonLastIndex);
            }

            if (string.IsNullOrEmpty(hostProxy))
            {
                // If both keys are missing or empty, a fixed default host name is used, so vproxy
                // is never empty.
                hostProxy = "proxy.example";
            }

            return hostProxy;
        }

        /// <summary>
        /// Builds the relay "connect" request. Which identity fields it carries depends on how far
        /// the host version passes the checks below. The chosen proxy is also recorded in the INI
        /// file under the host's machine id.
        /// </summary>
        private FTMessageToDetails GetViewerPayLoadMessageDetails()
        {
            FTMessageToDetails ftMessageToDetails = new FTMessageToDetails();
            IniFile objIniFile = new IniFile("RPCSettings.ini");

            var proxyAddressToConnect = GetBestProxyToConnect(this.objHostDetails.macId);
            objIniFile.Write("MessageToViaSuiteForFTBestProxy", proxyAddressToConnect, this.objHostDetails.macId);

            string hostDesc = this.objHostDetails.hostDesc;
            string conType = "2";
            string planDesc = App.userTypeInfoPerf.plan_desc;
            if (!string.IsNullOrEmpty(planDesc))
            {
                // Lower-casing makes the "enterprise" comparison below case-insensitive.
                planDesc = planDesc.ToLower();
            }

            // The dots are removed before parsing, and a failed parse leaves hostOS at 0.
            Int32.TryParse(this.objHostDetails.host_os.Replace(".", ""), out int hostOS);

            //publicIp
            string strIp = objIniFile.Read("IP", RPC_INI_SEC_GEN);
            string email = App.CmdLineArgs.webLoginUser;
            string strFirstName = objIniFile.Read("FirstName", RPC_INI_SEC_GEN);
            string localIP = GetLocalIPAddress();
            string reconnect = "0";

            bool hostVersionSupportForUnicode = VersionCheckForUnicodeSupport(hostOS, this.objHostDetails.hostVersion, this.objHostDetails.hostOSVersion);
            string myMacId = GetMACAddress(string.Empty);

            string hostOSUser = App.hostOSUser;
            string hostOSPass = App.hostOSPass;
            string unicodeCheckVal = "0";

            // The many-to-one check takes precedence over the unicode check. For example, an
            // Android host at "7.7.10" passes both and gets "2".
            if (VersionCheckForManyToOne(hostOS, this.objHostDetails.hostVersion, this.objHostDetails.hostOSVersion))
                unicodeCheckVal = "2";
            else if (hostVersionSupportForUnicode)
                unicodeCheckVal = "1";

            // Null credentials become empty strings, so the payload carries "" instead of null.
            if (hostOSUser == null)
                hostOSUser = string.Empty;
            if (hostOSPass == null)
                hostOSPass = string.Empty;

            // GetDomainName is only applied to a non-empty user name.
            if (!string.IsNullOrEmpty(hostOSUser))
            {
                hostOSUser = GetDomainName(hostOSUser);
            }

            ftMessageToDetails.type = "connect";
            ftMessageToDetails.hostdesc = hostDesc;
            ftMessageToDetails.conntype = conType;
            ftMessageToDetails.vproxy = proxyAddressToConnect;
            ftMessageToDetails.hostOsname = hostOSUser;
            ftMessageToDetails.hostOspass = hostOSPass;
            ftMessageToDetails.reconnect = reconnect;

            // There are three tiers. Unicode-capable hosts get every identity field plus
            // allow_deny, unicode and viewer_u_desc. Allow/deny-capable hosts get allow_deny, and
            // the identity fields only when host_os is not "2" or the session-id check passes.
            // Older hosts get the identity fields without allow_deny.
            if (hostVersionSupportForUnicode)
            {
                ftMessageToDetails.allow_deny = "1";
                ftMessageToDetails.localip = localIP;
                ftMessageToDetails.ip = strIp;
                ftMessageToDetails.emailid = email;
                // The unicode value computed above is only sent to unicode-capable hosts; older
                // hosts never receive the field.
                ftMessageToDetails.unicode = unicodeCheckVal;
                ftMessageToDetails.viewer_u_desc = myMacId;
            }
            else if (VersionCheckForAllowDeny(hostOS, this.objHostDetails.hostVersion))
            {
                ftMessageToDetails.allow_deny = "1";

                if ((this.objHostDetails.host_os != "2") || VersionCheckForSessionId(hostOS, this.objHostDetails.hostVersion))
                {
                    ftMessageToDetails.localip = localIP;
                    ftMessageToDetails.ip = strIp;
                    ftMessageToDetails.emailid = email;
                }
            }
            else
            {
                ftMessageToDetails.localip = localIP;
                ftMessageToDetails.ip = strIp;
                ftMessageToDetails.emailid = email;
            }

            // The first name is only added for the "enterprise" plan.
            if (planDesc == "enterprise")
            {
                ftMessageToDetails.firstname = strFirstName;
            }

            // use_old_websocket is only set, to "0", for host_os "1"; other hosts leave it at its
            // default.
            if (this.objHostDetails.host_os == "1") ftMessageToDetails.use_old_websocket = "0";

            return ftMessageToDetails;
        }

        /// <summary>
        /// Version compares each component as a number, so "7.6.5" is lower than "7.6.45" because 5
        /// is less than 45. This differs from the dot-stripped numbers used elsewhere. The
        /// threshold is 7.6.45 unless the host is OSX, ANDROID or NATIVE_IOS.
        /// </summary>
        private bool VersionCheckForSessionId(int hostOS, string hostVersion)
        {
            var protocolVersion = new Version("7.6.45");
            // new Version throws on a string with fewer than two numeric components, and callers'
            // catch blocks then handle it.
            Version winHostVersion = new Version(hostVersion);

            if (hostOS == ProcessTypes.OSX)
                protocolVersion = new Version("4.6.0");
            else if (hostOS == ProcessTypes.ANDROID)
                protocolVersion = new Version("7.6.31");
            else if (hostOS == ProcessTypes.NATIVE_IOS)
                protocolVersion = new Version("1.0.5");

            return winHostVersion.CompareTo(protocolVersion) >= 0;
        }

        /// <summary>
        /// Allow/deny support starts at 7.6.44, or at 7.6.30 for Android hosts.
        /// </summary>
        private bool VersionCheckForAllowDeny(int hostOS, string hostVersion)
        {
            var protocolVersion = new Version("7.6.44");
            Version winHostVersion = new Version(hostVersion);

            if (hostOS == ProcessTypes.ANDROID)
                protocolVersion = new Version("7.6.30");

            return winHostVersion.CompareTo(protocolVersion) >= 0;
        }

        /// <summary>
        /// On Windows, an OS version with major 5 or lower, or exactly 6.0, returns false before
        /// any host-version check. For example, "6.1.7601" passes that gate and is then compared
        /// with 7.6.63. Android needs 7.7.10 and OSX 4.6.0.
        /// </summary>
        private bool VersionCheckForManyToOne(int hostOS, string hostVersion, string hostOSVersion)
        {
            var protocolVersion = new Version("7.6.63");
            Version winHostVersion = new Version(hostVersion);

            if (hostOS == ProcessTypes.Win)
            {
                string[] version = hostOSVersion.Split('.');
                // version[1] is only read when the major part is 6, so a Windows OS version
                // without a dot still works for other majors.
                if (int.Parse(version[0]) <= 5 || (int.Parse(version[0]) == 6 && int.Parse(version[1]) <= 0))
                {
                    return false;
                }
            }
            else if (hostOS == ProcessTypes.ANDROID)
                protocolVersion = new Version("7.7.10");
            else if (hostOS == ProcessTypes.OSX)
                protocolVersion = new Version("4.6.0");

            return winHostVersion.CompareTo(protocolVersion) >= 0;
        }

        /// <summary>
        /// Windows uses the same OS-version gate as the many-to-one check and then needs 7.6.49,
        /// and Android needs 7.6.34. OSX and NATIVE_IOS always pass, and any other OS value returns
        /// false.
        /// </summary>
        private bool VersionCheckForUnicodeSupport(int hostOS, string hostVersion, string hostOSVersion)
        {
            if (hostOS == ProcessTypes.Win)
            {
                string[] version = hostOSVersion.Split('.');
                if (int.Parse(version[0]) <= 5 || (int.Parse(version[0]) == 6 && int.Parse(version[1]) <= 0))
                {
                    return false;
                }

                var protocolVersion = new Version("7.6.49");
                Version winHostVersion = new Version(hostVersion);

                return winHostVersion.CompareTo(protocolVersion) >= 0;
            }
            else if (hostOS == ProcessTypes.ANDROID)
            {
                var protocolVersion = new Version("7.6.34");
                Version androidversion = new Version(hostVersion);

                return androidversion.CompareTo(protocolVersion) >= 0;
            }
            else if (hostOS == ProcessTypes.OSX)
                return true;
            else if (hostOS == ProcessTypes.NATIVE_IOS)
                return true;

            return false;
        }

        /// <summary>
        /// Walks every address of the local host name and keeps the last IPv4 one. It returns an
        /// empty string when there is none or the lookup throws.
        /// </summary>
        private string GetLocalIPAddress()
        {
            string localIP = string.Empty;
            try
            {
                foreach (IPAddress address in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
                {
                    if (address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        localIP = address.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception while fetching local ip address: " + ex.ToString());
            }
            return localIP;
        }

        /// <summary>
        /// Sends the payload as a single UDP datagram to port 5960 on the host. A true result only
        /// means the socket accepted the datagram, since UDP gives no delivery confirmation.
        /// </summary>
        private bool SendLanStructToHostService(byte[] arrayToSend, string hostIP)
        {
            try
            {
                // Binding to address 0 and port 0 lets the system pick the local interface and an
                // ephemeral port.
                IPEndPoint local = new IPEndPoint(0, 0);

                using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.IP))
                {
                    if (socket != null)
                    {
                        socket.Bind(local);
                        // IPAddress.Parse throws for an empty value or a host name. The catch then
                        // reports failure, and the caller falls back to WebSocket.
                        IPEndPoint remote = new IPEndPoint(IPAddress.Parse(hostIP), 5960);
                        socket.SendTo(arrayToSend, remote);
                        Log.WriteErrorLog("Lan Struct Sent To Host Service : " + hostIP);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ SendLanStructToHostService : " + ex.ToString());
            }
            Log.WriteErrorLog("Lan Struct Sent To Host Service Failed : " + hostIP);
            return false;
        }

        /// <summary>
        /// Returns the raw struct bytes, or null on any failure. SendMessageToHost treats null the
        /// same as a failed send.
        /// </summary>
        private byte[] GetViewerPayLoadForLAN()
        {
            try
            {
                HostDiscovery hostDiscovery = GetFTLanStruct();
                return Serialize(hostDiscovery);
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("File Transfer : E @ GetViewerPayLoadForLAN : " + ex.ToString());
            }
            return null;
        }

        /// <summary>
        /// Copies the object's unmanaged layout into a byte array. The buffer is allocated to
        /// Marshal.SizeOf, filled with StructureToPtr, copied out and freed. fDeleteOld is false
        /// because the buffer is freshly allocated.
        /// </summary>
        private byte[] Serialize(object obj)
        {
            int size = Marshal.SizeOf(obj);
            IntPtr ptr = Marshal.AllocHGlobal(size);
            Marshal.StructureToPtr(obj, ptr, false);
            byte[] array = new byte[size];
            Marshal.Copy(ptr, array, 0, size);
            Marshal.FreeHGlobal(ptr);
            return array;
        }

        /// <summary>
        /// Fills the LAN request. A free local port is picked and recorded first, and fields above
        /// the base set are only filled when the matching version check passes; otherwise they keep
        /// their defaults.
        /// </summary>
        private HostDiscovery GetFTLanStruct()
        {
            HostDiscovery lanStruct = new HostDiscovery();

            IniFile objRPCSettings = new IniFile("RPCSettings.ini");
            int port = GetOpenPort();
            // The chosen port is saved under the host's machine id before the struct is built.
            objRPCSettings.Write("MessageToViaSuiteForFTFreePort", port.ToString(), this.objHostDetails.macId);

            int hostOsType;
            Int32.TryParse(this.objHostDetails.host_os.Replace(".", ""), out hostOsType);

            string firstname = objRPCSettings.Read("FirstName", RPC_INI_SEC_GEN);
            string email = App.CmdLineArgs.webLoginUser;
            string viewerToken = this.objHostDetails.viewerAccessToken;
            // The viewer id here is read from the INI "ID" key, while the relay payload uses
            // GetMACAddress instead.
            string myMacId = objRPCSettings.Read("ID", RPC_INI_SEC_GEN);
            string localIP = GetLocalIPAddress();

            string hostOSUser = App.hostOSUser;
            string hostOSPass = App.hostOSPass;

            if (hostOSUser == null)
                hostOSUser = string.Empty;
            if (hostOSPass == null)
                hostOSPass = string.Empty;

            if (!string.IsNullOrEmpty(hostOSUser))
            {
                hostOSUser = GetDomainName(hostOSUser);
            }

            lanStruct.m_hostDesc = this.objHostDetails.macId;
            lanStruct.m_hostIP = string.Empty;
            lanStruct.m_msgType = 1;
            lanStruct.m_userName = this.objHostDetails.username;
            // The port is stored as htonl(port) rather than the plain value.
            lanStruct.m_port = htonl(port);
            lanStruct.m_ViewerType = 2; // FT
            lanStruct.m_firstName = firstname;
            lanStruct.m_hostOsname = hostOSUser;
            lanStruct.m_hostOspass = hostOSPass;
            lanStruct.m_reconnect = 0;
            lanStruct.m_WinAutoLogin = 0;

            // This uses the same allow/deny threshold as the relay payload, but without the
            // unicode tier in front of it.
            if (VersionCheckForAllowDeny(hostOsType, this.objHostDetails.hostVersion))
            {
                lanStruct.m_allowDenySupport = 1;
            }
            else
            {
                lanStruct.m_allowDenySupport = 0;
            }

            if (VersionCheckForSessionId(hostOsType, this.objHostDetails.hostVersion))
            {
                lanStruct.m_LocalIP = localIP;
                lanStruct.m_EmailID = email;
            }

            if (VersionCheckForLanValidation(hostOsType, this.objHostDetails.hostVersion))
            {
                lanStruct.m_proxyTopic = this.objHostDetails.username;
                lanStruct.m_viewerToken = viewerToken;
            }

            if (VersionCheckForManyToOne(hostOsType, this.objHostDetails.hostVersion, this.objHostDetails.hostOSVersion))
            {
                lanStruct.m_viewer_u_desc = myMacId;
            }
            return lanStruct;
        }

        /// <summary>
        /// Returns the first port from 25100 to 27099 that no active TCP listener is using; the
        /// upper bound 27100 is excluded. Only TCP listeners are checked, and 0 is returned when
        /// every port in the range is taken.
        /// </summary>
        private int GetOpenPort()
        {
            int start = 25100, end = 27100;
            var usedPorts = IPGlobalProperties.GetIPGlobalProperties()
            .GetActiveTcpListeners().Select(p => p.Port).ToList();

            int openPort = 0;
            for (int port = start; port < end; port++)
            {
                if (!usedPorts.Contains(port))
                {
                    openPort = port;
                    break;
                }
            }
            return openPort;
        }

        /// <summary>
        /// LAN validation fields need host version 7.6.48, or 7.6.33 for Android.
        /// </summary>
        private bool VersionCheckForLanValidation(int hostOS, string hostVersion)
        {
            var protocolVersion = new Version("7.6.48");
            Version winHostVersion = new Version(hostVersion);

            if (hostOS == ProcessTypes.ANDROID)
                protocolVersion = new Version("7.6.33");

            return winHostVersion.CompareTo(protocolVersion) >= 0;
        }

        /// <summary>
        /// Picks LAN only for host OS "1" or "2", and only when the INI key disable_ftlan is not
        /// "1". The viewer's public IP must equal the host's public IP without its port, and the
        /// host's local IP must answer a ping. For example, host "x:5000" and viewer "x" match.
        /// </summary>
        private bool IsFTConnectionTypeLAN(string hostPublicIP, string hostLocalIP, string machineOS)
        {
            bool isLAN = false;
            try
            {
                IniFile objIniFile = new IniFile("RPCSettings.ini");
                string disableftLAN = objIniFile.Read("disable_ftlan", RPC_INI_SEC_GEN);
                if (machineOS == "1" || machineOS == "2")
                {
                    if (disableftLAN != "1")
                    {
                        Log.WriteErrorLog("File Transfer : HostPublicIP : " + hostPublicIP + ", HostLocalIP : " + hostLocalIP);

                        if (!string.IsNullOrEmpty(hostPublicIP))
                        {
                            string hostPubIP = string.Empty;
                            string viewerPublicIP = objIniFile.Read("IP", MainWindow.RPC_INI_SEC_GEN);
                            Log.WriteErrorLog("File Transfer : ViewerPublic : " + viewerPublicIP);
                            // Only the part before the first ':' is compared, so the host's port
                            // does not block a match.
                            if (hostPublicIP.Contains(":"))
                            {
                                hostPubIP = hostPublicIP.Substring(0, hostPublicIP.IndexOf(':'));
                            }
                            else
                            {
                                hostPubIP = hostPublicIP;
                            }

                            Log.WriteErrorLog("File Transfer : HostPublicIP after trim : " + hostPubIP);
                            if (!string.IsNullOrEmpty(viewerPublicIP) && !string.IsNullOrEmpty(hostPubIP))
                            {
                                // Both sides are trimmed before comparing, so surrounding spaces
                                // do not block a match.
                                if (viewerPublicIP.Trim() == hostPubIP.Trim())
                                {
                                    if (!string.IsNullOrEmpty(hostLocalIP) && PingFTHostLanIP(hostLocalIP))
                                    {
                                        Log.WriteErrorLog("File Transfer : Launch FT Lan Connection");
                                        isLAN = true;
                                    }
                                }
                            }
                            else
                            {
                                Log.WriteErrorLog("File Transfer : IsFTConnectionTypeLAN : Public IP of Viewer is Empty");
                            }
                        }
                        else
                        {
                            Log.WriteErrorLog("File Transfer : IsFTConnectionTypeLAN : Public IP of Host is Empty");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("File Transfer : E @ IsFTConnectionTypeLAN : " + ex.ToString());
            }
            return isLAN;
        }
        /// <summary>
        /// Sends one ICMP echo with a 50 ms timeout. Any status other than Success, or an
        /// exception, returns false.
        /// </summary>
        public bool PingFTHostLanIP(string nameOrAddress)
        {
            try
            {
                using (Ping pinger = new Ping())
                {
                    PingReply reply = pinger.Send(nameOrAddress, 50);

                    if (reply.Status == IPStatus.Success)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("File Transfer : E @ PingHostLanIP : " + ex.ToString());
            }
            return false;
        }
        #endregion
        #endregion
    }
}
