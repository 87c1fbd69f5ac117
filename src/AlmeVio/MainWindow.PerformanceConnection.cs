/*
 * Connects this viewer to a performance host and manages the helper processes around that link.
 * ConnectToPerformanceHost runs RPCCodecEngine.exe and accepts it only if it exits with code 50;
 * it then calls verifyHost to prompt for host credentials when required, or goes straight to
 * BroadCastMessageToPerformanceHost. That method sends a MESSAGE_TO over the broker websocket and
 * starts a 30-second timer whose expiry tears down the codec pipe and calls
 * InitializeRPCOpener(true). CreateWebSocket owns objRPCWebSocketClientCodec and blocks in
 * RecieveDataFromWebScoket, reconnecting with growing delays while CheckPerfConnectedORNotExists
 * holds. Separately, file-transfer viewers are started with positional command lines and later
 * found and killed by reading those lines back through WMI.
 */
#region using

using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Management;
using System.Net.WebSockets;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using Newtonsoft.Json;
using CalvaBexAppLauncher;
using ZaldaRio.Properties;
using System.Threading;
using System.ServiceProcess;

#endregion using

namespace AlmeVio
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Prefix text set by verifyHost for the two lockout errors; GetBlockTimeErrorMessage puts
        /// it in front of the remaining time, so it must be assigned before WaitTime is formatted.
        /// </summary>
        private string WaitTimeErrorMsg;
        /// <summary>
        /// Delay in milliseconds between reconnect passes in CreateWebSocket. It starts at 1000,
        /// and CreateWebSocket raises it to 5000 when the disconnect counter reaches 2 and to 60000
        /// when it reaches 6. This method only ever raises it.
        /// </summary>
        private int ViewerSideRetrySleep = 1000;
        /// <summary>
        /// Hidden through the dispatcher by verifyHost before any credential prompt and shown again
        /// after BroadCastMessageToPerformanceHost sends its request.
        /// </summary>
        public AnimationWindow objAnimationWindow;

        /// <summary>
        /// Builds a space-separated positional argument string. Slots are: 0 host IP, 1 a fixed
        /// "0", 2 the LAN flag, 3 a mode value, 4 user topic, 5 machine ID, 6 description, 7 host
        /// key, 8 version, 9 broker, 10 EncPersonalKey and 11 the raw access token, followed by an
        /// optional user name and password. Slot 5 is the index that
        /// KillRunningFileTransferForPerformance reads back to match a running viewer.
        /// </summary>
        private string GetFTCommandLineParameters(bool isCommandLineViewer, bool isPerformanceViewerFT, string hostMachineID, string hostDesc, string machineOS, string hostVersion, int iHostVersion,
                                                string hostUserTopic, string hostKey, string hostWinUserName,
                                                string hostWinPassword, string hostPublicIp, string hostIPAddress, string accessToken, string brokerIP, bool isLanConnection)
        {
            string cmdLineParas = string.Empty;
            List<string> commandLineParameters = new List<string>();

            // When credentials were collected by verifyHost, the personal key typed there replaces
            // the hostKey argument.
            if (hostAuthenticationCredentials != null)
            {
                hostKey = hostAuthenticationCredentials.HostPersonalKeyEntered;
            }

            // A missing key is replaced by a fixed default before GetEncrHostKey runs, so the key
            // slot always receives a value.
            if (string.IsNullOrEmpty(hostKey))
            {
                hostKey = "0000";
            }

            ConvertToBase64(hostDesc);

            string EncrHostKey = GetEncrHostKey(machineOS, iHostVersion, hostKey);

            EncryptCommandLinePara(hostDesc);

            string EncPersonalKey = EncryptCommandLinePara(hostDesc);

            // These first two entries always fill slots 0 and 1, ahead of every conditional entry.
            commandLineParameters.Add(EncryptCommandLinePara(hostIPAddress));
            commandLineParameters.Add(EncryptCommandLinePara("0"));

            // For the command-line viewer, the key slot holds the encoded "0" instead of the real
            // host key.
            if (isCommandLineViewer == true)
            {
                EncrHostKey = EncryptCommandLinePara("0");
            }

            // Slot 2 holds "1" for a LAN connection and "0" otherwise. The LAN branch picks the
            // mode from isPerformanceViewerFT alone. The non-LAN branch checks isCommandLineViewer
            // first, so with LAN false and both flags true the mode is "10", not "12".
            if (isLanConnection == true)
            {
                commandLineParameters.Add(EncryptCommandLinePara("1"));

                if (isPerformanceViewerFT)
                {
                    commandLineParameters.Add(EncryptCommandLinePara("11"));
                }
                else
                {
                    commandLineParameters.Add(EncryptCommandLinePara("3"));
                }
            }
            else
            {
                commandLineParameters.Add(EncryptCommandLinePara("0"));

                if (isCommandLineViewer == true)
                {
                    commandLineParameters.Add(EncryptCommandLinePara("10"));
                }
                else if (isPerformanceViewerFT)
                {
                    commandLineParameters.Add(EncryptCommandLinePara("12"));
                }
                else
                {
                    commandLineParameters.Add(EncryptCommandLinePara("4"));
                }
            }

            // Slots 4 through 11 are filled in a fixed order no matter which flags are set.
            commandLineParameters.Add(EncryptCommandLinePara(hostUserTopic));
            commandLineParameters.Add(EncryptCommandLinePara(hostMachineID));
            commandLineParameters.Add(EncryptCommandLinePara(hostDesc));
            commandLineParameters.Add(EncrHostKey);
            commandLineParameters.Add(EncryptCommandLinePara(hostVersion));
            commandLineParameters.Add(EncryptCommandLinePara(brokerIP));
            commandLineParameters.Add(EncPersonalKey);
            // The access token is added exactly as passed. It is the only slot value that does not
            // go through EncryptCommandLinePara.
            commandLineParameters.Add(accessToken);
            //credentials will be passed to session from web file transfer app section

            if (!string.IsNullOrEmpty(hostWinUserName))
            {
                // GetDomainName is applied to the user name before it is encoded.
                hostWinUserName = GetDomainName(hostWinUserName);
                commandLineParameters.Add(EncryptCommandLinePara(hostWinUserName));
            }

            if (!string.IsNullOrEmpty(hostWinPassword))
            {
                commandLineParameters.Add(EncryptCommandLinePara(hostWinPassword));
            }

            // At least twelve entries are always added above, so index 0 exists. The loop gives
            // the same result as string.Join with a single space. Any value that contains a space
            // would split into extra positions when GetFileTransferCommandLineArgs reads the line
            // back.
            cmdLineParas = commandLineParameters[0];
            for (int i = 1; i < commandLineParameters.Count; i++)
            {
                cmdLineParas = cmdLineParas + " " + commandLineParameters[i];
            }

            return cmdLineParas;
        }

        /// <summary>
        /// Looks through the running viewer processes, reads each one's arguments, and kills the
        /// first process whose slot-5 value, after ConvertFromBase64, equals machineID. It returns
        /// true after that single kill. It returns false when nothing matches or when the
        /// enumeration itself throws. An error on one process is logged and the loop moves on to
        /// the next.
        /// </summary>
        private bool KillRunningFileTransferForPerformance(string machineID)
        {
            try
            {
                foreach (Process p in Process.GetProcessesByName("RPCFTViewer"))
                {
                    try
                    {
                        string[] commandLineArgs = GetFileTransferCommandLineArgs(p);
                        IniFile ini = new IniFile("RPCSettings.ini");

                        // Slot 5 can only be read when at least six arguments were recovered. An
                        // empty array from a failed read skips the process.
                        if (commandLineArgs.Count() > 5)
                        {
                            string commandMachineId = ConvertFromBase64(commandLineArgs[3], "0");

                            string commandMachineIdAppType = ConvertFromBase64(commandLineArgs[5], "0");

                            Log.WriteErrorLog("Checking if condition");

                            if (machineID == commandMachineIdAppType)
                            {
                                Log.WriteErrorLog("Killing FTViewer");
                                p.Kill();
                                // After the kill, an empty FtPid value is written to the settings
                                // file, with the matched ID passed as the third argument.
                                ini.Write("FtPid", "", commandMachineIdAppType);
                                Log.WriteErrorLog("File Transfer Closed");
                                // Returning here means at most one viewer is killed per call, even
                                // if several share the same machine ID.
                                return true;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteErrorLog("E @ KillRunningFileTransferForPerformance inner : " + ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ KillRunningFileTransferForPerformance : " + ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Asks WMI for the CommandLine column of the Win32_Process row with this PID. It returns
        /// null when no row or no property is found. It returns an empty string when the query
        /// throws, so callers must treat both null and empty as "unknown".
        /// </summary>
        private string ExtractCommandLineFromWin32(Process process)
        {
            try
            {
                using (var searcher =
                    new ManagementObjectSearcher("SELECT CommandLine FROM Win32_Process WHERE ProcessId = " + process.Id.ToString()))
                using (var objects = searcher.Get())
                {
                    return objects.Cast<ManagementBaseObject>().SingleOrDefault()?["CommandLine"]?.ToString();
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ ExtractCommandLineFromWin32 : " + ex.ToString());
            }
            return string.Empty;
        }

        /// <summary>
        /// Turns a viewer's full command line back into positional arguments. The exe path is
        /// removed only when it equals this assembly's folder plus RPCFTViewer.exe. For example, a
        /// quoted exe path from that folder followed by "a b" becomes an empty quote pair plus " a
        /// b", then " a b", and finally ["a","b"]. If the exe path differs, it stays at the front
        /// and shifts every index.
        /// </summary>
        private string[] GetFileTransferCommandLineArgs(Process process)
        {

            try
            {
                string commandLine = ExtractCommandLineFromWin32(process);
                Log.WriteErrorLog("existing FT cmdline read, pid " + process.Id);
                if (!string.IsNullOrEmpty(commandLine))
                {
                    string location = System.Reflection.Assembly.GetExecutingAssembly().Location.ToString();
                    // The substring keeps the trailing backslash, so the file name can be appended
                    // directly.
                    string AppPath = location.Substring(0, location.LastIndexOf('\\') + 1);
                    Log.WriteErrorLog(AppPath??"");
                    string ftProcess = AppPath + "RPCFTViewer.exe";
                    commandLine = commandLine.Replace(ftProcess, "");
                    commandLine = commandLine.Replace("\"", "").Trim();
                    return commandLine.Split(' ');
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ GetCoreViewerCommandLineArgs : " + ex.ToString());
            }
            // Any failure yields an empty array, which fails the length check in
            // KillRunningFileTransferForPerformance.
            return new string[0];
        }

        /// <summary>
        /// The dots are stripped and the version is parsed as an integer, so "1.2.3" becomes 123
        /// and an unparsable string gives 0. The result is true only for a Windows host at or above
        /// the deep-integration threshold. hostVersion must be non-null, because Replace is called
        /// outside any try block.
        /// </summary>
        public bool CheckForConnectToCoreViewerPipe()
        {
            /*Condition for host supporting deepintegration for  performance */
            int iHostVersion = 0; int.TryParse(objHostDetails.hostVersion.Replace(".", ""), out iHostVersion);
            if ((App.CmdLineArgs.host_os == Windows.ToString()) && (iHostVersion >= DEEPINTEGRATION_WINDOWS_VERSIONSUPPORT))
            {    Log.WriteErrorLog("IsDeepIntegration = true");
                return true;
            }
            Log.WriteErrorLog("IsDeepIntegration = false");
            return false;
        }

        /// <summary>
        /// Returns true only when RpcApp\RPCCodecEngine.exe exists and running it reports exit code
        /// 50 within five seconds. Every other outcome, including exceptions, returns false.
        /// </summary>
        private bool IsCodecFileExists()
        {
            try
            {
                string codecDir = GetPerformanceRpcAppDir();
                Log.WriteErrorLog("CodecEngine File Path: " + codecDir);

                if (!string.IsNullOrEmpty(codecDir))
                {
                    string codecFile = Path.Combine(codecDir, "RPCCodecEngine.exe");
                    if (File.Exists(codecFile))
                    {
                        string sOutPutFromCodec = CheckCodecSupportFilesExists(codecFile);
                        // The check compares strings, and CheckCodecSupportFilesExists returns an
                        // empty string on timeout or launch failure, so those cases also count as
                        // failure.
                        if (!string.Equals(sOutPutFromCodec, "50"))
                        {
                            Log.WriteErrorLog("On checking supporting file the codec exit code obtained is not equal to 50");
                            return false;
                        }
                        else
                        {
                            Log.WriteErrorLog("CodecEngine File Path exits and output returned: " + sOutPutFromCodec);
                            return true;
                        }
                    }
                    else
                    {
                        Log.WriteErrorLog("RPCCodecEngine doesn't exist - IsCodecFilesExist [" + codecFile + "]");
                    }
                }
                else
                {
                    Log.WriteErrorLog("RPCCodecEngine directory doesn't exist - IsCodecFilesExist [" + codecDir + "]");
                }

            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception occurred at IsCodecFileExists" + ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Runs the codec exe without the shell and returns its exit code as a string. It returns
        /// an empty string when the process is killed after the five-second wait or when launching
        /// throws. The Process object is disposed by the using block in every path.
        /// </summary>
        private string CheckCodecSupportFilesExists(string codecFilePath)
        {
            Log.WriteErrorLog("CheckCodecSupportFilesExists");
            string pout = string.Empty;
            using (Process p = new Process())
            {
                try
                {


                    p.StartInfo.FileName = codecFilePath;
                    p.StartInfo.RedirectStandardError = true;
                    p.StartInfo.UseShellExecute = false;
                    // The value returned by the inner call is combined with the three flags and
                    // passed to the outer call. This is done just before Start, so the flags are
                    // set when the child process starts.
                    NativeMethods.SetErrorMode(NativeMethods.SetErrorMode(ErrorModes.SYSTEM_DEFAULT)
                        | ErrorModes.SEM_NOGPFAULTERRORBOX
                        | ErrorModes.SEM_FAILCRITICALERRORS
                        | ErrorModes.SEM_NOOPENFILEERRORBOX);
                    p.Start();
                    // The wait is capped at 5000 ms. If the process is still running after that,
                    // it is killed and pout stays empty.
                    if (p.WaitForExit(5000))
                    {
                        pout = p.ExitCode.ToString();
                    }
                    else
                    {
                        p.Kill();
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteErrorLog("Exception occurred on RPCCodecEngine launching: " + ex.ToString());
                }
            }
            return pout;
        }

        /// <summary>
        /// Plain string concatenation, so appPath must already end with a path separator.
        /// </summary>
        private string GetPerformanceRpcAppDir()
        {
            return appPath + @"CalvaBexPerformance\RpcApp";
        }

        /// <summary>
        /// Reads the FileVersion of the codec exe. A null version, or any exception such as a
        /// missing file, falls back to the predefined constant.
        /// </summary>
        public string GetCodecEngineAssemblyVersion()
        {
            try
            {
                return FileVersionInfo.GetVersionInfo(Path.Combine(appPath + @"CalvaBexPerformance", "RpcApp","RPCCodecEngine.exe")).FileVersion ?? PERFORMANCE_DEEPINTEGRATION_WIN_PERFVEIWERVERSION;
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ GetCodecEngineAssemblyVersion : " + ex.ToString());
            }
            //Send 1.0.282.0 as version.
            return PERFORMANCE_DEEPINTEGRATION_WIN_PERFVEIWERVERSION;
        }
        /// <summary>
        /// Opens the broker websocket and keeps it alive. Each pass creates a client, which is
        /// retried every second up to 59 times. Once connected, the pass sends the optional
        /// broadcast and blocks in RecieveDataFromWebScoket until the link drops. After a
        /// disconnect, the loop runs again only while CheckPerfConnectedORNotExists is true. The
        /// whole loop blocks the calling thread.
        /// </summary>
        public void CreateWebSocket(string broadCastMsg = "",bool exitIfCreationFailed = false)
        {
            try
            {

                bool bExitIfWebSocketCreationFailed = exitIfCreationFailed;
                string userName = objHostDetails.username;
                string token = App.CmdLineArgs.viewerAccessToken;
                string brokerIP = objHostDetails.brokerServer;
                string machineID = GetMACAddress("") + "_" + Base64Decode(App.MachineId);
                // The user name and token are URL-encoded but the machine ID is not. The machine
                // ID is built from the MAC address, an underscore and the decoded App.MachineId,
                // and the URL adds a "_cd" suffix after it.
                string strURL = $"wss://{brokerIP}/proxy/remotehosts?username={System.Web.HttpUtility.UrlEncode(userName)}&action=connect&token={System.Web.HttpUtility.UrlEncode(token)}&machine_id={machineID}_cd";
                string ca_cert_path = string.Empty;
                string client_cert_path = string.Empty;
                string client_key_path = string.Empty;
                // The token is masked in the log. Everything else in the URL is logged as built.
                Log.WriteErrorLog($"StrUrl = wss://{brokerIP}/proxy/remotehosts?username={userName}&action=connect&token=***&machine_id={machineID}_cd");
                // Any previous client is closed and dropped first, so only one client is in use
                // after this point.
                if (objRPCWebSocketClientCodec != null)
                {
                    if (objRPCWebSocketClientCodec.isConnected)
                    {
                        objRPCWebSocketClientCodec.CloseConnection();
                    }
                    objRPCWebSocketClientCodec = null;
                }
                int iRetryCount = 0;

                while (true)
                {
                    objRPCWebSocketClientCodec = new ZaldaRio.RPCWebSocketClientCodec(strURL, ca_cert_path, client_cert_path, client_key_path);
                    if (objRPCWebSocketClientCodec != null && (objRPCWebSocketClientCodec.isConnected == false))
                    {
                        iRetryCount++;
                        // The count starts at 0, so failures 1 to 59 sleep and retry, and the 60th
                        // falls through. iRetryCount is reset only on a successful connection, so
                        // after 60 failures each later failed creation skips the one-second retry
                        // and goes straight to the reconnect check below.
                        if (iRetryCount < 60)
                        {
                            Log.WriteErrorLog("Websocket creation failed : " + iRetryCount);
                            Thread.Sleep(1000);
                            continue;
                        }
                        else
                        {
                            Log.WriteErrorLog("Websocket creation failed");
                            if (bExitIfWebSocketCreationFailed)
                            {
                                try
                                {
                                    if (CodecEngineResponseWaitTimer != null)
                                    {
                                        CodecEngineResponseWaitTimer?.Stop();
                                        CodecEngineResponseWaitTimer = null;
                                    }
                                }
                                catch(Exception) { } 
                                // Invoke blocks this loop until the user closes the message box on
                                // the UI thread.
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    new CalvaBexAppLauncher.RPCMessageBox(this, true,MessageBoxOperationType.None) { txtMessage = { Text = strings.String_UnableToConnect } }.ShowDialog();
                                });
                            }
                        }
                    }

                    // A successful connection resets both counters, so the backoff below starts
                    // again from the one-second delay.
                    if (objRPCWebSocketClientCodec != null && objRPCWebSocketClientCodec.isConnected == true)
                    {
                        //WebSocketClientConnected
                        ViewerSideWebscoketDisconnectRetryCount = 0;  // if websocket created,retry count should reset to zero.
                        iRetryCount = 0;
                        Log.WriteErrorLog("RPCWebSocketClient Created.");
                        if (!string.IsNullOrEmpty(broadCastMsg))
                        {
                            objRPCWebSocketClientCodec.SendData(broadCastMsg);
                            Log.WriteErrorLog("BroadCastMsg sent successfully =" + broadCastMsg);
                        }

                        // This call returns only when the connection ends, an error or
                        // invalid-token message arrives, or an exception occurs. In the first
                        // three cases it has already closed and dropped the client.
                        RecieveDataFromWebScoket();
                    }

                    Log.WriteErrorLog("WebScoket disconnected,exited from RecieveDataFromWebScoket funtion.");
                    // The delay follows the counter: passes with counter 0 and 1 wait 1 s, passes
                    // 2 to 5 wait 5 s, and passes from 6 on wait 60 s.
                    if (CheckPerfConnectedORNotExists(App.HostDescription))
                    {
                        if (ViewerSideWebscoketDisconnectRetryCount == 2)
                        {
                            ViewerSideRetrySleep = 5000;
                        }
                        if (ViewerSideWebscoketDisconnectRetryCount == 6)
                        {
                            ViewerSideRetrySleep = 60000;
                        }
                        Log.WriteErrorLog($"Perf coreviewer running,try to connect webscoket again.ViewerSideRetryCount = {ViewerSideWebscoketDisconnectRetryCount}");
                        Thread.Sleep(ViewerSideRetrySleep);
                        bExitIfWebSocketCreationFailed = false;
                        ViewerSideWebscoketDisconnectRetryCount += 1;
                        continue;
                    }
                    Log.WriteErrorLog("Perf Coreviewer not running ,not try to connect webscoket again.");
                    break;
                }

            }

            catch (Exception ex)
            {
                // Any exception ends the reconnect loop completely, and only the message is
                // logged.
                Log.WriteErrorLog("E@CreateWebSocket:" + ex.Message);
            }
        }

        /// <summary>
        /// Entry point for a performance connection. The codec check comes first; without it,
        /// InitializeRPCOpener(false) runs instead. The hardware monitor is launched before
        /// authentication. When a host key or Windows authentication flag is "1", credentials are
        /// collected before broadcasting.
        /// </summary>
        private void ConnectToPerformanceHost()
        {
            try
            {
                if (IsCodecFileExists())
                {
                    LaunchHardWareMonitorUtility();
                    Log.WriteErrorLog("App.IsHostKeySet " + App.IsHostKeySet + " App.IsWinAuthSet " + App.IsWinAuthSet);
                    if (App.IsHostKeySet.Equals("1") || App.IsWinAuthSet.Equals("1"))
                    {
                        // verifyHost writes into hostAuthenticationCredentials, so a fresh
                        // instance must exist before the call.
                        hostAuthenticationCredentials = new AuthenticationCredentials();
                        verifyHost("", 0);
                    }
                    else
                        BroadCastMessageToPerformanceHost();
                }
                else
                {
                    Log.WriteErrorLog("Codec application or supporting files are missing in the RpcAPP folder path");
                    InitializeRPCOpener(false);
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E@ConnectToPerformanceHost" + ex.Message);
            }
        }

        /// <summary>
        /// Replaces any running response timer with a new 30-second System.Timers.Timer. Its
        /// Elapsed handler runs on a thread-pool thread, and because AutoReset is left at its
        /// default, it would fire again unless stopped.
        /// </summary>
        public void CreateCodecEngineWaitResponseTimer()
        {
            try
            {
                CodecEngineResponseWaitTimer?.Stop();
                CodecEngineResponseWaitTimer = null;
            }
            catch (Exception) { }
            
            try
            {
                CodecEngineResponseWaitTimer = new System.Timers.Timer();
                CodecEngineResponseWaitTimer.Interval = 30000;//30s
                CodecEngineResponseWaitTimer.Elapsed += CodecResponseTimerElapsed;
                CodecEngineResponseWaitTimer.Start();
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E@CreateCodecEngineWaitResponseTimer: " + ex.ToString());
            }
        }

        /// <summary>
        /// Stop followed by Start restarts the 30-second countdown. If no timer exists, nothing
        /// happens.
        /// </summary>
        private void ResetTimer()
        {
            Log.WriteErrorLog("Resetting timer");
            CodecEngineResponseWaitTimer?.Stop();
            CodecEngineResponseWaitTimer?.Start();
        }

        /// <summary>
        /// Fallback when no codec response arrives in time. The pipe connection is dropped and the
        /// timer is stopped so it cannot fire again. InitializeRPCOpener(true) is then marshalled
        /// onto the window's dispatcher, because this handler runs off the UI thread.
        /// </summary>
        private void CodecResponseTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                Log.WriteErrorLog("CodecResponse TimerElapsed  30sec timeout. Launching classic");
                StopCodecEnginePipeConnectionAndRemoveFromList();
                CodecEngineResponseWaitTimer?.Stop();
                CodecEngineResponseWaitTimer = null;
                
                this.Dispatcher.Invoke(() =>
                {
                    InitializeRPCOpener(true);
                });
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E@CodecResponseTimerElapsed: " + ex.ToString());
            }
        }

        /// <summary>
        /// Reads messages until the client disconnects. Three kinds of text end the read and close
        /// the client, checked in order: the "ConnectionClosed" marker, any quoted "error" in any
        /// letter case, and the two invalid-token descriptions. Other messages are routed by their
        /// JSON type field. Text that does not parse as JSON goes to MessageRecievedFromWebSocket
        /// unchanged.
        /// </summary>
        private void RecieveDataFromWebScoket()
        {
            Log.WriteErrorLog("RecieveDataFromWebScoket Start");
            try
            {
                Log.WriteErrorLog("RecieveData From WebScoket Called.");
                while (objRPCWebSocketClientCodec != null && objRPCWebSocketClientCodec.isConnected == true)
                {
                    // A null result would throw at the ToLower call below, which ends the loop
                    // through the catch.
                    string receviedData = objRPCWebSocketClientCodec.RecieveDataAsString();
                    if (receviedData == "ConnectionClosed")
                    {
                        Log.WriteErrorLog("$$$$$ restart websocket connection closed");
                        try
                        {
                            objRPCWebSocketClientCodec.CloseConnection();
                        }
                        catch (Exception)
                        {
                        }
                        finally
                        {
                            objRPCWebSocketClientCodec = null;
                        }

                        return;
                    }

                    if (receviedData.ToLower().Contains("\"error\""))
                    {
                        Log.WriteErrorLog("$$$$$ restart websocket - error");
                        try
                        {
                            objRPCWebSocketClientCodec.CloseConnection();
                        }
                        catch (Exception)
                        {
                        }
                        finally
                        {
                            objRPCWebSocketClientCodec = null;
                        }

                        return;
                    }

                    // This check is reached only when the lower-cased text contains no quoted
                    // "error" key.
                    if (receviedData.Contains("\"desc\":\"invalid token\"") || receviedData.Contains("\"desc\":\"invalid value passed for token\""))
                    {
                        Log.WriteErrorLog(receviedData);
                        try
                        {
                            objRPCWebSocketClientCodec.CloseConnection();
                        }
                        catch (Exception)
                        {
                        }
                        finally
                        {
                            objRPCWebSocketClientCodec = null;
                        }
                        Log.WriteErrorLog("$$$$$ restart websocket invalid token / invalid value passed for token");

                        return;
                    }

                    ZaldaRio.WebsocketJson WebsocketJsonData = null;

                    try
                    {
                        WebsocketJsonData = JsonConvert.DeserializeObject<ZaldaRio.WebsocketJson>(receviedData);
                    }
                    catch (Exception)
                    {
                    }

                    if (WebsocketJsonData != null && !string.IsNullOrEmpty(WebsocketJsonData.type))
                    {
                        switch (WebsocketJsonData.type.ToLower())
                        {
                            case "get_logged_in_state":
                            case "hostlogin_state":
                                {
                                    // The login-state dialog runs on its own STA thread, which WPF
                                    // windows require. This keeps the receive loop reading while
                                    // the dialog is open.
                                    Thread LoginStateThread = new Thread(() =>
                                    {
                                        new PreLoginStateDialog(this, receviedData).ShowDialog();
                                    });
                                    LoginStateThread.SetApartmentState(ApartmentState.STA);
                                    LoginStateThread.Start();
                                    break;
                                }
                            case "update_user_computer_settings":
                                {
                                    UpdateUserComputerSettings(receviedData);
                                    HandleUserComputerSettingChangeForPerformance();
                                    break;
                                }
                            default:
                                {
                                    MessageRecievedFromWebSocket(receviedData);
                                    break;
                                }
                        }
                    }
                    else
                    {
                        MessageRecievedFromWebSocket(receviedData);
                    }
                }

                Log.WriteErrorLog("WebSocket RecieveData While loop broke , WebSocketClient DisConnected");

            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E@ RecieveDataFromWebScoket : " + ex.ToString());
            }
            Log.WriteErrorLog("RecieveDataFromWebScoket End");
        }
        /// <summary>
        /// Copies five portal settings from the message into App.userComputerSettingsPerf. If
        /// deserialization yields null, the null dereference is caught and logged, and the settings
        /// stay unchanged.
        /// </summary>
        private void UpdateUserComputerSettings(string receviedData)
        {
            try
            {
                userComputerSettingsJson _UserComputerSettings;
                _UserComputerSettings = JsonConvert.DeserializeObject<userComputerSettingsJson>(receviedData);

                //Only web portal setting will change,since No hiding tray and system Sleep update message handled in Performance.
                App.userComputerSettingsPerf.remote_print = _UserComputerSettings.remote_print;
                App.userComputerSettingsPerf.remote_reboot = _UserComputerSettings.remote_reboot;
                App.userComputerSettingsPerf.session_recording = _UserComputerSettings.session_recording;
                App.userComputerSettingsPerf.sys_auth = _UserComputerSettings.sys_auth;
                App.userComputerSettingsPerf.file_transfer = _UserComputerSettings.file_transfer;

            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E@ UpdateUserComputerSettings : " + ex.ToString());
            }

        }
        /// <summary>
        /// Turns the stored settings into "0"/"1" flags. Print, reboot and recording are on unless
        /// the value is exactly "0". Hide-tray and system auth are on only when the value is
        /// exactly "1". For example, a null remote_print gives "1" but a null hide_tray gives "0".
        /// Nothing is sent unless a codec-engine connection exists for objHostDetails.macId.
        /// </summary>
        private void HandleUserComputerSettingChangeForPerformance()
        {
            string sEnablePrt = App.userComputerSettingsPerf.remote_print == "0" ? "0" : "1";
            string sEnabRreboot = App.userComputerSettingsPerf.remote_reboot == "0" ? "0" : "1";
            string sEnabRRecording = App.userComputerSettingsPerf.session_recording == "0" ? "0" : "1";
            string sEnabHideTray = App.userComputerSettingsPerf.hide_tray == "1" ? "1" : "0";
            string sEnabSysAuth = App.userComputerSettingsPerf.sys_auth == "1" ? "1" : "0";
            bool bAdvFTUpdate = App.userComputerSettingsPerf.file_transfer != "0";
            //Find corresponding machine id session,only if there exist apply changes, shows user web settings are affected only in latest codeengine connection.
            CodeEngineConnectionDetails objCodeEngineConnectionToFind = GetCodeEngineConnectionDetailsFromList(objHostDetails.macId);
            if (objCodeEngineConnectionToFind  != null)
            {
                // The file-transfer privilege combines the connection's policy ID and EnableFT
                // value with the updated portal flag.
                int iFileTransferPrivilege = GetEnableFileTransferModeValue(objCodeEngineConnectionToFind.PolicyUniqueId, objCodeEngineConnectionToFind.EnableFT, bAdvFTUpdate);

                // With all permissions on and the tray shown, this gives a string like
                // fTransfer:N,hTray:0,rPrint:1,rReboot:1,sAuth:1,sRecording:1, where N is the
                // computed privilege value.
                string pipeMsg = $"fTransfer:{iFileTransferPrivilege},hTray:{sEnabHideTray},rPrint:{sEnablePrt},rReboot:{sEnabRreboot},sAuth:{sEnabSysAuth},sRecording:{sEnabRRecording}";

                SendPipeDataToCodecEngine(CalvaBexPerformanceGeneralCommands.UserWebSettingChange, pipeMsg, GetMACAddress(""), objHostDetails.username);

                // The host is only sent the print flag over the websocket; the full set goes over
                // the pipe above.
                PerformanceHostMessageDetails obj1 = new PerformanceHostMessageDetails();
                obj1.msg = "userWebSettingChange?enableRemotePrint=" + sEnablePrt;
                obj1.viewer_username = objHostDetails.webLoginUser;
                obj1.viewer_topicid = objHostDetails.username;

                PerformanceHostMsgTo objData = new PerformanceHostMsgTo();
                objData.message_type = "MESSAGE_TO";
                objData.message_details = obj1;
                objData.to_machine_id = MachineIDToPerformanceHost(objHostDetails.macId);
                objData.to_username = GetProxyTopic();

                var data = JsonConvert.SerializeObject(objData);
                BroadCastMessageToWebSocketClient(data, false);
                Log.WriteErrorLog("Performance Viewer User Computer Setting MsgTo Sent");
            }
        }
        /// <summary>
        /// Runs only when the host requires a personal key or Windows credentials. It maps an
        /// incoming error code to display text and tries stored credentials only when there is no
        /// error. It prompts with HostKeyPopUp when values are missing or an error must be shown.
        /// It then stores the result in hostAuthenticationCredentials and broadcasts. The popup is
        /// created on the calling thread, so that thread must be able to host WPF windows.
        /// </summary>
        public void verifyHost(string errorMsg = "", int waitTimeValue=0)
        {
            try
            {
                string sIsKeySet = App.IsHostKeySet;
                string sIsWinAuthSet = App.IsWinAuthSet;

                if (sIsKeySet.Equals("1") || sIsWinAuthSet.Equals("1"))
                {
                    // Invoke is synchronous, so the animation window is hidden before any prompt
                    // appears.
                    this.Dispatcher.Invoke(() =>
                     {
                         objAnimationWindow.Hide();
                     });

                    bool isWaitTimer = false;

                    if (errorMsg == "EnterValidPersonalKey")
                    {
                        errorMsg = "Enter valid personal key.";
                    }
                    else if (errorMsg == "EnterValidWindowsCredentials")
                    {
                        errorMsg = "Enter valid Windows credentials.";
                    }
                    else if (errorMsg == "LockedAuthentication")
                    {
                        // For both lockout codes, waitTimeValue seconds become WaitTime, and the
                        // first line of the countdown text is built from it right away.
                        errorMsg = "Locked authentication for ";
                        isWaitTimer = true;
                        WaitTimeErrorMsg = errorMsg;
                        WaitTime = waitTimeValue;
                        errorMsg = GetBlockTimeErrorMessage();
                    }
                    else if (errorMsg == "TooManyFailedAttempts")
                    {
                        errorMsg = "Too many failed attempts. Try after ";
                        isWaitTimer = true;
                        WaitTimeErrorMsg = errorMsg;
                        WaitTime = waitTimeValue;
                        errorMsg = GetBlockTimeErrorMessage();
                    }
                    else if (errorMsg == "HostLoggedInDiffUser")
                    {
                        errorMsg = "The host logged into a different user account.";
                    }
                    else if (errorMsg == "IUOPassword")
                    {
                        errorMsg = "Invalid username or password";
                    }
                    else if (errorMsg == "InvalidPersonalKey")
                    {
                        errorMsg = "Invalid personal key";
                    }

                    String[] arrHostAuthentication = new String[4];//Four Values ,Personal Key, windows username,pass and IsStored?.

                    string hostKey = string.Empty;
                    string hostWinUserName = string.Empty;
                    string hostWinPassword = string.Empty;

                    // With an error present, the array keeps its four null entries. This makes the
                    // empty-value checks below true, so a prompt is shown. VerifyStoredCred must
                    // return at least four elements, because index 3 is read later.
                    if (string.IsNullOrEmpty(errorMsg))
                    {
                        arrHostAuthentication = VerifyStoredCred(App.HostDescription, sIsKeySet, sIsWinAuthSet);
                    }

                    hostKey = arrHostAuthentication[0];
                    hostWinUserName = arrHostAuthentication[1];
                    hostWinPassword = arrHostAuthentication[2];
                    string isPopupOption = string.Empty;

                    // The popup option is "2" when both a key and Windows credentials are
                    // required, "1" for a key only, and "0" for Windows credentials only.
                    if (sIsKeySet.Equals("1") && sIsWinAuthSet.Equals("1") && string.IsNullOrEmpty(hostKey)
                        && string.IsNullOrEmpty(hostWinUserName) && string.IsNullOrEmpty(hostWinPassword))
                    {
                        isPopupOption = "2";
                        objHostKeyPopUp = new ZaldaRio.HostKeyPopUp(App.HostDescription, errorMsg, isPopupOption, App.IsHostOSSet);

                        // The countdown timer starts before ShowDialog. The modal dialog keeps the
                        // dispatcher running, so the timer ticks and updates the popup while it is
                        // open.
                        if (isWaitTimer)
                        {
                            Log.WriteErrorLog("isWaitTimer :" + isWaitTimer.ToString());
                            InitializeErrorMsgTimer(isWaitTimer);
                        }

                        objHostKeyPopUp.ShowDialog();
                        // If the dialog is cancelled, the array keeps its earlier values. A null
                        // DialogResult makes .Value throw, which the outer catch logs, and the
                        // broadcast is skipped.
                        if (objHostKeyPopUp.DialogResult.Value)
                        {
                            arrHostAuthentication[0] = objHostKeyPopUp.NewHostKey;
                            arrHostAuthentication[1] = objHostKeyPopUp.NewWinUser;
                            arrHostAuthentication[2] = objHostKeyPopUp.NewWinPass;
                            if (objHostKeyPopUp.isKeySet)
                                arrHostAuthentication[3] = "true";
                            else
                                arrHostAuthentication[3] = "false";
                        }
                    }
                    else if (sIsKeySet.Equals("1") && string.IsNullOrEmpty(hostKey) && sIsWinAuthSet.Equals("0"))
                    {
                        isPopupOption = "1";
                        objHostKeyPopUp = new ZaldaRio.HostKeyPopUp(App.HostDescription, errorMsg, isPopupOption, App.IsHostOSSet);

                        if (isWaitTimer)
                        {
                            Log.WriteErrorLog("isWaitTimer :" + isWaitTimer.ToString());
                            InitializeErrorMsgTimer(isWaitTimer);
                        }

                        objHostKeyPopUp.ShowDialog();
                        if (objHostKeyPopUp.DialogResult.Value)
                        {
                            arrHostAuthentication[0] = objHostKeyPopUp.NewHostKey;
                            arrHostAuthentication[1] = objHostKeyPopUp.NewWinUser;
                            arrHostAuthentication[2] = objHostKeyPopUp.NewWinPass;
                            if (objHostKeyPopUp.isKeySet)
                                arrHostAuthentication[3] = "true";
                            else
                                arrHostAuthentication[3] = "false";
                        }
                    }
                    else if (sIsWinAuthSet.Equals("1") && string.IsNullOrEmpty(hostWinUserName) && string.IsNullOrEmpty(hostWinPassword) && sIsKeySet.Equals("0"))
                    {
                        isPopupOption = "0";
                        objHostKeyPopUp = new ZaldaRio.HostKeyPopUp(App.HostDescription, errorMsg, isPopupOption, App.IsHostOSSet);

                        if (isWaitTimer)
                        {
                            Log.WriteErrorLog("isWaitTimer :" + isWaitTimer.ToString());
                            InitializeErrorMsgTimer(isWaitTimer);
                        }

                        objHostKeyPopUp.ShowDialog();
                        if (objHostKeyPopUp.DialogResult.Value)
                        {
                            arrHostAuthentication[0] = objHostKeyPopUp.NewHostKey;
                            arrHostAuthentication[1] = objHostKeyPopUp.NewWinUser;
                            arrHostAuthentication[2] = objHostKeyPopUp.NewWinPass;
                            if (objHostKeyPopUp.isKeySet)
                                arrHostAuthentication[3] = "true";
                            else
                                arrHostAuthentication[3] = "false";
                        }

                    }
                    else if (!string.IsNullOrEmpty(errorMsg))
                    {
                        if (sIsKeySet.Equals("1") && sIsWinAuthSet.Equals("1"))
                        {
                            isPopupOption = "2";
                        }
                        else if (sIsKeySet.Equals("1"))
                        {
                            isPopupOption = "1";
                        }
                        else
                        {
                            isPopupOption = "0";
                        }

                        objHostKeyPopUp = new ZaldaRio.HostKeyPopUp(App.HostDescription, errorMsg, isPopupOption, App.IsHostOSSet);

                        if (isWaitTimer)
                        {
                            Log.WriteErrorLog("isWaitTimer :" + isWaitTimer.ToString());
                            InitializeErrorMsgTimer(isWaitTimer);
                        }

                        objHostKeyPopUp.ShowDialog();
                        if (objHostKeyPopUp.DialogResult.Value)
                        {
                            arrHostAuthentication[0] = objHostKeyPopUp.NewHostKey;
                            arrHostAuthentication[1] = objHostKeyPopUp.NewWinUser;
                            arrHostAuthentication[2] = objHostKeyPopUp.NewWinPass;
                            if (objHostKeyPopUp.isKeySet)
                                arrHostAuthentication[3] = "true";
                            else
                                arrHostAuthentication[3] = "false";
                        }
                    }

                    // A null in slot 3 counts as not remembered. This runs whether or not a prompt
                    // was shown, so stored values are copied over as well.
                    this.hostAuthenticationCredentials.IsHostAuthenticationRemembered = arrHostAuthentication[3] == "true";
                    this.hostAuthenticationCredentials.HostProfilePasswordEntered = arrHostAuthentication[2];
                    this.hostAuthenticationCredentials.HostPersonalKeyEntered = arrHostAuthentication[0];
                    this.hostAuthenticationCredentials.HostProfileUsernameEntered = arrHostAuthentication[1];

                    // The broadcast happens even after a cancelled prompt, using whatever values
                    // the array holds.
                    BroadCastMessageToPerformanceHost();
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E@verifyHost: " + ex.Message);
            }
        }

        /// <summary>
        /// Called once per second. WaitTime counts down, and while it is above zero the remaining
        /// time is shown with OK disabled and grey. When it reaches zero, the timer is removed, the
        /// text is cleared and OK is re-enabled. For example, starting at 3, the ticks show 2 and
        /// then 1, and the third tick re-enables OK.
        /// </summary>
        private void ErrorMsgTimer_Tick(object sender, EventArgs e)
        {
            WaitTime--;
            if (WaitTime == 0)
            {
                InitializeErrorMsgTimer(false);
                if (objHostKeyPopUp != null)
                {
                    objHostKeyPopUp.Error.Text = string.Empty;
                    objHostKeyPopUp.HostAuthenticationButtonOK.IsEnabled = true;
                    objHostKeyPopUp.HostAuthenticationButtonOK.Background = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#0071BC"));
                }
            }
            else
            {
                string strTime = GetBlockTimeErrorMessage();
                if (objHostKeyPopUp != null)
                {
                    objHostKeyPopUp.Error.Text = strTime;
                    objHostKeyPopUp.HostAuthenticationButtonOK.IsEnabled = false;
                    objHostKeyPopUp.HostAuthenticationButtonOK.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.LightGray);
                }
            }
        }

        /// <summary>
        /// Any existing timer is stopped and unhooked first, so at most one countdown runs. The new
        /// timer is bound to the application dispatcher, so Tick runs on the UI thread and may
        /// touch popup controls.
        /// </summary>
        public void InitializeErrorMsgTimer(bool isInitialize)
        {
            try
            {
                if (ErrorMsgUpdateTimer != null)
                {
                    ErrorMsgUpdateTimer.IsEnabled = false;
                    ErrorMsgUpdateTimer.Stop();
                    ErrorMsgUpdateTimer.Tick -= ErrorMsgTimer_Tick;
                    ErrorMsgUpdateTimer = null;
                }

                if (isInitialize)
                {
                    ErrorMsgUpdateTimer = new DispatcherTimer(System.Windows.Threading.DispatcherPriority.Background, Application.Current.Dispatcher);
                    ErrorMsgUpdateTimer.Tick += ErrorMsgTimer_Tick;
                    ErrorMsgUpdateTimer.Interval = TimeSpan.FromSeconds(1);
                    ErrorMsgUpdateTimer.Start();
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Host Authentication : E @ InitializeErrorMsgTimer : " + ex.ToString());
            }
        }

        /// <summary>
        /// Appends the non-zero parts of WaitTime to WaitTimeErrorMsg, separated by single spaces.
        /// For example, 3725 gives "1 hours 2 Minutes 5 seconds", 60 gives "1 Minutes", and 0
        /// leaves only the prefix.
        /// </summary>
        private string GetBlockTimeErrorMessage()
        {
            String strTime = string.Empty;

            StringBuilder timeComponents = new StringBuilder();

            int hours;
            int minutes;
            int seconds;

            GetTimeComponents(WaitTime, out hours, out minutes, out seconds);

            if (hours > 0)
            {
                timeComponents.Append(hours.ToString());
                timeComponents.Append(" ");
                timeComponents.Append("hours");
            }

            if (minutes > 0)
            {
                if (!string.IsNullOrWhiteSpace(timeComponents.ToString()))
                {
                    timeComponents.Append(" ");
                }

                timeComponents.Append(minutes.ToString());
                timeComponents.Append(" ");
                timeComponents.Append("Minutes");
            }

            if (seconds > 0)
            {
                if (!string.IsNullOrWhiteSpace(timeComponents.ToString()))
                {
                    timeComponents.Append(" ");
                }

                timeComponents.Append(seconds.ToString());
                timeComponents.Append(" ");
                timeComponents.Append("seconds");
            }

            strTime = WaitTimeErrorMsg + timeComponents.ToString();

            return strTime;
        }

        /// <summary>
        /// Integer division and remainder. For example, 3725 / 3600 = 1 with 125 left over, then
        /// 125 / 60 = 2 with 5 left over, giving 1, 2 and 5.
        /// </summary>
        private void GetTimeComponents(int timeSeconds, out int hours, out int minutes, out int seconds)
        {
            hours = timeSeconds / 3600;
            timeSeconds = timeSeconds % 3600;
            minutes = timeSeconds / 60;
            timeSeconds = timeSeconds % 60;
            seconds = timeSeconds;
        }

        /// <summary>
        /// Sends the connect request as a MESSAGE_TO to the performance host. It then starts the
        /// 30-second response timer, so the fallback runs unless the timer is reset or stopped.
        /// Finally it shows the animation window on the UI thread. Any exception stops the
        /// remaining steps and logs only the message.
        /// </summary>
        private void BroadCastMessageToPerformanceHost()
        {
            try
            {
                PerformanceHostMessageDetails obj1 = GetMessageToData();
                string strReceiverTopic = GetProxyTopic();
                // The viewer fields are added only when the proxy topic is non-blank and differs
                // from this user's topic.
                if (!string.IsNullOrWhiteSpace(strReceiverTopic) && objHostDetails.username != strReceiverTopic)
                {
                    //Here we can assume we are in SCM connection. So add seperate field for webloggedin user and his topic ID and send to PerfHost
                    obj1.viewer_username = objHostDetails.webLoginUser;
                    obj1.viewer_topicid = objHostDetails.username;
                }

                PerformanceHostMsgTo objData = new PerformanceHostMsgTo();
                objData.message_type = "MESSAGE_TO";
                objData.message_details = obj1;
                objData.to_machine_id = MachineIDToPerformanceHost(objHostDetails.macId);
                objData.to_username = strReceiverTopic;

                var strJsonData = JsonConvert.SerializeObject(objData);

                BroadCastMessageToWebSocketClient(strJsonData, true);
                CreateCodecEngineWaitResponseTimer();
                Application.Current.Dispatcher.Invoke(() =>
                {
                    objAnimationWindow.Show();
                });

            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E@BroadCastMessageToPerformanceHost: " + ex.Message);
            }
        }

        /// <summary>
        /// Hosts that pass the deep-integration version check are addressed by their plain machine
        /// ID; older or non-Windows hosts get the "PH_" prefix.
        /// </summary>
        private string MachineIDToPerformanceHost(string machineID)
        {
            if (VersionCheckForPerformanceHostDeepIntegration())
            {
                return machineID;
            }
            else
            {
                return "PH_" + machineID;
            }
        }

        /// <summary>
        /// Uses the same dot-stripped integer version as CheckForConnectToCoreViewerPipe but a
        /// separate threshold constant. A parse failure gives 0, and so false.
        /// </summary>
        private bool VersionCheckForPerformanceHostDeepIntegration()
        {
            /*Condition for host supporting deepintegration for  performance */
            int iHostVersion = 0; int.TryParse(objHostDetails.hostVersion.Replace(".", ""), out iHostVersion);
            if (App.CmdLineArgs.host_os == Windows.ToString() && iHostVersion >= PredefinedElements.PERFORMANCE_HOST_SERVICE_DEEPINTEGRATION_WIN_VERSIONSUPPORT)
            {
                return true;
            }
            return false;
        }
    }
}
