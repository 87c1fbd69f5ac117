/*
 * Runs the performance viewer connection. It builds a command line for RPCCodecEngine.exe from
 * host details, RPCSettings.ini, policy and user settings, then starts the process. It also opens
 * a named-pipe server on a separate thread and reads status lines from the engine. Each pipe line
 * is split into status, session key and data, then dispatched. Depending on the status, the result
 * updates host items, falls back to the classic opener through InitializeRPCOpener, starts
 * whiteboard or file transfer, shows notifications, or drives the waiting and refused dialogs.
 * Host JSON replies about permission and failed authentication are handled here too, as are
 * outgoing ping and whiteboard messages sent through BroadCastMessageToWebSocketClient. Shared
 * state includes objHostDetails, CodecProcess, CodecEngineResponseWaitTimer and the App connection
 * flags.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;

namespace AlmeVio
{
    public partial class MainWindow
    {

        /// <summary>
        /// Maps the host's permission reply onto the viewer dialogs: a waiting status shows the
        /// waiting-for-remote-user message, and every other parsed status shows the refused
        /// message.
        /// </summary>
        private void ParsePerformanceHostRequestPermissionNeeded(string json)
        {
            var permissionStatusObj = JsonConvert.DeserializeObject<PerformanceRequestPermissionMsgDetails>(json);

            string receivedPermissionStatus = permissionStatusObj.permissionStatus;
            // Enum TryParse accepts either a member name or a numeric string, so
            // "WaitingforthePermission" and its integer value both parse; an unparsable value is
            // logged and the method returns without touching the UI.
            if (!ConnectionProgressStatus.TryParse(receivedPermissionStatus, out ConnectionProgressStatus hostPermissionStatus))
            {
                Log.WriteErrorLog("Performance Viewer : Invalid permissionStatus received: " + receivedPermissionStatus);
                return;
            }

            switch (hostPermissionStatus)
            {
                case ConnectionProgressStatus.WaitingforthePermission:
                    {
                        CodecMsgWaitingForRemoteUser();
                        break;
                    }
                // PermissionDenied shares the default branch, so any parsed status other than
                // WaitingforthePermission ends as connection refused.
                case ConnectionProgressStatus.PermissionDenied:
                default:
                    {
                        CodecMsgConnectionRefused();
                        break;
                    }
            }
        }
        /// <summary>
        /// Turns an authentication-failure reply into an error key and a wait time for verifyHost,
        /// and clears the stored host credentials for every outcome except a locked device. Nothing
        /// happens when the reply says isAuthenticated is true.
        /// </summary>
        private void ParsePerformanceHostAuthenticationFailed(PerformanceHostWebsocketJson phDetailsJsonObj, string json)
        {
            int waitTime;
            var authFailObj = JsonConvert.DeserializeObject<PerformanceAuthFailMsgDetails>(json);
            string errormsg = string.Empty;

            // Inside this branch errormsg is always set to one of five keys, so the dialog below
            // is shown for every failed authentication.
            if (!authFailObj.isAuthenticated)
            {
                bool reset = false;
                waitTime = 0;
                // A positive waitTime means a lockout. Example: waitTime 30 and isLocked false
                // gives "TooManyFailedAttempts" with reset and a 30 passed on, while isLocked true
                // gives "LockedAuthentication", keeps the credentials and still passes 30.
                if (authFailObj.waitTime > 0)
                {
                    waitTime = authFailObj.waitTime;
                    if (authFailObj.isLocked)
                    {
                        //The device is locked, we are showing password page
                        errormsg = "LockedAuthentication";
                    }
                    else
                    {
                        //TooManyFailedAttempts
                        errormsg = "TooManyFailedAttempts";
                        reset = true;
                    }
                }
                else
                {
                    // With no wait time, the key depends on the authentication type: "windows"
                    // gives either the different-user or the password key, and any other type
                    // gives the personal-key error. In all three cases waitTime stays 0 and
                    // credentials are reset.
                    if (authFailObj.authenticatedType == "windows")
                    {
                        if (authFailObj.hostLoggedInDifferentAccount)
                        {
                            errormsg = "HostLoggedInDiffUser";
                        }
                        else
                        {
                            errormsg = "IUOPassword";
                        }
                    }
                    else
                    {
                        errormsg = "InvalidPersonalKey";
                    }

                    reset = true;
                }

                // Deletes the saved host description entry and the credential from JSON, so the
                // next attempt cannot reuse the rejected login.
                if (reset)
                {
                    Log.WriteErrorLog("Host Authentication failed so clearing Auth");
                    ZaldaRio.ReadWriteHostDetails.DeleteHostDesc(App.HostDescription, "");
                    RemoveCredentialFromJson();
                }

                if (!string.IsNullOrEmpty(errormsg))
                {
                    // verifyHost shows UI, so it runs through the WPF dispatcher. If
                    // Application.Current is null, the null-conditional skips the call and no
                    // dialog appears.
                    Application.Current?.Dispatcher.Invoke(delegate
                    {
                        Log.WriteErrorLog("Login Failed through Host Authentication, popup launching again");
                        verifyHost(errormsg, waitTime);
                    });
                }
            }
        }

        private string GetFirstParameter(string urlString)
        {
            if (!string.IsNullOrEmpty(urlString))
            {
                string[] urlSplit = urlString.Split(new char[] { '?' });
                if (urlSplit.Length != 0)
                {
                    return urlSplit[0];
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Converts a query string into an indented JSON object of string pairs. Example:
        /// "a=1&amp;b" gives {"a":"1","b":""}.
        /// </summary>
        private string GetPerformanceViewerStringToJson(string queryString)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            foreach (var pair in queryString.Split(new[] { '&' }))
            {
                var split = pair.Split(new[] { '=' });
                // A repeated key keeps the last value, and only the text between the first and
                // second '=' is kept, so "k=1=2" stores "1".
                dictionary[split[0]] = split.Length > 1 ? split[1] : string.Empty;
            }
            string json = JsonConvert.SerializeObject(dictionary, Formatting.Indented);
            return json;
        }

        /// <summary>
        /// Starts one codec engine session for the host in objHostDetails. The order of steps is:
        /// any previous pipe session is stopped, the arguments are built, the pipe server thread is
        /// started, the executable is launched, and finally the session is recorded. Any exception
        /// is logged, and nothing is rethrown to the caller.
        /// </summary>
        private void StartCodecEngineViewer(PerformanceHostWebsocketJson phDetailsJsonObj, string json)
        {
            try
            {
                // Clears an earlier codec session first, so the single-instance pipe name below
                // and the session list hold only the new connection.
                StopCodecEnginePipeConnectionAndRemoveFromList();

                var performanceHostDeatilsObj = JsonConvert.DeserializeObject<PerformanceHostDeatils>(json);

                string viewerMacAddr = GetMACAddress(string.Empty);
                var iniObj = new IniFile("RPCSettings.ini");
                string settingId = iniObj.Read("ID", RPC_INI_SEC_GEN).Trim();
                PerformanceConnectionCommandLineArgs availableArgsDeatils = GetPerformanceConnectionCommandLineArgs(performanceHostDeatilsObj);
                string argsForCodecEngineExe = ConstructCommandLineForCodecEngine(availableArgsDeatils);
                Log.WriteErrorLog("CodecEngine Command Line Args prepared");

                // The pipe name joins the Base64-decoded host MAC from the command line with this
                // viewer's MAC. Example: decoded "ABC" and viewer "XYZ" give "RPCPH_ABC_PV_XYZ".
                string PipeName = "RPCPH_" + Base64Decode(App.CmdLineArgs.macId) + "_PV_" + viewerMacAddr;

                // The listener runs on its own STA thread because WaitForConnection blocks. It
                // starts before the process below, so the server already exists when the engine
                // tries to connect.
                Thread pipeThread = new Thread(() => CreatePipeConnectionWithCodecEngine(PipeName, objHostDetails.macId));
                pipeThread.SetApartmentState(ApartmentState.STA);
                pipeThread.Start();

                // The path is wrapped in quotes so that folders with spaces stay one file name for
                // ProcessStartInfo.
                string perforamnceViewerPath = "\"" + Path.Combine(GetPerformanceRpcAppDir(), "RPCCodecEngine.exe") + "\"";
                Log.WriteErrorLog("Performance Viewer : CodecEngine path : " + perforamnceViewerPath);

                ProcessStartInfo start = new ProcessStartInfo(perforamnceViewerPath, argsForCodecEngineExe);
                CodecProcess = Process.Start(start);
                Log.WriteErrorLog("Performance Viewer : CodecEngine Launched with pid : " + CodecProcess.Id.ToString());
                CodecProcess.EnableRaisingEvents = true;
                CodecProcess.Exited += new EventHandler(CodecEngineProcess_Exited);
                Log.WriteErrorLog("App.IsPerformancePipeConnectionSuccess: " + App.IsPerformancePipeConnectionSuccess.ToString());

                // Records the session keyed by the host so that IsCodecEngineConnected and
                // GetCodeEngineConnectionDetailsFromList can find it. The pipe read loop depends
                // on that lookup to keep running.
                AddCodeEngineConnectionDetailsOnSuccess(availableArgsDeatils.url, CodecProcess, performanceHostDeatilsObj);
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E@ StartCodecEngineViewer " + ex.ToString());
            }
        }

        private void CodecEngineProcess_Exited(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Pipe server side: it waits for the engine to connect, publishes the stream, and then
        /// reads newline-terminated status lines until the session leaves the list or the pipe
        /// disconnects.
        /// </summary>
        private void CreatePipeConnectionWithCodecEngine(string pipeName, string hostMachineID)
        {
            try
            {
                Log.WriteErrorLog("Started listening pipe connection from CodecEngine : " + pipeName);

                // Allows one instance in message mode. A second server with the same name cannot
                // be created while this one is open, which is why the earlier session is stopped
                // before a new one starts.
                NamedPipeServerStream pipeServer = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Message, PipeOptions.Asynchronous);

                // Blocks this thread until the codec engine connects; if it never connects, the
                // thread stays here.
                pipeServer.WaitForConnection();
                Log.WriteErrorLog("Pipe Connection with CodecEngine Accepted: " + pipeName);
                UpdateCodeEnginePipeDetails(pipeServer);
                // Exposes the connected stream through App.pipeClient, where other code in the
                // application can reach the same pipe.
                App.pipeClient.Pipe = pipeServer;
                using (var reader = new StreamReader(pipeServer))
                {
                    // Stops as soon as the session for this host is no longer found, for example
                    // after StopCodecEnginePipeConnectionAndRemoveFromList, or when the engine
                    // closes its end.
                    while (IsCodecEngineConnected(hostMachineID) && pipeServer?.IsConnected == true)
                    {
                        try
                        {
                            // ReadLine returns null at end of stream, which counts as blank here
                            // and leads to the short sleep instead of dispatch.
                            string message = reader.ReadLine();
                            if (!string.IsNullOrWhiteSpace(message))
                            {
                                Log.WriteErrorLog("Pipe Data from CodecEngine : " + message);
                                ProccessPipeDataFromCodecEngine(message);
                            }
                            else
                            {
                                // Avoids a tight spin while there is nothing to read; the loop
                                // condition is then checked again.
                                Thread.Sleep(10);
                            }
                        }
                        catch (Exception exe)
                        {
                            Log.WriteErrorLog("E @ CreatePipeConnectionWithCodecEngine 1 : " + exe.ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ CreatePipeConnectionWithCodecEngine : " + ex.ToString());
            }
        }

        /// <summary>
        /// Parses one pipe line of the form status|sessionKey|data, and ignores lines that do not
        /// split into exactly three fields. The status must be a CodeEngineConnectionProgressStatus
        /// name, because Enum.Parse throws on anything else and the catch below only logs it.
        /// </summary>
        private void ProccessPipeDataFromCodecEngine(string message)
        {
            //PipeMessage entire string, Format - 'status|macid | Params'
            try
            {
                string[] messageContent = message.Split('|');
                // Only exactly three parts pass, so a data field that itself contains '|' makes
                // the whole line be ignored.
                if (messageContent.Length > 2 && messageContent.Length < 4)
                {
                    string status = messageContent[0]; // like ConnectionSuccess, ConnectionStatusCode                  
                    string hostConnectionsKey = messageContent[1];
                    //For HostConnectionKey parse the value between PH_ and _PV to get the host machine ID
                    int startIndex = hostConnectionsKey.IndexOf("PH_") + 3;
                    int lastIndex = hostConnectionsKey.IndexOf("_PV");

                    // Example: "PH_ABC_PV_XYZ" gives startIndex 0+3=3 and lastIndex 6, so the host
                    // ID is "ABC". If "_PV" is missing, the negative length throws and the catch
                    // logs it.
                    string hostMachineID = hostConnectionsKey.Substring(startIndex, lastIndex - startIndex);
                    if (!string.IsNullOrEmpty(hostMachineID))
                    {
                        string statusData = messageContent[2];
                        Log.WriteErrorLog("Pipe Message " + statusData);

                        CodeEngineConnectionProgressStatus codeEngineProgressStatus = (CodeEngineConnectionProgressStatus)Enum.Parse(typeof(CodeEngineConnectionProgressStatus), status);
                        ProcessCodecEngineConnectionStatus(codeEngineProgressStatus, hostMachineID, statusData);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E@ProccessPipeDataFromCodecEngine: " + ex.Message);
            }
        }

        /// <summary>
        /// Dispatches one codec engine status for a host. Some statuses are forwarded to
        /// OnPipeMessageReceivedFromCodecEngine, some launch classic tools or notifications, and
        /// the default branch handles authentication and permission progress.
        /// </summary>
        private void ProcessCodecEngineConnectionStatus(CodeEngineConnectionProgressStatus statusType, string hostMachineID, string msg)
        {
            switch (statusType)
            {
                // ConnectionSuccess and ConnectionType are forwarded by their integer value. The
                // receiver then parses that number as a ConnectionProgressStatus.
                case CodeEngineConnectionProgressStatus.ConnectionSuccess:
                    {
                        UpdateHostItemPipeMessage(statusType, hostMachineID);
                        break;
                    }
                // The first-frame signal triggers a ping to the proxy server, and the result is
                // reported to the host.
                case CodeEngineConnectionProgressStatus.SetStartTime:
                    {
                        Log.WriteErrorLog("First frame received in Codec");
                        SendViewerPingResultsOfServer(hostMachineID);
                        break;
                    }
                case CodeEngineConnectionProgressStatus.ConnectionType:
                    {
                        UpdateHostItemPipeMessage(statusType, hostMachineID);
                        break;
                    }
                case CodeEngineConnectionProgressStatus.CodecClosed:
                    {
                        CloseLauncherOnViewerClose();
                        break;
                    }
                // Forwarded by name, so the receiver parses it as
                // ConnectionProgressStatus.InvalidToken and falls back to the classic opener.
                case CodeEngineConnectionProgressStatus.InvalidToken:
                    {
                        string invalidTokenMessage = ConnectionProgressStatus.InvalidToken.ToString() + "|" + hostMachineID;
                        OnPipeMessageReceivedFromCodecEngine(invalidTokenMessage);
                        break;
                    }
                case CodeEngineConnectionProgressStatus.LaunchClassicFT:
                    {
                        Log.WriteErrorLog("Classic FT Launched from codec Engine");
                        LaunchFileTransferToHost(true);
                        break;
                    }
                case CodeEngineConnectionProgressStatus.LaunchClassicWhiteBoard:
                    {
                        Log.WriteErrorLog("Classic Whiteboard Launched from codec Engine");
                        SendWhiteBoardStartMessageToRPCHost();
                        // Starts a wait timer for the host's whiteboard reply, using the RPC host
                        // state timeout.
                        StartConnectionTimer(ResponseFromHostMessageTo.WhiteBoard, objHostDetails.macId, PredefinedElements.RPC_HOST_STATE_TIME_OUT);
                        break;
                    }
                case CodeEngineConnectionProgressStatus.ShowSessionStartNotification:
                    {
                        DisplaySessionStartNotification(App.HostDescription, msg);
                        break;
                    }
                case CodeEngineConnectionProgressStatus.ShowSessionEndNotification:
                    {
                        DisplaySessionEndNotification(App.HostDescription, msg);
                        break;
                    }
                // The listed statuses and any unlisted one reach the same block. Only the six
                // statuses tested below cause any action; all others are ignored here.
                case CodeEngineConnectionProgressStatus.ChatStarted:
                case CodeEngineConnectionProgressStatus.ChatClosed:
                case CodeEngineConnectionProgressStatus.FTUStarted:
                case CodeEngineConnectionProgressStatus.FTUClosed:
                case CodeEngineConnectionProgressStatus.ConnectionFlowUpdate:
                default:
                    {
                        // In each of the three outcomes the response-wait timer is stopped and set
                        // to null, so it is cleared once the engine reports progress.
                        if (statusType == CodeEngineConnectionProgressStatus.Authenticating ||
                             statusType == CodeEngineConnectionProgressStatus.WaitingforthePermission)
                        {
                            CodecEngineResponseWaitTimer?.Stop();
                            CodecEngineResponseWaitTimer = null;
                            CodecMsgWaitingForRemoteUser();
                        }
                        else if (statusType == CodeEngineConnectionProgressStatus.AuthenticationCancelled ||
                            statusType == CodeEngineConnectionProgressStatus.PermissionDenied)
                        {
                            // On refusal the session is removed first. That ends the pipe read
                            // loop, whose condition needs the session to be in the list, and only
                            // then is the refused dialog shown.
                            StopCodecEnginePipeConnectionAndRemoveFromList();
                            CodecEngineResponseWaitTimer?.Stop();
                            CodecEngineResponseWaitTimer = null;
                            CodecMsgConnectionRefused();
                        }
                        else if (statusType == CodeEngineConnectionProgressStatus.AuthenticationSuccess ||
                            statusType == CodeEngineConnectionProgressStatus.PermissionGranted)
                        {
                            // Success sets both connection flags. The animation window is hidden
                            // through the dispatcher because this code runs on the pipe thread,
                            // not the UI thread.
                            CodecEngineResponseWaitTimer?.Stop();
                            CodecEngineResponseWaitTimer = null;
                            App.IsPerformancePipeConnectionSuccess = true;
                            IsDeepIntPerfConnectionSuccess = true;

                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                objAnimationWindow.Hide();
                            });
                        }

                        break;
                    }
            }
        }

        /// <summary>
        /// Pings the session's proxy server and sends the round-trip time to the host as a
        /// MESSAGE_TO. It sends nothing when no session is recorded for the host.
        /// </summary>
        private void SendViewerPingResultsOfServer(string hostMachineID)
        {
            var performanceViewerSession = GetCodeEngineConnectionDetailsFromList(hostMachineID);
            if (performanceViewerSession != null)
            {
                var pingTime = GetPingTime(performanceViewerSession.ProxyServer);

                var msgDetails = new PerformanceHostMessageDetails();
                // Example: a 23 ms reply gives "viewerPingResult?viewerPingValue=23". A failed
                // ping sends long.MaxValue as digits.
                msgDetails.msg = "viewerPingResult" + "?viewerPingValue=" + pingTime.ToString();

                var perfHostMessage = new PerformanceHostMsgTo()
                {
                    message_type = "MESSAGE_TO",
                    message_details = msgDetails,
                    to_machine_id = MachineIDToPerformanceHost(objHostDetails.macId),
                    to_username = GetProxyTopic()
                };

                string msgToJson = JsonConvert.SerializeObject(perfHostMessage);
                BroadCastMessageToWebSocketClient(msgToJson, false);
                Log.WriteErrorLog("PerformanceViewer ViewerPing Results MsgTo Sent.");
            }
        }

        /// <summary>
        /// Returns the round-trip time in milliseconds for one ping with a 1000 ms timeout. Any
        /// failure or exception returns long.MaxValue.
        /// </summary>
        public long GetPingTime(string server)
        {
            try
            {
                using (Ping ping = new Ping())
                {
                    PingReply reply = ping.Send(server, 1000);
                    if (reply != null && reply.Status == IPStatus.Success)
                    {
                        return reply.RoundtripTime;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception in GetPingTime - " + server + ": " + ex.Message);
            }
            return long.MaxValue;
        }

        /// <summary>
        /// Sends the host a MESSAGE_TO asking it to start the classic whiteboard, with a state type
        /// chosen from the host OS code and version number.
        /// </summary>
        public void SendWhiteBoardStartMessageToRPCHost()
        {
            try
            {
                //To Host
                HostLoggInStateMessageTo msgTo = new HostLoggInStateMessageTo();
                string myTopic = GetProxyTopic();

                msgTo.message_type = "MESSAGE_TO";
                msgTo.to_machine_id = objHostDetails.macId;
                msgTo.to_username = myTopic;
                int.TryParse(App.CmdLineArgs.host_os, out int osVal);
                int.TryParse(objHostDetails.hostVersion.Replace(".", ""), out int versionVal);

                HostLoggInStateMessageToDetails loggInStateMessageToDetails;
                loggInStateMessageToDetails = new HostLoggInStateMessageToDetails();
                loggInStateMessageToDetails.type = GetHostStateTypeToSendHost(osVal, versionVal);
                loggInStateMessageToDetails.operation = "whiteboard";
                loggInStateMessageToDetails.connection_type = "2";

                msgTo.message_details = loggInStateMessageToDetails;
                string loggInState_Json = JsonConvert.SerializeObject(msgTo);

                BroadCastMessageToWebSocketClient(loggInState_Json, false);
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ SendWhiteBoardStartMessageToRPCHost : " + ex.ToString());
            }
        }

        /// <summary>
        /// Wraps whiteboard data from the viewer in a MESSAGE_TO for the host. The payload is
        /// Base64-encoded before it is serialized.
        /// </summary>
        public void SendWhiteBoardDataMessageToHost(string performanceWhiteBoardViewerMsg)
        {
            try
            {
                //To Host
                PerformanceWhiteBoardDataMessageTO msgTo = new PerformanceWhiteBoardDataMessageTO();
                string myTopic = GetProxyTopic();

                msgTo.message_type = "MESSAGE_TO";
                msgTo.to_machine_id = objHostDetails.macId;
                msgTo.to_username = myTopic;

                PerformanceWhiteBoardDataMessageToDetails whiteboardMessageToDetails;
                whiteboardMessageToDetails = new PerformanceWhiteBoardDataMessageToDetails();
                whiteboardMessageToDetails.type = "Whiteboard";
                whiteboardMessageToDetails.whiteboard_data = ConvertToBase64(performanceWhiteBoardViewerMsg);

                msgTo.message_details = whiteboardMessageToDetails;
                string whiteboardViewerMsg_Json = JsonConvert.SerializeObject(msgTo);
                BroadCastMessageToWebSocketClient(whiteboardViewerMsg_Json, false);
                Log.WriteErrorLog("Viewer Launch Whiteboard MsgTo Sent " + whiteboardViewerMsg_Json);
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ SendWhiteBoardDataMessageToHost : " + ex.ToString());
            }
        }

        /// <summary>
        /// Forwards a codec status by its integer value, for example value 3 for host "ABC" gives
        /// "3|ABC".
        /// </summary>
        private void UpdateHostItemPipeMessage(CodeEngineConnectionProgressStatus statusType, string hostMachineID)
        {
            string codecEngineMessage = ((int)statusType).ToString() + "|" + hostMachineID;
            OnPipeMessageReceivedFromCodecEngine(codecEngineMessage);
        }

        /// <summary>
        /// Reads "status|machineId" and, for the listed failure statuses, stops the codec session
        /// and reopens the connection through the classic path. Any other valid status is only
        /// logged.
        /// </summary>
        public void OnPipeMessageReceivedFromCodecEngine(string message)
        {
            try
            {
                if (string.IsNullOrEmpty(message))
                {
                    Log.WriteErrorLog("Performance Viewer : OnPipeMessageReceivedFromCodecEngine - empty string received");
                    return;
                }

                string[] res = message.Split('|');
                // ElementAtOrDefault avoids an index error when the message has no '|' field, and
                // the missing ID becomes an empty string.
                string receivedProtocol = res?.ElementAtOrDefault(0) ?? string.Empty;
                string performViewerMachineID = res?.ElementAtOrDefault(1) ?? string.Empty;

                // A member name or a number is accepted, which lets both the named InvalidToken
                // message and the numeric forwards from UpdateHostItemPipeMessage get through.
                if (!ConnectionProgressStatus.TryParse(receivedProtocol, out ConnectionProgressStatus statusType))
                {
                    Log.WriteErrorLog("Performance Viewer : Invalid protocol received: " + receivedProtocol);
                    return;
                }

                Log.WriteErrorLog("Performance Viewer : OnPipeMessageReceivedFromPerfViewer Codec, MAC ID: " + performViewerMachineID + ", status Type: " + statusType.ToString() + ", protocol : " + receivedProtocol);

                switch (statusType)
                {
                    case ConnectionProgressStatus.InvalidToken:
                    case ConnectionProgressStatus.HostNotReady:
                    case ConnectionProgressStatus.BrokerNotReady:
                    case ConnectionProgressStatus.SwitchToRegularAsNoSuchHost:
                    case ConnectionProgressStatus.HostInConnectionStateAsHostOffine:
                    case ConnectionProgressStatus.Codec30TimeOutSwitchToRegular:
                    case ConnectionProgressStatus.CodecWebsocketNotReadySwitchToRegular:

                    case ConnectionProgressStatus.FTHostNotReady:
                    case ConnectionProgressStatus.FTHostDetailsNotAvailable:
                    case ConnectionProgressStatus.FTHostOffline:
                    case ConnectionProgressStatus.FTHost30secRequestTimeout:
                    case ConnectionProgressStatus.FTHostWebsocketconnectionNotReady:
                    case ConnectionProgressStatus.FTHostBrokerNotReady:
                        {
                            // The codec session is removed before the fallback, so its pipe loop
                            // ends and InitializeRPCOpener(true) runs without a live engine
                            // session.
                            StopCodecEnginePipeConnectionAndRemoveFromList();

                            Log.WriteErrorLog("InvalidToken recevied from Codec ,switching to classic");
                            InitializeRPCOpener(true);
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Performance Viewer : Exception @ OnPipeMessageReceivedFromPerfViewer: " + ex.ToString());
            }
        }

        /// <summary>
        /// Counts the session as connected only while a record for this host is in the connection
        /// list; the pipe state itself is not checked here.
        /// </summary>
        private bool IsCodecEngineConnected(string hostMachineID)
        {
            var viewerSession = GetCodeEngineConnectionDetailsFromList(hostMachineID);
            if (viewerSession != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the per-user recording folder from HostDesc.ini and creates it if needed. The
        /// value is returned even when creation failed, and an empty value tells the caller to use
        /// the default folder.
        /// </summary>
        private string GetViewerRecordingPath(string userName)
        {
            IniFile hostInifile = new IniFile("HostDesc.ini");
            string recPath = hostInifile.Read("RecFilePath", userName);

            if (!string.IsNullOrWhiteSpace(recPath))
            {
                // Creation errors are swallowed, so the check below decides whether the path is
                // normalized.
                if (!Directory.Exists(recPath))
                {
                    try
                    {
                        Directory.CreateDirectory(recPath);
                    }
                    catch { }
                }

                // Trailing backslashes are trimmed only for an existing folder, so "D:\Rec\"
                // becomes "D:\Rec". Without them, a closing quote added on the command line stays
                // unescaped.
                if (Directory.Exists(recPath))
                {
                    recPath = recPath.TrimEnd('\\');
                }
            }

            return recPath;
        }

        /// <summary>
        /// Builds the default recording folder "CalvaBex" under the user's Documents folder, using
        /// "C:" if that lookup throws. The path is returned whether or not it could be created.
        /// </summary>
        private string GetDefaultViewerRecordingPath()
        {
            string rpathDoc = string.Empty;

            try
            {
                rpathDoc = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "CalvaBex");
            }
            catch (Exception)
            {
                rpathDoc = "C:";
            }

            if (!Directory.Exists(rpathDoc))
            {
                try
                {
                    Directory.CreateDirectory(rpathDoc);
                }
                catch { }
            }

            return rpathDoc;
        }

        /// <summary>
        /// Gathers every value the codec engine needs into one
        /// PerformanceConnectionCommandLineArgs. The sources are the host reply, objHostDetails,
        /// the command-line arguments, RPCSettings.ini, and user or computer settings.
        /// </summary>
        private PerformanceConnectionCommandLineArgs GetPerformanceConnectionCommandLineArgs(PerformanceHostDeatils performanceHostDeatilsObj)
        {
            var iniObj = new IniFile("RPCSettings.ini");

            string macAddress = GetMACAddress(string.Empty);
            string viewerToken = App.CmdLineArgs.viewerAccessToken; //Proxy Topic            

            string loggedinUser = App.CmdLineArgs.webLoginUser;
            bool isAutoLogin = App.IsWinAuthSet == "1";
            bool isAutoRecording = false;
            string videoRecordingPathStr = string.Empty;

            // Auto-recording and the per-user recording folder apply only when the desktop-icon
            // login is active and its user is the same as the web-login user. Otherwise the
            // default folder is used below.
            if ((iniObj.Read("Username", "DesktopIconClick") == loggedinUser) &&
                    (iniObj.Read("Login", "DesktopIconClick") == "true"))
            {
                isAutoRecording = iniObj.Read("RecordingAutomatically", loggedinUser) == "1";
                videoRecordingPathStr = GetViewerRecordingPath(loggedinUser);
                Log.WriteErrorLog("App Launcher and Suite LoggedIn users are same");
            }

            if (string.IsNullOrEmpty(videoRecordingPathStr))
            {
                videoRecordingPathStr = GetDefaultViewerRecordingPath();
            }

            string inactivityTime = iniObj.Read("Inactivity", RPC_INI_SEC_GEN);
            int iTimeOut = 0;
            // A value of "1440" gives a timeout of 0, and so does any text that is not a number.
            if (inactivityTime != "1440")
            {
                int.TryParse(inactivityTime, out iTimeOut);
            }

            // Performance Viewer specific command line args            
            string viewerName = Environment.MachineName;  //Hostname
            string authenticatedUserTopicID = objHostDetails.username;
            string tokenOwner = App.CmdLineArgs.ownerTopicId;
            string partnerGuestUserTopicId = objHostDetails.username; //Viewer topic - textbox

            if (!string.IsNullOrWhiteSpace(authenticatedUserTopicID))
            {
                //if value is not null then this is the user topic used for authentication
                if (partnerGuestUserTopicId != authenticatedUserTopicID)
                {
                    partnerGuestUserTopicId = authenticatedUserTopicID;
                }
            }

            int enableFileTransfer = 0;

            bool enableRemotePrint = true;
            bool enableRecording = true;
            bool enableRestart = true;

            // For the "user" type, the feature flags come from the host reply. For any other type,
            // they come from the computer settings, where "1" means enabled.
            if (App.userTypeInfoPerf.userType.ToLower() == "user")
            {
                enableFileTransfer = performanceHostDeatilsObj.enableFT != false ? 1 : 0; //cloud is responsible of server policy settings
                enableRestart = performanceHostDeatilsObj.enableRestart;
                enableRemotePrint = true;
                enableRecording = performanceHostDeatilsObj.enableRecording;
            }
            else
            {
                enableRestart = App.userComputerSettingsPerf.remote_reboot == "1";
                enableRemotePrint = App.userComputerSettingsPerf.remote_print == "1";
                enableRecording = App.userComputerSettingsPerf.session_recording == "1";

                bool isFileTransferEnabled = App.userComputerSettingsPerf.file_transfer == "1";
                // The file transfer mode is combined from the policy ID, the host's enableFT flag
                // and the local setting by GetEnableFileTransferModeValue.
                enableFileTransfer = GetEnableFileTransferModeValue(performanceHostDeatilsObj.policyUniqueId, performanceHostDeatilsObj.enableFT, isFileTransferEnabled);
            }

            //Version Exe-Major.Minor.Build: 20.5.0.466 Should pass 20500466
            int.TryParse(objHostDetails.hostVersion.Replace(".", ""), out int version);

            // if host is windows and the version is supported then we will enable deep integration for FT client or Chat
            int deepIntegrationFT_Perf;
            if ((App.CmdLineArgs.host_os == Windows.ToString()) && (version >= DEEPINTEGRATION_WINDOWS_VERSIONSUPPORT))
            {
                deepIntegrationFT_Perf = Windows; //Deep Integration enabled = 1               
            }
            else
            {
                deepIntegrationFT_Perf = 0;
            }
            bool isDeepIntegartionSupported_Perf = deepIntegrationFT_Perf != 0;

            string enableSchedule = string.Empty;
            string enableBHSBRI = string.Empty;
            string scheduledStartTime = string.Empty;
            string scheduledEndTime = string.Empty;
            string sessionDisconnectOnSheduleEnd = string.Empty;
            string notifyUserBeforeSessionEnd = string.Empty;

            // Scheduled access is enabled only when both scheduler IDs are set; the ref strings
            // are filled from the scheduler group. Otherwise they stay empty, and
            // ConstructCommandLineForCodecEngine leaves them off the command line.
            if (!string.IsNullOrEmpty(ResourceUid) && !string.IsNullOrEmpty(SchedulerUid))
            {
                enableSchedule = "1";
                GetSchedulerDetailsForCodecCmdArgs(ResourceSchedulerGroupItem, performanceHostDeatilsObj.policyUniqueId, ref enableBHSBRI, ref scheduledStartTime, ref scheduledEndTime, ref sessionDisconnectOnSheduleEnd, ref notifyUserBeforeSessionEnd);
            }

            // machineId uses the form "PH_<hostMac>_PV_<viewerMac>", the same pattern
            // ProccessPipeDataFromCodecEngine cuts the host ID from. Integer fields such as
            // parentProcessId 0 are still emitted, because only null or blank values are skipped.
            var perfConnectionArgs = new PerformanceConnectionCommandLineArgs()
            {
                enableConsole = 1,
                appMode = "viewer",
                url = performanceHostDeatilsObj.serverUrl,
                useSSL = performanceHostDeatilsObj.useSSL != false ? 1 : 0,
                userName = GetProxyTopic(), //viewer Topic
                machineId = "PH_" + objHostDetails.macId + "_PV_" + macAddress, //UniqId for this session
                machineDesc = App.HostDescription, //to be unique                
                token = viewerToken,
                enableUDP = performanceHostDeatilsObj.enableUDP != false ? 1 : 0,
                enableClipboard = performanceHostDeatilsObj.enableClipboard != false ? 1 : 0,
                udpSwitchingDelay = 3, //default 
                enableFileTransfer = enableFileTransfer,
                enableRemotePrint = enableRemotePrint ? 1 : 0,
                hostIP = objHostDetails.hostIp,
                tokenOwner = partnerGuestUserTopicId,

                sessionKey = GetPerformanceViewerSessionKey(performanceHostDeatilsObj.sessionKey),

                connectionId = performanceHostDeatilsObj.connectionId,
                remoteVersion = performanceHostDeatilsObj.hostVersion,
                viewerName = viewerName,
                parentProcessId = 0,
                hardwareStatus = PerformanceHardWareStatus,
                enableChat = performanceHostDeatilsObj.enableChat != false ? 1 : 0,
                enableWhiteboard = performanceHostDeatilsObj.enableWhiteboard != false ? 1 : 0,
                enableRecording = enableRecording ? 1 : 0,
                enableBHS = performanceHostDeatilsObj.enableBHS != false ? 1 : 0,
                enableTakeScreenshot = performanceHostDeatilsObj.enableTakeScreenshot != false ? 1 : 0,
                enableBlockRemoteInput = performanceHostDeatilsObj.enableBlockInput != false ? 1 : 0,
                enableRestart = enableRestart ? 1 : 0,
                inactivityTimeout = iTimeOut,

                enableAutoLogin = isAutoLogin ? 1 : 0,
                enableRemoteSound = performanceHostDeatilsObj.enableRemoteSound != false ? 1 : 0,
                enableLockOnSessionEnd = performanceHostDeatilsObj.lockOnSessionEnd != false ? 1 : 0,
                enableAutoRecording = isAutoRecording ? 1 : 0,
                attendedAccess = 0,
                deploymentId = performanceHostDeatilsObj.deploymentId,
                policyId = performanceHostDeatilsObj.policyUniqueId,
                recordingPath = videoRecordingPathStr,
                encryptKeySelectMode = (App.CmdLineArgs.host_os == "2") ? "1" : string.Empty, //Mac Codec for HC
                enableClassicFT = isDeepIntegartionSupported_Perf ? 1 : 0,
                enableClassicWhiteboard = isDeepIntegartionSupported_Perf ? 1 : 0,

                enableScheduledAccess = enableSchedule,
                enableBHSBRIScheduledAccess = enableBHSBRI,
                scheduledStartTime = scheduledStartTime,
                scheduledEndTime = scheduledEndTime,
                sessionDisconnectOnSheduleEnd = sessionDisconnectOnSheduleEnd,
                notifyUserBeforeSessionEnd = notifyUserBeforeSessionEnd
            };

            return perfConnectionArgs;
        }

        /// <summary>
        /// Decrypts the host's session key and re-encodes it as Base64 of its UTF-16 bytes. An
        /// empty result means no key, and the log records only whether a key was prepared.
        /// </summary>
        private string GetPerformanceViewerSessionKey(string sessionKey)
        {
            string aesKey = string.Empty;
            string decryptedSessionKey = string.Empty;

            if (!string.IsNullOrWhiteSpace(sessionKey))
            {
                decryptedSessionKey = AESDecryptedV2Key(sessionKey);
            }

            if (!string.IsNullOrWhiteSpace(decryptedSessionKey))
            {
                aesKey = EnocdeToBase64String(decryptedSessionKey);
            }

            Log.WriteErrorLog("Performance Viewer : Session Key " + (string.IsNullOrEmpty(aesKey) ? "not available" : "prepared"));

            return aesKey;
        }
        /// <summary>
        /// Uses UTF-16 little-endian bytes, so "ab" becomes bytes 61 00 62 00 and then "YQBiAA==".
        /// Null or empty input gives an empty string.
        /// </summary>
        public string EnocdeToBase64String(string secretKey)
        {
            if (!string.IsNullOrEmpty(secretKey))
            {
                return System.Convert.ToBase64String(Encoding.Unicode.GetBytes(secretKey));
            }

            return string.Empty;
        }

        public string AESDecryptedV2Key(string encryptedSecretKey)
        {
            if (!string.IsNullOrEmpty(encryptedSecretKey))
            {
                return PKEncryptDecryptV2(encryptedSecretKey, EncryptMode.DECRYPT);
            }

            return string.Empty;
        }

        /// <summary>
        /// AES transform whose key comes from the Base64 "SeaPerformance" entry in RPCSettings.ini,
        /// with a fixed IV and the Aes defaults (CBC with PKCS7 padding). On any exception, such as
        /// bad Base64, a key that is not 16, 24 or 32 bytes, or bad padding, it logs and returns an
        /// empty string.
        /// </summary>
        private string PKEncryptDecryptV2(string _inputText, EncryptMode _mode)
        {
            string output = string.Empty;

            var iniObj = new IniFile("RPCSettings.ini");
            try
            {
                // Handle Conversion First
                using (Aes aesEncrypt = Aes.Create())
                {
                    byte[] byteKey = System.Convert.FromBase64String(iniObj.Read("SeaPerformance", RPC_INI_SEC_GEN));
                    string stringkey = Encoding.ASCII.GetString(byteKey);
                    // The decoded key bytes are passed through ASCII text and back to UTF-8 bytes,
                    // and the result must be a valid AES key length or the setter throws.
                    aesEncrypt.Key = Encoding.UTF8.GetBytes(stringkey);
                    aesEncrypt.IV = new byte[] { 0x11, 0x22, 0x33, 0x44, 0x55, 0x66, 0x77, 0x88,
                                                           0x11, 0x22, 0x33, 0x44, 0x55, 0x66, 0x77, 0x88 };
                    ICryptoTransform ict;

                    if (_mode.Equals(EncryptMode.ENCRYPT))
                    {
                        ict = aesEncrypt.CreateEncryptor(aesEncrypt.Key, aesEncrypt.IV);
                        using (MemoryStream ms = new MemoryStream())
                        {
                            // The StreamWriter is disposed before ToArray, and that closes the
                            // CryptoStream, which writes the final padded block. Reading the array
                            // earlier would miss that block.
                            using (CryptoStream cs = new CryptoStream(ms, ict, CryptoStreamMode.Write))
                            {
                                //read the input text chars into crypto-stream
                                using (StreamWriter sw = new StreamWriter(cs))
                                    sw.Write(_inputText);

                                //convert the output to an array, so we can write it as Base64            
                                output = Convert.ToBase64String(ms.ToArray());
                            }
                        }
                    }
                    else
                    {
                        //convert string to byte-array
                        byte[] inputBytes = System.Convert.FromBase64String(_inputText);

                        //create decryptor
                        ict = aesEncrypt.CreateDecryptor(aesEncrypt.Key, aesEncrypt.IV);

                        // same process to extract the plain text, basically flow is reversed process
                        // of encrpytion, input is read into crypto-stream, then extract, and read out of
                        // crypto-stream into memory-stream, and then finally output as a string
                        using (MemoryStream ms = new MemoryStream(inputBytes))
                        {
                            // Reading to the end removes the padding. The plaintext is decoded
                            // with StreamReader's default UTF-8 encoding.
                            using (CryptoStream cs = new CryptoStream(ms, ict, CryptoStreamMode.Read))
                            {
                                using (StreamReader sr = new StreamReader(cs))
                                    output = sr.ReadToEnd();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ PKEncryptDecryptV2 : " + ex.ToString());
            }

            return output;
        }

        /// <summary>
        /// Runs HardwareMonitorUtility.exe once with a fixed argument and stores its exit code as
        /// PerformanceHardWareStatus. That field is later passed as the hardwareStatus argument.
        /// </summary>
        private void LaunchHardWareMonitorUtility()
        {
            try
            {
                string hardwareMonitorUtilityPath = Path.Combine(GetPerformanceRpcAppDir(), "HardwareMonitorUtility.exe");

                if (File.Exists(hardwareMonitorUtilityPath))
                {
                    string arg1 = "c79a4e0d-9f16-4a8a-9ef3-97d1168bda8c";
                    using (Process process = new Process())
                    {
                        ProcessStartInfo startInfo = new ProcessStartInfo
                        {
                            FileName = hardwareMonitorUtilityPath,
                            Arguments = arg1,
                            UseShellExecute = false,
                            RedirectStandardOutput = true,
                            CreateNoWindow = true
                        };

                        process.StartInfo = startInfo;
                        try
                        {
                            if (process.Start())
                            {
                                // Blocks the calling thread until the utility exits, so the status
                                // is set before the call returns.
                                process.WaitForExit();
                                // The int exit code is cast to uint, so for example -1 becomes
                                // 4294967295.
                                PerformanceHardWareStatus = (uint)process.ExitCode;
                                //host hardware status must send if only performance viewer launched with hardware flag
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.WriteErrorLog("Exception occurred on launching HardWareMonitorUtility: " + ex.Message);
                        }


                    }
                }
                else
                {
                    Log.WriteErrorLog("Launch HardWare Monitor Utility exe doesn't exists at : " + hardwareMonitorUtilityPath);
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ LaunchHardWareMonitorUtility : " + ex.ToString());
            }
        }

        /// <summary>
        /// Turns every public property of the args object into " --name=value", skips null or blank
        /// values, and quotes values when needed. Example: enableConsole 1 gives
        /// "--enableConsole=1", and machineDesc "My PC" gives --machineDesc="My PC".
        /// </summary>
        private string ConstructCommandLineForCodecEngine(PerformanceConnectionCommandLineArgs config)
        {
            StringBuilder queryBuilder = new StringBuilder();

            foreach (PropertyInfo prop in typeof(PerformanceConnectionCommandLineArgs).GetProperties())
            {
                string key = prop.Name;
                object value = prop.GetValue(config);

                if (value != null)
                {
                    string strValue = value.ToString();
                    if (!string.IsNullOrWhiteSpace(strValue))
                    {
                        // The three names are always quoted, even without spaces; any other value
                        // is quoted only when it contains whitespace or a double quote.
                        if (key == "machineDesc" || key == "recordingPath" || key == "viewerName" ||
                            strValue.Any(c => char.IsWhiteSpace(c) || c == '"'))
                        {
                            queryBuilder.Append($" --{key}={QuoteCommandLineValue(strValue)}");
                        }
                        else
                        {
                            queryBuilder.Append($" --{key}={strValue}");
                        }
                    }
                }
            }

            // Removes the leading space added by the first argument.
            return queryBuilder.ToString().TrimStart();
        }

        /// <summary>
        /// Wraps a value in double quotes and escapes it so the Windows argument parser reads it
        /// back unchanged. Backslashes are kept as they are unless they come before a quote.
        /// </summary>
        private static string QuoteCommandLineValue(string value)
        {
            StringBuilder sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                // Backslashes before a quote are doubled, plus one more to escape the quote, so
                // a"b becomes "a\"b".
                if (c == '"')
                {
                    sb.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    sb.Append('\\', backslashes);
                }
                sb.Append(c);
                backslashes = 0;
            }
            // Trailing backslashes are doubled because the closing quote follows them, so C:\Rec\
            // becomes "C:\Rec\\".
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }
    }
}
