/*
 * Builds and sends the viewer's messages to a remote host, and handles the scheduler-based access
 * rules that decide whether a connection may go ahead. GetMessageToData gathers host details, plan
 * flags, encrypted credentials and scheduler timeouts into one "startHost?" query string.
 * ValidateSchedulerAllowConnection reads the resource and scheduler ids, fetches the schedule over
 * HTTP and checks its access settings. If the host must first report its logged-in state, it sends
 * a state query and starts a 15-second fallback timer. Named event handles, one-shot timers kept
 * in ConnectionTimersDic, and INI sections keyed by host machine id carry the shutdown and
 * scheduler state to other parts of the program.
 */
using CalvaBexAppLauncher;
using ZaldaRio;
using System;
using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Xml.Serialization;
using WebSocketClient;

namespace AlmeVio
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Returns the "startHost?" message for the host, with every setting that has a value.
        /// machineId joins the host MAC and this viewer's MAC as
        /// "PH_&lt;host&gt;_PV_&lt;viewer&gt;". The values are then flattened by
        /// ConvertToPerformanceQueryString. Properties left empty, such as enableFT on a
        /// non-enterprise plan, are dropped from the string.
        /// </summary>
        private PerformanceHostMessageDetails GetMessageToData()
        {
            //get mac address
            string macID = GetMACAddress(string.Empty);
            string connectionId = string.Empty;
            string enableFT = string.Empty;
            string enableRemotePrint = string.Empty;
            string registeredEmailId = objHostDetails.webLoginUser;

            IniFile INI = new IniFile("RPCSettings.ini");
            string strPlanDesc = App.userTypeInfoPerf.plan_desc;

            // enableFT and enableRemotePrint stay empty unless the plan is "enterprise", compared
            // case-insensitively. Empty values are skipped by the query builder, so both keys are
            // then left out of the message.
            if (!string.IsNullOrEmpty(strPlanDesc) && strPlanDesc.ToLower() == "enterprise")
            {
                enableFT = "1";
                enableRemotePrint = "1";

                string strUserTypeInfo = App.userTypeInfoPerf.userType;
                // A "sub user" on an enterprise plan can lose either flag. File transfer follows
                // App.FTAllowed, and remote print is turned off only when remote_print is exactly
                // "0". Any other value keeps it at "1".
                if (!string.IsNullOrEmpty(strUserTypeInfo) && strUserTypeInfo.ToLower() == "sub user")
                {
                    if (App.FTAllowed)
                    {
                        enableFT = "1";
                    }
                    else
                    {
                        enableFT = "0";
                    }

                    if (App.userComputerSettingsPerf.remote_print == "0")
                    {
                        enableRemotePrint = "0";
                    }
                }
            }

            string strViewerPersonalKey = string.Empty, strProfileUserName = string.Empty, strProfilePassword = string.Empty;

            if (hostAuthenticationCredentials != null)
            {
                // The personal key is encrypted in both the original and the V2 scheme.
                // GetPerformanceV2PersonalKey then picks which one to send, based on the remote
                // engine version.
                if (!string.IsNullOrEmpty(hostAuthenticationCredentials.HostPersonalKeyEntered))
                {
                    string personalKeyEncrypted = PerformanceCodecJson.Instance.AESEncrypted(hostAuthenticationCredentials.HostPersonalKeyEntered);
                    string personalKeyEncryptedV2 = AESEncryptedV2Key(hostAuthenticationCredentials.HostPersonalKeyEntered);
                    strViewerPersonalKey = GetPerformanceV2PersonalKey(personalKeyEncrypted, personalKeyEncryptedV2);
                }

                // Username and password are encrypted only in the original scheme. Empty entries
                // stay empty and are left out of the query string.
                if (!string.IsNullOrEmpty(hostAuthenticationCredentials.HostProfileUsernameEntered))
                {
                    strProfileUserName = PerformanceCodecJson.Instance.AESEncrypted(hostAuthenticationCredentials.HostProfileUsernameEntered);
                }

                if (!string.IsNullOrEmpty(hostAuthenticationCredentials.HostProfilePasswordEntered))
                {
                    strProfilePassword = PerformanceCodecJson.Instance.AESEncrypted(hostAuthenticationCredentials.HostProfilePasswordEntered);
                }
            }

            string strLut = string.Empty;
            string strLst = string.Empty;

            // lut and lst are filled only when both scheduler ids are set. Otherwise they stay
            // empty and are omitted from the message. When filled, they are "-1" or a minute
            // count, never empty, so they are always sent.
            if (!string.IsNullOrEmpty(ResourceUid) && !string.IsNullOrEmpty(SchedulerUid))
            {
                GetSchedulerDetailsForCodecMsgTo(ResourceSchedulerGroupItem, ref strLut, ref strLst);
            }

            PerformanceHostMessageDetailProperties msgDetailsProps = new PerformanceHostMessageDetailProperties()
            {
                machineId = "PH_" + objHostDetails.macId + "_PV_" + macID,
                userName = objHostDetails.username,
                viewerVersion = GetCodecEngineAssemblyVersion(),
                remoteOS = ConvertHostOSToremoteOS(objHostDetails.host_os),
                viewerIp = GetViewerPublicIP(),
                hostName = objHostDetails.hostDesc,
                viewerName = Environment.MachineName,
                registeredEmailId = objHostDetails.webLoginUser,
                fileTransferAuth = "False",
                enableAuth = App.userComputerSettingsPerf.sys_auth,
                personalKey = strViewerPersonalKey,
                userNameWin = strProfileUserName,
                password = strProfilePassword,
                connectionId = GetPerformanceViewerConnectionId(),
                enableFT = enableFT,
                enableRemotePrint = enableRemotePrint,
                lut = strLut,
                lst = strLst
            };

            string msg = ConvertToPerformanceQueryString(msgDetailsProps);
            return new PerformanceHostMessageDetails() { msg = msg };
        }

        private string GetPerformanceV2PersonalKey(string personalKeyEncrypted, string personalKeyEncryptedV2)
        {
            string msg = string.Empty;
            string strRemoteVersion = GetCodecEngineAssemblyVersion();
            bool blSupportedVersion = false;

            if (string.IsNullOrWhiteSpace(strRemoteVersion))
            {
                blSupportedVersion = true;
            }
            else
            {
                if (App.CmdLineArgs.host_os == "1")
                {
                    blSupportedVersion = IsLatestRemoteVersion(new Version(strRemoteVersion));
                }
            }

            if (blSupportedVersion && !string.IsNullOrWhiteSpace(personalKeyEncryptedV2))
            {
                return personalKeyEncryptedV2;
            }

            return personalKeyEncrypted;
        }

        public bool IsLatestRemoteVersion(Version remoteVersion)
        {
            Version vMinWinHost = new Version(1, 0, 229, 0);

            return remoteVersion > vMinWinHost;
        }

        /// <summary>
        /// Encrypts with the V2 routine only for non-empty input. Null or empty input yields an
        /// empty string, which the caller treats as "no V2 key".
        /// </summary>
        public string AESEncryptedV2Key(string secretKey)
        {
            if (!string.IsNullOrEmpty(secretKey))
            {
                return PKEncryptDecryptV2(secretKey, EncryptMode.ENCRYPT);
            }
            return string.Empty;
        }

        /// <summary>
        /// A 15-digit UTC timestamp down to milliseconds (two-digit year through milliseconds).
        /// Each call gives a new value, so two calls within the same millisecond give the same id.
        /// </summary>
        private string GetPerformanceViewerConnectionId()
        {
            return DateTime.UtcNow.ToString("yyMMddHHmmssfff");
        }

        /// <summary>
        /// Reflects over the public properties and appends "name=value&amp;" for each one whose
        /// value is non-null and not whitespace. The final Length-- removes the trailing '&amp;'.
        /// If no property qualified, it removes the '?' and leaves "startHost".
        /// </summary>
        private string ConvertToPerformanceQueryString(PerformanceHostMessageDetailProperties msgDetails)
        {
            System.Reflection.PropertyInfo[] infos = typeof(PerformanceHostMessageDetailProperties).GetProperties();
            StringBuilder builder = new StringBuilder("startHost?");
            foreach (System.Reflection.PropertyInfo info in infos)
            {
                string name = info.Name;
                object val = (info.GetValue(msgDetails));
                if (val != null && !string.IsNullOrWhiteSpace(val.ToString()))
                {
                    // Only viewerName is wrapped in double quotes. Other values, including
                    // encrypted strings, are appended as they are, with no URL escaping.
                    if (name == "viewerName")
                    {
                        //wrap the viewer name inside double quotes to host special characters
                        builder.AppendFormat("{0}=\"{1}\"&", info.Name, val.ToString());
                    }
                    else
                    {
                        builder.AppendFormat("{0}={1}&", info.Name, val.ToString());
                    }
                }
            }
            if (builder.Length > 0)
            {
                builder.Length--;
            }

            return builder.ToString();
        }

        private string GetViewerPublicIP()
        {
            string strPublicIP = "";
            try
            {
                IniFile INI = new IniFile("RPCSettings.ini");

                string strIPValue = INI.Read("IP", RPC_INI_SEC_GEN);

                if (string.IsNullOrEmpty(strIPValue) || strIPValue == "1.1.1.1")
                {
                    string strCmdOutput = GetPublicIP();

                    if (!string.IsNullOrEmpty(strCmdOutput))
                    {
                        // Only newline characters are trimmed before caching. The value returned
                        // is re-read from the INI, so it matches what later calls will see.
                        INI.Write("IP", strCmdOutput.Trim(new char[] { '\n' }), RPC_INI_SEC_GEN);

                        strPublicIP = INI.Read("IP", RPC_INI_SEC_GEN);
                    }
                    else
                    {
                        try
                        {
                            //FallbackURL1
                            WebClient client = new WebClient();
                            // Second lookup, used when GetPublicIP returned nothing. The response
                            // body is taken as the address.
                            strCmdOutput = client.DownloadString("http://icanhazip.com/");

                            if (!string.IsNullOrEmpty(strCmdOutput))
                            {
                                INI.Write("IP", strCmdOutput.Trim(new char[] { '\n' }), RPC_INI_SEC_GEN);

                                strPublicIP = INI.Read("IP", RPC_INI_SEC_GEN);
                            }
                        }
                        catch (Exception ex)
                        {
                            INI.Write("IP", "1.1.1.1", RPC_INI_SEC_GEN);
                            strPublicIP = "1.1.1.1";
                        }

                    }
                }
                else
                {
                    strPublicIP = INI.Read("IP", RPC_INI_SEC_GEN);
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ GetViewerPublicIP : " + ex.ToString());
            }
            return strPublicIP;
        }

        /// <summary>
        /// Maps the numeric host OS to the remote-OS code sent to the engine, from 0 to 5, or 255
        /// for anything unmatched. A string that does not parse becomes 0 through TryParse. It then
        /// goes through the switch like a parsed 0.
        /// </summary>
        private string ConvertHostOSToremoteOS(string hostOS)
        {
            int remoteOS;
            int.TryParse(hostOS, out int HostOS);

            switch (HostOS)
            {
                case Windows:
                    remoteOS = 0;
                    break;
                case Mac:
                    remoteOS = 1;
                    break;
                case IOS:
                    remoteOS = 2;
                    break;
                case Android:
                    remoteOS = 3;
                    break;
                case Web:
                    remoteOS = 4;
                    break;
                case Linux:
                    remoteOS = 5;
                    break;
                default:
                    remoteOS = 255;
                    break;
            }
            return remoteOS.ToString();
        }

        /// <summary>
        /// Sends a "codecHostExit" MESSAGE_TO carrying the same "PH_&lt;host&gt;_PV_&lt;viewer&gt;"
        /// machine id used in startHost. It then tears down the local engine pipe. The pipe is
        /// stopped only after the broadcast call returns. Any exception is logged and stops the
        /// remaining steps.
        /// </summary>
        public void CancelConnectionToPerformanceHost()
        {
            try
            {
                string machineId = "PH_" + objHostDetails.macId + "_PV_" + GetMACAddress("");
                PerformanceHostMessageDetails messageDetails = new PerformanceHostMessageDetails() { msg = "codecHostExit?machineId=" + machineId };
                messageDetails.viewer_username = objHostDetails.webLoginUser;
                messageDetails.viewer_topicid = objHostDetails.username;

                PerformanceHostMsgTo performanceHostMsgTo = new PerformanceHostMsgTo() { message_type = "MESSAGE_TO", message_details = messageDetails, to_machine_id = MachineIDToPerformanceHost(objHostDetails.macId), to_username = GetProxyTopic() };

                string strJsonData = Newtonsoft.Json.JsonConvert.SerializeObject(performanceHostMsgTo);

                BroadCastMessageToWebSocketClient(strJsonData, false);
                Log.WriteErrorLog("Performance Viewer Cancel Connection MsgTo Sent " + strJsonData);

                StopCodecEnginePipeConnectionAndRemoveFromList();
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ CancelConnectionToPerformanceHost " + ex.ToString());
            }
        }

        /// <summary>
        /// Uses the Base64-decoded owner topic when it is non-blank and differs from the host's
        /// username. Otherwise it falls back to the host username. Either way, the message is never
        /// addressed to an empty topic unless the username itself is empty.
        /// </summary>
        private string GetProxyTopic()
        {
            string ownerTopic = Base64Decode(App.OwnerTopicId);
            if (!string.IsNullOrWhiteSpace(ownerTopic) && objHostDetails.username != ownerTopic)
            {
                return ownerTopic;
            }
            ownerTopic = objHostDetails.username;
            return ownerTopic;
        }

        /// <summary>
        /// Signals every helper tied to this session to stop, closes both WebSocket clients, and
        /// then ends the process. Each step has its own try/catch so one failure does not skip the
        /// others. The finally block exits with code 0 even when an exception escaped.
        /// </summary>
        private void CloseLauncherOnViewerClose()
        {
            try
            {
                Log.WriteErrorLog("CloseLauncherOnViewerClose Called.");

                string strMacID = objHostDetails.macId;
                string strConnectionId = string.Empty;
                string macID = GetMACAddress("");

                // The connection id depends on whether the engine pipe connected. With the pipe it
                // is "PH_<hostMac>_PV_<viewerMac>", the same id used in startHost. Without it, the
                // host macId alone is used. That id names the file-transfer and engine-exit events
                // below.
                if (App.IsPerformancePipeConnectionSuccess)
                {
                    strMacID = objHostDetails.macId;
                    strConnectionId = "PH_" + strMacID + "_PV_" + macID;
                }
                else
                {
                    strConnectionId = objHostDetails.macId;
                }

                // Chat close event names differ by mode. With the pipe the name is
                // "RPC-Chat-Close-PH_<host>_PV_<viewer>_Chat", and without it
                // "RPC-Chat-Close-<viewer>_<host>_Chat". Note that the viewer MAC comes first in
                // the second form.
                if (App.IsPerformancePipeConnectionSuccess)
                {
                    SetChatExitEvent(strConnectionId + "_Chat");
                }
                else
                {
                    try
                    {
                        string strMachineId = macID + "_" + strMacID + "_Chat";
                        SetChatExitEvent(strMachineId);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteErrorLog("E @ SetChatExitEvent : " + ex.ToString());
                    }
                }

                KillChatProcess();

                try
                {
                    // Running file transfers are killed only in pipe mode. The FT abort event
                    // below is set in both modes.
                    if (App.IsPerformancePipeConnectionSuccess)
                    {
                        KillRunningFileTransferForPerformance(strMacID);
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteErrorLog("E @ KillRunningFileTransferForPerformance : " + ex.ToString());
                }

                SetFTAbortEvent(strConnectionId);

                SetCodeEngineExitAbortEvent(strConnectionId);

                try
                {
                    #region Close WhiteBoard
                    CloseWhiteBoardPopup(objHostDetails.hostDesc);
                    #endregion
                }
                catch (Exception ex)
                {
                    Log.WriteErrorLog("E @ CloseWhiteBoardPopup : " + ex.ToString());
                }

                // Closed here without any connection check. The next block then checks
                // isConnected, closes again if still connected, and clears the reference.
                if (objRPCWebSocketClientCodec != null)
                {
                    try
                    {
                        objRPCWebSocketClientCodec.CloseConnection();
                    }
                    catch (Exception ex)
                    {
                        Log.WriteErrorLog("E @ objRPCWebSocketClientCodec : " + ex.ToString());
                    }
                }

                try
                {
                    if (objRPCWebSocketClientCodec != null)
                    {
                        if (objRPCWebSocketClientCodec.isConnected)
                        {
                            objRPCWebSocketClientCodec.CloseConnection();
                        }

                        objRPCWebSocketClientCodec = null;
                    }
                }
                catch (Exception)
                { }

                try
                {
                    // The shared application client is closed and set to null.
                    // ReadWebSocketDataForClassic loops only while this client is non-null and
                    // connected, so this also ends that reader loop.
                    if (AlmeVio.App.WebSocketClient != null)
                    {
                        if (AlmeVio.App.WebSocketClient.isConnected)
                        {
                            AlmeVio.App.WebSocketClient.CloseConnection();
                        }

                        AlmeVio.App.WebSocketClient = null;
                    }
                }
                catch (Exception)
                {  }

                Log.WriteErrorLog("CloseLauncherOnViewerClose Done.");
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ CloseLauncherOnViewerClose : " + ex.ToString());
            }
            finally
            {
                // Environment.Exit terminates the process with code 0 at this point.
                Environment.Exit(0);
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Kills the chat process only if one was recorded, then clears the reference so a second
        /// call only logs "ChatProcess is null."
        /// </summary>
        public void KillChatProcess()
        {
            try
            {
                if (ChatProcess != null)
                {
                    ChatProcess.Kill();
                    ChatProcess = null;
                }
                else
                {
                    Log.WriteErrorLog("ChatProcess is null.");
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ KillChatProcess : " + ex.ToString());
            }
        }

        /// <summary>
        /// Opens or creates a global manual-reset event named from the machine id and sets it. A
        /// process waiting on the same name is released. A manual-reset event stays signaled until
        /// reset, so late waiters are released too while the event exists.
        /// </summary>
        private void SetCodeEngineExitAbortEvent(string machineId)
        {
            try
            {
                string sEventName = "Global\\ExitCodecAbort_viewer_" + machineId;
                EventWaitHandle eventHandle = new EventWaitHandle(false, EventResetMode.ManualReset, sEventName);
                eventHandle.Set();
                Log.WriteErrorLog("Performance Viewer Exit Connection Event set : " + sEventName);
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @SetCodeEngineExitAbortEvent : " + ex.ToString());
            }
        }

        /// <summary>
        /// Same pattern as the engine exit event, with an "RPC-FTU-Abort-" prefix and no "Global\\"
        /// namespace.
        /// </summary>
        private void SetFTAbortEvent(string machineId)
        {
            try
            {
                EventWaitHandle eventHandle = new EventWaitHandle(false, EventResetMode.ManualReset, "RPC-FTU-Abort-" + machineId);
                eventHandle.Set();

            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @  SetFTAbortEvent : " + ex.ToString());
            }
        }

        /// <summary>
        /// Sets the "RPC-Chat-Close-" event. Failures are swallowed here, so the caller's catch
        /// around it only sees exceptions from its own code.
        /// </summary>
        private void SetChatExitEvent(string machineId)
        {
            try
            {
                Log.WriteErrorLog("Close chat");
                EventWaitHandle eventHandle = new EventWaitHandle(false, EventResetMode.ManualReset, "RPC-Chat-Close-" + machineId);
                eventHandle.Set();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Starts a fallback timer keyed by (host machine id, operation). Any existing timer for
        /// the same key is first disposed, so restarting extends the wait instead of adding a
        /// second timer. Tuple keys compare by value, so a fresh Tuple with the same two values
        /// finds the earlier entry.
        /// </summary>
        private void StartConnectionTimer(ResponseFromHostMessageTo operation, string hostMachineID, int interval)
        {
            try
            {
                HostConnectionTimer hostConnection = new HostConnectionTimer();
                hostConnection.Operation = operation;
                hostConnection.HostMachineID = hostMachineID;

                StopConnectionTimer(hostConnection);

                lock (_lockSessionTimerObject)
                {
                    // dueTime and period are both the interval, for example 15000 ms. The callback
                    // removes and disposes the timer on its first run, so in practice it fires
                    // once.
                    var connTimer = new System.Threading.Timer(ConnectionFailedTimerCallback, hostConnection, interval, interval);
                    var connectionTuple = Tuple.Create(hostConnection.HostMachineID, hostConnection.Operation);
                    if (ConnectionTimersDic.TryAdd(connectionTuple, connTimer))
                    {
                        Log.WriteErrorLog(hostConnection.Operation.ToString() + " -> Timer started : " + hostConnection.HostMachineID);
                    }
                    else
                    {
                        Log.WriteErrorLog(hostConnection.Operation.ToString() + " -> Timer Failed to start : " + hostConnection.HostMachineID);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ StartConnectionTimer : " + ex.ToString());
            }
        }

        /// <summary>
        /// Removes and disposes the timer for the key, under the same lock as StartConnectionTimer.
        /// A key with no timer is ignored, so this is safe to call before starting and from the
        /// callback.
        /// </summary>
        private void StopConnectionTimer(HostConnectionTimer connectionDetails)
        {
            try
            {
                lock (_lockSessionTimerObject)
                {
                    var connectionTuple = Tuple.Create(connectionDetails.HostMachineID, connectionDetails.Operation);
                    if (ConnectionTimersDic.TryRemove(connectionTuple, out var connTimer))
                    {
                        connTimer.Dispose();
                        Log.WriteErrorLog(connectionDetails.Operation.ToString() + " -> Timer removed : " + connectionDetails.HostMachineID);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ StopConnectionTimer : " + ex.ToString());
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread when no reply arrived in time. It first removes its own
        /// timer so the periodic timer does not fire again. It then runs the fallback for the
        /// operation.
        /// </summary>
        private void ConnectionFailedTimerCallback(object state)
        {
            try
            {
                HostConnectionTimer hostConnection = (HostConnectionTimer)state;
                Log.WriteErrorLog(hostConnection.Operation.ToString() + " -> Timer executed : " + hostConnection.HostMachineID);
                StopConnectionTimer(hostConnection);
                switch (hostConnection.Operation)
                {
                    // On file-transfer timeout, the launch goes ahead through the INI-driven path,
                    // called with false.
                    case ResponseFromHostMessageTo.FileTransfer:
                        /* Connection timed out hence run performance file transfer */
                        PopulateINIValuesAndGetCmdForFileTransferLaunch(false);
                        break;
                    // On whiteboard timeout, the launch dialog is shown. This callback is not on
                    // the UI thread, so any marshaling is up to ShowWhiteBoardPopup.
                    case ResponseFromHostMessageTo.WhiteBoard:
                        /* Connection timed out hence show whiteboard launch dialog */
                        ShowWhiteBoardPopup();
                        break;
                    // On chat timeout, chat is launched after messaging the host.
                    case ResponseFromHostMessageTo.Chat:
                        /* Connection timed out */
                        SendChatMessageToHostAndLaunchChat();
                        break;
                    // A scheduler-connection timeout only removes the timer; no further action is
                    // taken.
                    case ResponseFromHostMessageTo.SchedulerConnection:
                        /* Connection timed out */
                        break;
                    default:
                        Log.WriteErrorLog("Unknown message @ ConnectionFailedTimerCallback:[" + hostConnection.Operation.ToString() + "]");
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ ConnectionFailedTimerCallback : " + ex.ToString());
            }
        }

        /// <summary>
        /// Returns false to stop the launch and true to let it proceed. The launch stops when the
        /// host is too old for scheduling (a dialog is shown), or when the schedule requires asking
        /// the host for its logged-in state first. Having no scheduler ids, or an exception, lets
        /// the launch proceed.
        /// </summary>
        private bool ValidateSchedulerAllowConnection()
        {
            try
            {
                //get the resource and scheduler IDs from commandline args if apply
                if (!string.IsNullOrEmpty(App.CmdLineArgs.ruid))
                {
                    // Command-line ids are Base64 and replace any ids already set. If an argument
                    // is missing, the existing field value is kept.
                    ResourceUid = Base64Decode(App.CmdLineArgs.ruid);
                }
                if (!string.IsNullOrEmpty(App.CmdLineArgs.suid))
                {
                    SchedulerUid = Base64Decode(App.CmdLineArgs.suid);
                }

                if (!string.IsNullOrEmpty(ResourceUid) && !string.IsNullOrEmpty(SchedulerUid))
                {
                    Log.WriteErrorLog("ResID: " + ResourceUid + " SchID: " + SchedulerUid);

                    // fetch resourc group settings by calling web API
                    if (!VersionCheckForSchedulerHostSupport())
                    {
                        // The dialog is shown modally on the UI thread through Dispatcher.Invoke.
                        // This call blocks until the user closes it, and only then does the method
                        // return false.
                        Log.WriteErrorLog("host is old, schedule access doesn't support");
                        System.Windows.Application.Current.Dispatcher.Invoke((System.Action)(() =>
                        {
                            objAnimationWindow.Hide();
                            RPCMessageBox dialog = new RPCMessageBox(this, true, MessageBoxOperationType.SchedulerOldHost);

                            var strTextContent = string.Format(ZaldaRio.Properties.strings.Scheduled_Remote_Notice, "CalvaBex");

                            dialog.txtMessage.Text = strTextContent;
                            dialog.ShowDialog();
                        }));
                        return false;
                    }
                    else
                    {
                        FetchSchedularDetails(ResourceUid, SchedulerUid);

                        // ValidateSchedulerGroup
                        bool isAllowConnection = AllowAccessLoggedInUser(ResourceSchedulerGroupItem);
                        // FetchSchedularDetails blocks, with up to three tries and 5-second
                        // pauses. It may leave ResourceSchedulerGroupItem unchanged, and
                        // AllowAccessLoggedInUser allows access when that item is null.
                        Log.WriteErrorLog("CoreViewer Launch Host isAllowConnection : " + isAllowConnection.ToString());
                        if (!isAllowConnection)
                        {
                            // The logged-in-state query is sent first, then a 15-second timer
                            // starts for the host machine id. If the reply does not stop the
                            // timer, the SchedulerConnection case in ConnectionFailedTimerCallback
                            // only clears it.
                            SendAllowAccessLoggedInUserTimeoutToRPCHost();
                            StartConnectionTimer(ResponseFromHostMessageTo.SchedulerConnection, Base64Decode(App.MachineId), (15 * 1000));
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception @ ValidateSchedulerAllowConnection [" + ex.ToString() + "]");
            }
            return true;
        }

        /// <summary>
        /// Posts the token, decoded username and the ResourceUid/SchedulerUid fields to the
        /// schedule API. It sets ResourceSchedulerGroupItem only when the status is "OK" and the
        /// first message has scheduleInfo. Only that first message is used.
        /// </summary>
        private void FetchSchedularDetails(string resId, string schID)
        {
            try
            {
                string strContent = "";
                string strPostData = "token=" + App.ViewerToken + "&proxy_topic=" + Base64Decode(App.username) + "&resource_unique_id=" + ResourceUid + "&schedule_unique_id=" + SchedulerUid;
                string strUrl = "https://web1.calvabex.com/rpcnew/api/scheduleaccess/scheduler/get";
                Log.WriteErrorLog("get schedule access details postData : resource_unique_id=" + ResourceUid + "&schedule_unique_id=" + SchedulerUid);
                // Up to three attempts with 5 seconds between them. A failing call sleeps after
                // tries 1 and 2, and gives up after try 3, so there are at most 10 seconds of
                // waiting. Any successful call breaks out, whatever status the response carries.
                for (int i = 1; true; i++)
                {
                    if (ExecuteGetUrl(strUrl, strPostData, ref strContent))
                    {
                        Log.WriteErrorLog("schedule access details : " + strContent);

                        SchedulerResourceResponse srr = Newtonsoft.Json.JsonConvert.DeserializeObject<SchedulerResourceResponse>(strContent);
                        if (srr?.status == "OK")
                        {
                            SchedulerResourceMessage[] m_srm = srr.message;
                            if (m_srm != null && m_srm.Length > 0)
                            {
                                SchedulerResourceMessage srm = m_srm[0];
                                if (srm != null && srm.scheduleInfo != null)
                                {
                                    ResourceSchedulerGroupItem = GetSchedulerResourceGroupItem(srm);
                                }
                            }
                        }
                        break;
                    }
                    Log.WriteErrorLog(string.Format("{0} - Error getting schedule access details : {1}", i, strContent));
                    if (i >= 3)
                    {
                        Log.WriteErrorLog("Failed to get schedule access details after retries : " + strContent);
                        break;
                    }
                    else
                    {
                        Thread.Sleep(5000);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception @ FetchSchedularDetails [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Converts the schedule's start and end times to the local time zone, using the offset in
        /// the response. The UserTimeZoneOffSet field is updated only when userTimeZone is present.
        /// Otherwise the previous offset is reused.
        /// </summary>
        private ResourceSchedulerGroup GetSchedulerResourceGroupItem(SchedulerResourceMessage SRMSGObj)
        {
            if (SRMSGObj.userTimeZone != null)
            {
                UserTimeZoneOffSet = SRMSGObj.userTimeZone.offset;
            }

            Log.WriteErrorLog("UserTimeZoneOffSet : " + UserTimeZoneOffSet);
            TimeZoneInfo localTimeZone = GetCurrentTimeZone();
            string strLocalStartTime = GetLocalSchedulerTime(SRMSGObj.scheduleInfo.scheduled_start_time, UserTimeZoneOffSet, localTimeZone);
            string strLocalEndTime = GetLocalSchedulerTime(SRMSGObj.scheduleInfo.scheduled_end_time, UserTimeZoneOffSet, localTimeZone);

            return new ResourceSchedulerGroup
            {
                resource_unique_id = ResourceUid,
                resource_settings = SRMSGObj.resourceSetting,
                scheduler_name = SRMSGObj.scheduleInfo.scheduler_name,
                scheduler_unique_id = SchedulerUid,
                start_date = SRMSGObj.scheduleInfo.start_date,
                end_date = SRMSGObj.scheduleInfo.end_date,
                scheduled_start_time_local = strLocalStartTime,
                scheduled_end_time_local = strLocalEndTime,
                scheduler_settings = SRMSGObj.scheduleSetting
            };
        }

        /// <summary>
        /// Strips dots from the host version and compares the result as an integer, so "7.3.1"
        /// becomes 731. The per-OS minimum depends on host_os. Only Windows, Mac and Linux can
        /// pass. A null hostVersion throws, and that exception is logged, returning false.
        /// </summary>
        public bool VersionCheckForSchedulerHostSupport()
        {
            try
            {
                int.TryParse(App.CmdLineArgs.host_os, out int intOSType);
                int.TryParse(objHostDetails.hostVersion.Replace(".", ""), out int intVersion);
                // ReSharper disable once PossibleNullReferenceException
                if ((intOSType == Windows && intVersion >= PredefinedElements.WindowsHostSchedulerVersion) || (intOSType == Mac && intVersion >= PredefinedElements.MacHostSchedulerVersion) || (intOSType == Linux && intVersion >= PredefinedElements.LinuxHostSchedulerVersion))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ VersionCheckForSchedulerHostSupport : " + ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Denies access only when the resource has exclusive_access true and the schedule has
        /// concurent_access false. Null settings make the "== true" or "== false" checks fail, so
        /// access is allowed.
        /// </summary>
        public bool AllowAccessLoggedInUser(ResourceSchedulerGroup rsGroupItem)
        {
            if (rsGroupItem != null)
            {
                // ReSharper disable once PossibleNullReferenceException
                if (rsGroupItem.resource_settings?.exclusive_access == true)
                {
                    // ReSharper disable once PossibleNullReferenceException
                    if (rsGroupItem.scheduler_settings?.concurent_access == false)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Uses the same exclusive, non-concurrent condition as AllowAccessLoggedInUser. Under it,
        /// access depends on allow_access_loggedin_user, and when allowed, timeOut is set to its
        /// minutes value. Outside that condition timeOut is not changed and the result is true.
        /// </summary>
        public bool GetAllowAccessLoggedInUserTimeout(ResourceSchedulerGroup rsGroupItem, ref int timeOut)
        {
            bool isAllowConnection = true;
            if (rsGroupItem != null)
            {
                // ReSharper disable once PossibleNullReferenceException
                if (rsGroupItem.resource_settings?.exclusive_access == true)
                {
                    // ReSharper disable once PossibleNullReferenceException
                    if (rsGroupItem.scheduler_settings?.concurent_access == false)
                    {
                        // ReSharper disable once PossibleNullReferenceException
                        if (rsGroupItem.scheduler_settings.allow_access_loggedin_user)
                        {
                            timeOut = rsGroupItem.scheduler_settings.allow_access_loggedin_user_timeout_minutes;
                        }
                        else
                        {
                            isAllowConnection = false;
                        }
                    }
                }
            }
            return isAllowConnection;
        }

        /// <summary>
        /// State "2" allows the connection straight away. Any other state compares the host idle
        /// time with the configured timeout. For example, timeout 10 with idle_time "12" allows,
        /// and idle_time "5" denies. When no timeout applies, timeOut stays -1, so even idle 0
        /// passes.
        /// </summary>
        private bool IsAllowAccessLoggedInUser(HostLoggInResultDetails hostStateDetailsJsonObj)
        {
            if (hostStateDetailsJsonObj.state != "2")
            {
                int timeOut = -1;
                bool isAllowConnection = GetAllowAccessLoggedInUserTimeout(ResourceSchedulerGroupItem, ref timeOut);
                int hostIdleTimeOut = 0;
                string idleTimeOut = hostStateDetailsJsonObj.idle_time;
                if (!string.IsNullOrEmpty(idleTimeOut))
                {
                    // idle_time that is missing or does not parse counts as 0.
                    int.TryParse(idleTimeOut, out hostIdleTimeOut);
                }

                Log.WriteErrorLog("Scheduler Connection isAllowAccess : " + isAllowConnection + ", hostIdleTimeOut : " + hostIdleTimeOut + ", loggedInTimeOut : " + timeOut);

                if (isAllowConnection)
                {
                    if (hostIdleTimeOut >= timeOut)
                    {
                        return true;
                    }
                    return false;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Asks the host for its logged-in state for this scheduler. The message is addressed to
        /// the decoded machine id and owner topic. Hosts that support the newer channel get it over
        /// the existing WebSocket. Others get a new broker connection with a reader thread for the
        /// reply.
        /// </summary>
        private void SendAllowAccessLoggedInUserTimeoutToRPCHost()
        {
            try
            {
                string operation = "scheduler_connection";
                string hostMachineID = Base64Decode(App.MachineId);
                string viewerTopicId = Base64Decode(App.OwnerTopicId);

                int.TryParse(App.CmdLineArgs.host_os, out var intOSType);
                int.TryParse(objHostDetails.hostVersion.Replace(".", ""), out var intVersion);

                HostLoggInStateMessageTo hostLoggInMessageTo = new HostLoggInStateMessageTo() { message_type = "MESSAGE_TO", to_machine_id = hostMachineID, to_username = viewerTopicId };
                HostLoggInStateMessageToDetails hostMsgToDetails = new HostLoggInStateMessageToDetails();
                // The request type depends on host OS and version; see GetHostStateTypeToSendHost.
                hostMsgToDetails.type = GetHostStateTypeToSendHost(intOSType, intVersion);
                hostMsgToDetails.operation = operation;
                hostMsgToDetails.scheduler_uid = SchedulerUid;
                hostMsgToDetails.connection_type = "1";
                hostLoggInMessageTo.message_details = hostMsgToDetails;

                string strJsonData = Newtonsoft.Json.JsonConvert.SerializeObject(hostLoggInMessageTo);

                if (CheckForPerformanceHostSupport())
                {
                    BroadCastMessageToWebSocketClient(strJsonData, false);
                    Log.WriteErrorLog("Codec Scheduler Connection MsgTo Sent " + strJsonData);
                }
                else
                {
                    string strWebSocketConURL = GetBrokerUrl();

                    string proxyHost = String.Empty, proxyUserName = String.Empty, proxyPassword = String.Empty;

                    GetProxyDetails(out proxyHost, out proxyUserName, out proxyPassword);

                    // Up to three connection attempts, each creating a new client that replaces
                    // App.WebSocketClient. There are 30-second pauses after the first and second
                    // failures, so this path can block for about a minute before the failure
                    // dialog.
                    int retryCount = 0;
                    while (retryCount < 3)
                    {
                        AlmeVio.App.WebSocketClient = new RPCWebSocketClient(strWebSocketConURL, proxyPassword, proxyHost, proxyUserName);

                        if (AlmeVio.App.WebSocketClient.isConnected)
                        {
                            App.WebSocketClient.SendData(strJsonData);

                            Log.WriteErrorLog("Classic Scheduler Connection MsgTo Sent " + strJsonData);
                            // The reader runs on its own STA thread so this method can return
                            // after the send. The thread ends when the client disconnects or is
                            // cleared.
                            Thread hostLoggedWS = new Thread(() =>
                            {
                                ReadWebSocketDataForClassic();
                            });
                            hostLoggedWS.SetApartmentState(ApartmentState.STA);
                            hostLoggedWS.Start();
                            break;
                        }

                        retryCount++;
                        Log.WriteErrorLog($"Sch Connection Failed {retryCount}");

                        if (retryCount >= 3)
                            break;
                        else
                            Thread.Sleep(30 * 1000);
                    }

                    // retryCount reaches 3 only when every attempt failed, because a successful
                    // send breaks out with a lower count.
                    if (retryCount >= 3)
                    {
                        Log.WriteErrorLog("Classic Scheduler Connection MsgTo Failed " + strJsonData);

                        System.Windows.Application.Current.Dispatcher.Invoke((System.Action)(() =>
                        {
                            RPCMessageBox dialog = new RPCMessageBox(this, true, MessageBoxOperationType.None);
                            dialog.txtMessage.Text = ZaldaRio.Properties.strings.String_UnableToConnect;
                            dialog.ShowDialog();
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ SendAllowAccessLoggedInUserTimeoutToRPCHost : " + ex.ToString());
            }
        }

        /// <summary>
        /// Blocks on each receive while the shared client is connected. Frames that are not valid
        /// JSON, or have no type, are ignored. "get_logged_in_state" and "hostlogin_state" replies
        /// each start a separate STA thread with their own copy of the raw message, so parsing
        /// never stalls the receive loop.
        /// </summary>
        private void ReadWebSocketDataForClassic()
        {
            try
            {
                Log.WriteErrorLog("ReadWebSocketDataForClassic Start");
                while (App.WebSocketClient != null && App.WebSocketClient.isConnected)
                {
                    string strWebsocketJsonResult = App.WebSocketClient.RecieveDataAsString();
                    WebsocketJson webSocketJson = null;
                    try
                    {
                        webSocketJson = Newtonsoft.Json.JsonConvert.DeserializeObject<WebsocketJson>(strWebsocketJsonResult);
                    }
                    catch (Exception) { }

                    if (webSocketJson != null)
                    {
                        if (!string.IsNullOrEmpty(webSocketJson.type))
                        {
                            string type = webSocketJson.type.ToLower();
                            switch (type)
                            {
                                case "get_logged_in_state":
                                case "hostlogin_state":
                                    {
                                        string hostLoggedStateData = strWebsocketJsonResult;
                                        Thread hostLoggedWS = new Thread(() =>
                                        {
                                            ParseWebsocketForHostLoggedInState(hostLoggedStateData);
                                        });
                                        hostLoggedWS.SetApartmentState(ApartmentState.STA);
                                        hostLoggedWS.Start();
                                    }
                                    break;
                            }
                        }
                    }
                }
                Log.WriteErrorLog("ReadWebSocketDataForClassic End");
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ ReadWebSocketDataForClassic : " + ex.ToString());
            }
        }

        /// <summary>
        /// Windows hosts at or below the deep-integration version threshold get
        /// "get_logged_in_state". All other hosts, including Windows hosts above that version, get
        /// "current_hostlogin_state".
        /// </summary>
        private string GetHostStateTypeToSendHost(int hostOS, int hostVersion)
        {
            if ((hostOS == Windows && hostVersion <= DEEPINTEGRATION_WINDOWS_VERSIONSUPPORT))
            {
                return "get_logged_in_state";
            }
            else
            {
                return "current_hostlogin_state";
            }
        }

        /// <summary>
        /// Both outputs start at "-1". Under the exclusive, non-concurrent condition, each is
        /// replaced with its minute count only if its own feature flag is on. For example,
        /// logout_user_ondisconnect true with 5 minutes gives "5", and a false
        /// lock_screen_user_logout keeps the second output at "-1".
        /// </summary>
        public void GetSchedulerDetailsForCodecMsgTo(ResourceSchedulerGroup rsGroupItem, ref string schedulerLogoutUserOnDisconnectTimeout, ref string schedulerLockScreenUserLogoutTimeout)
        {
            schedulerLogoutUserOnDisconnectTimeout = "-1";
            schedulerLockScreenUserLogoutTimeout = "-1";
            if (rsGroupItem != null)
            {
                bool isDIMSResource = rsGroupItem.resource_settings?.exclusive_access == true && rsGroupItem.scheduler_settings?.concurent_access == false;
                if (isDIMSResource)
                {
                    if (rsGroupItem.scheduler_settings.logout_user_ondisconnect)
                    {
                        schedulerLogoutUserOnDisconnectTimeout = rsGroupItem.scheduler_settings.logout_user_ondisconnect_timeout_minutes.ToString();
                    }
                    if (rsGroupItem.scheduler_settings.lock_screen_user_logout)
                    {
                        schedulerLockScreenUserLogoutTimeout = rsGroupItem.scheduler_settings.lock_screen_user_logout_timeout_minutes.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Fills the engine's command-line scheduler values. The start and end time outputs are
        /// left as passed in when rsGroupItem is null. The in-session flag is decided only when no
        /// policy id is given. It becomes "1" or "0" under the exclusive, non-concurrent condition
        /// and stays "-1" otherwise.
        /// </summary>
        public void GetSchedulerDetailsForCodecCmdArgs(ResourceSchedulerGroup rsGroupItem, string policyUniqueId, ref string enableSchedulerBHSBRI, ref string schedulerStartTime, ref string schedulerEndTime, ref string sessionDisconnectOnSchedulerEnd, ref string notifyUserBeforeSchedulerSessionEnd)
        {
            enableSchedulerBHSBRI = "-1";
            sessionDisconnectOnSchedulerEnd = "0";
            notifyUserBeforeSchedulerSessionEnd = "0";
            if (rsGroupItem != null)
            {
                schedulerStartTime = rsGroupItem.scheduled_start_time_local;
                schedulerEndTime = rsGroupItem.scheduled_end_time_local;

                if (string.IsNullOrEmpty(policyUniqueId))
                {
                    bool isDIMSResource = rsGroupItem.resource_settings?.exclusive_access == true && rsGroupItem.scheduler_settings?.concurent_access == false;
                    if (isDIMSResource)
                    {
                        enableSchedulerBHSBRI = rsGroupItem.scheduler_settings.bhs_bri_insession ? "1" : "0";
                    }
                }
                // Any scheduler settings at all turn on disconnect at schedule end, and pass the
                // notify-before-end minutes as a string.
                if (rsGroupItem.scheduler_settings != null)
                {
                    sessionDisconnectOnSchedulerEnd = "1";
                    notifyUserBeforeSchedulerSessionEnd = rsGroupItem.scheduler_settings.notify_user_before_session_end_minutes.ToString();
                }
            }
        }

        /// <summary>
        /// Records scheduler state in RPCSettings.ini under a section named by the decoded host
        /// machine id, for other components to read. Without both ids, only is_scheduler_host=0 is
        /// written. With ids but no group item, nothing is written, so the values from an earlier
        /// run stay in the section.
        /// </summary>
        private void PopulateSchedulerHostDetails(ResourceSchedulerGroup rsGroupItem)
        {
            try
            {
                IniFile dbHandle_IniFile = new IniFile("RPCSettings.ini");
                string HOST_MACHINEID = Base64Decode(App.MachineId);

                if (!string.IsNullOrEmpty(ResourceUid) && !string.IsNullOrEmpty(SchedulerUid))
                {
                    string resourceSettings = string.Empty;
                    string schedulerSettings = string.Empty;
                    if (rsGroupItem != null)
                    {
                        // ReSharper disable AssignNullToNotNullAttribute
                        if (rsGroupItem.resource_settings != null)
                        {
                            resourceSettings = Newtonsoft.Json.JsonConvert.SerializeObject(rsGroupItem.resource_settings);
                        }
                        if (rsGroupItem.scheduler_settings != null)
                        {
                            schedulerSettings = Newtonsoft.Json.JsonConvert.SerializeObject(rsGroupItem.scheduler_settings);
                        }
                        // ReSharper restore AssignNullToNotNullAttribute

                        dbHandle_IniFile.Write("is_scheduler_host", "1", HOST_MACHINEID);
                        // Settings objects are stored as JSON, or as empty strings when absent.
                        // session_disconnect_on_schedule_end is always "1" here.
                        dbHandle_IniFile.Write("resource_unique_id", ResourceUid, HOST_MACHINEID);
                        dbHandle_IniFile.Write("scheduler_unique_id", SchedulerUid, HOST_MACHINEID);
                        dbHandle_IniFile.Write("resource_settings", resourceSettings, HOST_MACHINEID);
                        dbHandle_IniFile.Write("scheduler_settings", schedulerSettings, HOST_MACHINEID);
                        dbHandle_IniFile.Write("scheduled_start_time", rsGroupItem.scheduled_start_time_local, HOST_MACHINEID);
                        dbHandle_IniFile.Write("scheduled_end_time", rsGroupItem.scheduled_end_time_local, HOST_MACHINEID);
                        dbHandle_IniFile.Write("session_disconnect_on_schedule_end", "1", HOST_MACHINEID);
                        // With no scheduler settings the ?. yields null, so ?? stores "0" instead
                        // of an empty value.
                        dbHandle_IniFile.Write("notify_user_before_session_end_minutes", rsGroupItem.scheduler_settings?.notify_user_before_session_end_minutes.ToString() ?? "0", HOST_MACHINEID);

                        Log.WriteErrorLog("CoreViewer Launch Resource : " + HOST_MACHINEID + " - " + ResourceUid + ", " + SchedulerUid + ", " + resourceSettings);
                        Log.WriteErrorLog("CoreViewer Launch Scheduler : " + HOST_MACHINEID + " - " + ResourceUid + ", " + SchedulerUid + ", " + schedulerSettings);
                        Log.WriteErrorLog("CoreViewer Launch Time : " + HOST_MACHINEID + " - " + rsGroupItem.scheduled_start_time_local + ", " + rsGroupItem.scheduled_end_time_local);
                    }
                    else
                    {
                        Log.WriteErrorLog("CoreViewer Launch sch Details not found");
                    }
                }
                else
                {
                    dbHandle_IniFile.Write("is_scheduler_host", "0", HOST_MACHINEID);
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("CoreViewer Launch : E @ PopulateSchedulerHostDetails : " + ex.ToString());
            }
        }

        /// <summary>
        /// Finds the system time zone whose standard or daylight name matches the zone reported by
        /// GetTimeZoneInformation. The first match in GetSystemTimeZones order is returned. If none
        /// matches, TimeZoneInfo.Local is returned. Any exception makes the result null, which
        /// callers receive as is.
        /// </summary>
        public TimeZoneInfo GetCurrentTimeZone()
        {
            try
            {
                GetTimeZoneInformation(out var timeZoneInfo);
                foreach (var timeZone in TimeZoneInfo.GetSystemTimeZones())
                {
                    if (timeZone.StandardName == timeZoneInfo.StandardName ||
                        timeZone.DaylightName == timeZoneInfo.DaylightName)
                    {
                        return timeZone;
                    }
                }
                return TimeZoneInfo.Local;
            }
            catch (Exception) { }
            return null;
        }
    }
}
