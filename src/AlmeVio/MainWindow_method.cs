/*
 * Handles messages from the host and the codec engine, and turns them into viewer actions and
 * popups. The host-state JSON first stops the matching connection timer. It then opens a chat,
 * whiteboard, file-transfer or scheduler flow, or shows an error popup. Performance-viewer
 * messages arrive as "command?payload" strings and are dispatched by command. Codec engine
 * sessions live in a list guarded by _lockSessionDetailsObject. Entries are added at launch, get
 * their named pipe attached later, are looked up to write pipe commands, and are finally removed,
 * with their pipe closed and viewer process killed. Helpers encode host keys and descriptions as
 * Base64, depending on their characters and the host OS and version.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using WebSocketSharp;

namespace AlmeVio
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    ///
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Sends the message at once when the codec websocket client exists and is connected.
        /// Otherwise it starts a new thread that runs CreateWebSocket with the same message and
        /// exit flag, and returns without waiting for that thread. Any exception thrown here is
        /// logged and not rethrown.
        /// </summary>
        public void BroadCastMessageToWebSocketClient(string broadCastMsg, bool exitIfCreationFailed = false)
        {
            try
            {

                if (objRPCWebSocketClientCodec != null && objRPCWebSocketClientCodec.isConnected)
                {
                    Log.WriteErrorLog("objRPCWebSocketClientCodec.isConnected =" + objRPCWebSocketClientCodec.isConnected.ToString());
                    objRPCWebSocketClientCodec.SendData(broadCastMsg);
                    Log.WriteErrorLog("BroadCastMsg sent successfully  =" + broadCastMsg);
                }
                else
                {
                    Log.WriteErrorLog("Send BroadCastMessage : objRPCWebSocketClient is null or not connected ,creating.");

                    // The apartment state is set to STA before Start, because a thread's apartment
                    // state can only be changed before it starts running.
                    Thread broadcastThread1 = new Thread(() =>
                    {
                        CreateWebSocket(broadCastMsg, exitIfCreationFailed);
                    });
                    broadcastThread1.SetApartmentState(ApartmentState.STA);
                    broadcastThread1.Start();
                }
            }
            catch (Exception e)
            {
                Log.WriteErrorLog("E @ BroadCastMessageToWebSocketClient : [" + e.ToString() + "]");
            }
        }

        /// <summary>
        /// Deserializes the host logged-in state JSON; a null result does nothing. Otherwise it
        /// first stops the connection timer for this operation and host, then switches on the raw
        /// operation string. Matching is exact and case-sensitive. Each branch reads
        /// stateDetails.state as a string code.
        /// </summary>
        internal void ParseWebsocketForHostLoggedInState(string outstring)
        {
            try
            {
                Log.WriteErrorLog("ParseWebsocketForHostLoggedInState : " + outstring);
                var stateDetails = Newtonsoft.Json.JsonConvert.DeserializeObject<HostLoggInResultDetails>(outstring);

                if (stateDetails != null)
                {
                    // Unknown operation names map to ResponseFromHostMessageTo.Default, and that
                    // value is still passed to StopConnectionTimer below.
                    var operation = GetOperationTypeForGetHostState(stateDetails.operation);
                    var hostMachineID = stateDetails.from_machine_id;
                    {
                        // The timer object carries only the operation and host machine ID and is
                        // handed straight to StopConnectionTimer.
                        HostConnectionTimer hostConnectionTimer = new HostConnectionTimer();
                        hostConnectionTimer.Operation = operation;
                        hostConnectionTimer.HostMachineID = hostMachineID;
                        StopConnectionTimer(hostConnectionTimer);
                    }

                    switch (stateDetails.operation)
                    {
                        case ("file_transfer"):
                            {
                                // Only state "2" blocks file transfer; any other value, including
                                // null or empty, goes on to the launch path with the flag true.
                                if (stateDetails.state == "2")
                                {
                                    //show busy
                                    ShowErrorPopupForFileTransfer(ZaldaRio.Properties.strings.File_Transfer_Login_Message, false);
                                    break;
                                }
                                else
                                {
                                    PopulateINIValuesAndGetCmdForFileTransferLaunch(true);
                                }

                                break;
                            }
                        case ("whiteboard"):
                            {
                                // Whiteboard works the other way round: only state "0" opens the
                                // whiteboard, and every other value shows the unlock message.
                                if (stateDetails.state == "0")
                                {
                                    ShowWhiteBoardPopup();
                                }
                                else
                                {
                                    ShowErrorPopupForWhiteBoard("Unlock the remote computer to access Whiteboard.", false);
                                }
                                break;
                            }
                        case ("chat"):
                            {
                                // Chat follows the file-transfer rule: only state "2" shows the
                                // busy popup, and every other value sends the chat message and
                                // launches chat.
                                if (stateDetails.state == "2")
                                {
                                    //show busy
                                    ShowErrorPopupForChat(ZaldaRio.Properties.strings.Chat_Login_Message, false);
                                }
                                else
                                {
                                    SendChatMessageToHostAndLaunchChat();
                                }
                                break;
                            }
                        case ("scheduler_connection"):
                            {
                                // IsAllowAccessLoggedInUser decides from the full state details
                                // whether the scheduled connection may go ahead.
                                if (IsAllowAccessLoggedInUser(stateDetails))
                                {
                                    InitializeConnection();
                                }
                                else
                                {
                                    Log.WriteErrorLog("host is not allowed to connect so blocking session");
                                    var app = System.Windows.Application.Current;
                                    // Without a running Application there is no dispatcher, so the
                                    // session is blocked silently after the log line.
                                    if (app == null)
                                        break;
                                    // Dispatcher.Invoke waits for the delegate, and the delegate
                                    // calls ShowDialog, so this thread stays blocked until the
                                    // user closes the message box.
                                    app.Dispatcher.Invoke(() =>
                                    {
                                        objAnimationWindow.Hide();
                                        CalvaBexAppLauncher.RPCMessageBox msgboxUnableToConnect = new CalvaBexAppLauncher.RPCMessageBox(this, true, MessageBoxOperationType.UnableToConnect)
                                        {
                                            txtMessage =
                                            {
                                                Text = string.Format(ZaldaRio.Properties.strings.Computer_In_Use, App.HostDescription)
                                            }
                                        };
                                        msgboxUnableToConnect.ShowDialog();
                                    });
                                }
                                break;
                            }
                        default:
                            {
                                // Operations outside the four cases are logged, but the connection
                                // timer has already been stopped above.
                                Log.WriteErrorLog("Unknown message @ HostLoggedinState:[" + stateDetails.operation + "]");
                                break;
                            }
                    }
                }

            }
            catch (Exception e)
            {
                Log.WriteErrorLog("E @ ParseWebsocketForHostLoggedInState : " + e.ToString());
            }
        }

        /// <summary>
        /// Looks the operation up in HostStateOperationToResponseMap. A missing key is logged and
        /// falls back to ResponseFromHostMessageTo.Default, so callers always get a value.
        /// </summary>
        private ResponseFromHostMessageTo GetOperationTypeForGetHostState(string operation)
        {
            if (HostStateOperationToResponseMap.TryGetValue(operation, out var value))
            {
                return value;
            }

            Log.WriteErrorLog($"Unknown message @ GetOperationTypeForGetHostState (operation): [{operation}]");
            return ResponseFromHostMessageTo.Default;
        }

        /// <summary>
        /// Shows at most one non-modal chat error box per App.HostDescription, tracked in
        /// msgboxChatErrorDictionary. A repeat call while one is open does not create a second box.
        /// It brings the box held in the msgboxChatError field to the front instead. The Closing
        /// handler clears the field and the dictionary entry, so the next call builds a fresh box.
        /// </summary>
        public void ShowErrorPopupForChat(string message, bool iscanExit = true)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (!msgboxChatErrorDictionary.ContainsKey(App.HostDescription))
                {
                    msgboxChatError = new CalvaBexAppLauncher.RPCMessageBox(this, iscanExit, MessageBoxOperationType.None)
                    {
                        Title = App.HostDescription,
                    };
                    msgboxChatError.txtMessage.Text = message;
                    msgboxChatErrorDictionary.Add(App.HostDescription, msgboxChatError);
                    msgboxChatError.Show();
                    msgboxChatError.Closing += (sender, e) =>
                    {
                        try
                        {
                            msgboxChatError = null;
                            msgboxChatErrorDictionary.Remove(App.HostDescription);
                        }
                        catch (Exception ex) { }
                    };
                }
                else
                {
                    // Setting Topmost to true and then false raises the window above other windows
                    // without leaving it pinned on top.
                    msgboxChatError.Topmost = true;
                    msgboxChatError.Topmost = false;
                    msgboxChatError.Focus();
                    msgboxChatError.BringIntoView();
                }
            });

        }
        /// <summary>
        /// Same one-box-per-host pattern as the chat popup, using msgboxWhiteBoardErrorDictionary
        /// and the msgboxWhiteBoardError field.
        /// </summary>
        public void ShowErrorPopupForWhiteBoard(string message, bool iscanExit = true)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (!msgboxWhiteBoardErrorDictionary.ContainsKey(App.HostDescription))
                {
                    msgboxWhiteBoardError = new CalvaBexAppLauncher.RPCMessageBox(this, iscanExit, MessageBoxOperationType.None)
                    {
                        Title = App.HostDescription,
                    };
                    msgboxWhiteBoardError.txtMessage.Text = message;
                    msgboxWhiteBoardErrorDictionary.Add(App.HostDescription, msgboxWhiteBoardError);
                    msgboxWhiteBoardError.Show();
                    msgboxWhiteBoardError.Closing += (sender, e) =>
                    {
                        try
                        {
                            msgboxWhiteBoardError = null;
                            msgboxWhiteBoardErrorDictionary.Remove(App.HostDescription);
                        }
                        catch (Exception ex) { }
                    };
                }
                else
                {
                    msgboxWhiteBoardError.Topmost = true;
                    msgboxWhiteBoardError.Topmost = false;
                    msgboxWhiteBoardError.Focus();
                    msgboxWhiteBoardError.BringIntoView();
                }
            });
        }

        /// <summary>
        /// Same one-box-per-host pattern as the chat popup, using msgboxFileTransferErrorDictionary
        /// and the msgboxFileTransferError field.
        /// </summary>
        public void ShowErrorPopupForFileTransfer(string message, bool iscanExit = true)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (!msgboxFileTransferErrorDictionary.ContainsKey(App.HostDescription))
                {
                    msgboxFileTransferError = new CalvaBexAppLauncher.RPCMessageBox(this, iscanExit, MessageBoxOperationType.None)
                    {
                        Title = App.HostDescription,
                    };
                    msgboxFileTransferError.txtMessage.Text = message;
                    msgboxFileTransferErrorDictionary.Add(App.HostDescription, msgboxFileTransferError);
                    msgboxFileTransferError.Show();
                    msgboxFileTransferError.Closing += (sender, e) =>
                    {
                        try
                        {
                            msgboxFileTransferError = null;
                            msgboxFileTransferErrorDictionary.Remove(App.HostDescription);
                        }
                        catch (Exception ex) { }
                    };
                }
                else
                {
                    msgboxFileTransferError.Topmost = true;
                    msgboxFileTransferError.Topmost = false;
                    msgboxFileTransferError.Focus();
                    msgboxFileTransferError.BringIntoView();
                }
            });
        }

        /// <summary>
        /// Unlike the three popups above, this one is modal and is not tracked. Each call creates a
        /// new box and blocks the calling thread until the box is closed.
        /// </summary>
        private void ShowErrorPopup(string message, bool iscanExit = true)
        {
            try
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    CalvaBexAppLauncher.RPCMessageBox msgboxError = new CalvaBexAppLauncher.RPCMessageBox(this, iscanExit, MessageBoxOperationType.None)
                    {
                        Title = App.HostDescription,
                        txtMessage =
                        {
                            Text = message
                        }
                    };
                    msgboxError.ShowDialog();
                });
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("CoreViewer Pipe Message : E @ ShowChatErrorPopup : " + ex.ToString());
            }
        }

        /// <summary>
        /// Opens the whiteboard for the current host. Newer hosts get a WhiteBoardToolBox, which is
        /// owned by the running viewer window. Older hosts get a WhiteBoardToolbar. Each kind is
        /// kept at most once per hostDesc in its own concurrent dictionary.
        /// </summary>
        private void ShowWhiteBoardPopup()
        {
            string hostDesc;
            bool isHostSupportWhiteboardMsgTo;
            string hostMachineID;
            bool isPerformanceHost;

            try
            {
                hostDesc = objHostDetails.hostDesc;
                hostMachineID = objHostDetails.macId;
                string host_OS = App.CmdLineArgs.host_os;
                isPerformanceHost = IsDeepIntPerfConnectionSuccess;
                // A host_os string that does not parse leaves hostMachineOS at 0.
                int.TryParse(host_OS, out int hostMachineOS);
                // The version string has its dots removed before parsing; for example "7.6.82"
                // becomes 7682. A version that fails to parse gives 0, which always falls to the
                // older toolbar below.
                int.TryParse(objHostDetails.hostVersion.Replace(".", ""), out int hostVersionNumber);

                // This flag is passed to whichever whiteboard window is created, and it is true
                // only for the Windows version range checked by
                // VersionCheckForServicePerformanceMsgToSupport.
                isHostSupportWhiteboardMsgTo = VersionCheckForServicePerformanceMsgToSupport(hostMachineOS, hostVersionNumber);

                // && binds tighter than ||. So OS "1" needs at least 7682 and OS "2" needs at
                // least 7737; for example OS "2" with "7.7.37" gets the new toolbox. Any other OS
                // code always gets the older toolbar.
                if (host_OS == "1" && hostVersionNumber >= 7682 || host_OS == "2" && hostVersionNumber >= 7737)
                {
                    // If a toolbox already exists for this host, it is restored and repositioned
                    // rather than created again.
                    if (!NewWhiteBoardPopupDict.ContainsKey(hostDesc))
                    {
                        Application.Current?.Dispatcher.Invoke(() =>
                        {
                            try
                            {
                                WhiteBoardToolBox whiteBoardToolBox = new WhiteBoardToolBox(this, hostDesc, isHostSupportWhiteboardMsgTo, hostMachineID, isPerformanceHost);
                                // The viewer window handle is found by window title for
                                // performance hosts, or by process name for classic ones. A zero
                                // handle means no viewer window was found.
                                nint coreViewerHandle = (IntPtr)0;
                                if (isPerformanceHost)
                                {
                                    coreViewerHandle = GetPerformanceCoreViewerRunningHandle(hostDesc);
                                }
                                else
                                {
                                    coreViewerHandle = GetClassicCoreViewerRunningHandle(hostDesc);
                                }
                                // The toolbox is registered before Show, and its Closing handler
                                // removes it and brings the captured viewer window back to the
                                // foreground when the handle is non-zero.
                                NewWhiteBoardPopupDict.TryAdd(hostDesc, whiteBoardToolBox);
                                whiteBoardToolBox.Closing += (sender, e) =>
                                {
                                    try
                                    {
                                        if (NewWhiteBoardPopupDict.ContainsKey(hostDesc))
                                        {
                                            NewWhiteBoardPopupDict.TryRemove(hostDesc, out var _);
                                            if (coreViewerHandle != IntPtr.Zero)
                                            {
                                                SetForegroundWindow(coreViewerHandle);
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.WriteErrorLog("E @ ShowWhiteBoardPopup - NewWhiteBoard Closing : " + ex.ToString());
                                    }
                                };
                                if (coreViewerHandle != IntPtr.Zero)
                                {
                                    // WindowInteropHelper.Owner gives the WPF window a native
                                    // owner. The toolbox therefore stays above the viewer window,
                                    // and CenterOwner places it over that window.
                                    System.Windows.Interop.WindowInteropHelper windowInteropHelper = new System.Windows.Interop.WindowInteropHelper(whiteBoardToolBox);
                                    // Set new parent!!
                                    windowInteropHelper.Owner = coreViewerHandle;
                                    whiteBoardToolBox.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                                }
                                whiteBoardToolBox.Show();
                            }
                            catch (Exception ex)
                            {
                                Log.WriteErrorLog("CoreViewer Pipe Message : E @ ShowWhiteBoardPopup - NewWhiteBoard : " + ex.ToString());
                            }
                        });
                    }
                    else
                    {
                        Application.Current?.Dispatcher.Invoke(() =>
                        {
                            try
                            {
                                // Restores the window from minimized or maximized and moves it
                                // back to the bottom-right corner.
                                if (NewWhiteBoardPopupDict.TryGetValue(hostDesc, out var whiteBoardToolBox) && whiteBoardToolBox != null)
                                {
                                    whiteBoardToolBox.WindowState = System.Windows.WindowState.Normal;
                                    whiteBoardToolBox.DisplayAtRightCornerBottom();
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.WriteErrorLog("CoreViewer Pipe Message : E @ ShowWhiteBoardPopup - NewWhiteBoard WindowState : " + ex.ToString());
                            }
                        });
                    }
                }
                else
                {
                    // For older hosts, a toolbar that is already open is left as it is; there is
                    // no else branch to re-show it.
                    if (!WhiteBoardToolBarPopupDict.ContainsKey(hostDesc))
                    {
                        Application.Current?.Dispatcher.Invoke(() =>
                        {
                            try
                            {
                                // The older toolbar is always constructed with false in the last
                                // argument, whatever the performance state of the connection.
                                WhiteBoardToolBarPopupDict.TryAdd(hostDesc, new WhiteBoardToolbar(this, hostDesc, isHostSupportWhiteboardMsgTo, hostMachineID, false));
                                WhiteBoardToolBarPopupDict[hostDesc].Closing += (sender, e) =>
                                {
                                    try
                                    {
                                        if (WhiteBoardToolBarPopupDict.ContainsKey(hostDesc))
                                        {
                                            WhiteBoardToolBarPopupDict.TryRemove(hostDesc, out var _);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.WriteErrorLog("E @ ShowWhiteBoardPopup - OldWhiteBoard Closing : " + ex.ToString());
                                    }
                                };
                                WhiteBoardToolBarPopupDict[hostDesc].Show();
                            }
                            catch (Exception ex)
                            {
                                Log.WriteErrorLog("CoreViewer Pipe Message : E @ ShowWhiteBoardPopup - OldWhiteBoard : " + ex.ToString());
                            }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("CoreViewer Pipe Message : E @ ShowWhiteBoardPopup : " + ex.ToString());
            }
        }

        /// <summary>
        /// Closes whichever whiteboard is open for hostDesc. The older toolbar dictionary is
        /// checked first, and the newer one only if the older has no entry. The newer toolbox sends
        /// its close message before Close. Close raises Closing, and that handler removes the
        /// dictionary entry.
        /// </summary>
        private void CloseWhiteBoardPopup(string hostDesc)
        {
            try
            {
                if (WhiteBoardToolBarPopupDict.ContainsKey(hostDesc))
                {
                    Application.Current?.Dispatcher.Invoke(() =>
                    {
                        try
                        {
                            WhiteBoardToolBarPopupDict[hostDesc].Close();
                        }
                        catch (Exception ex)
                        {
                            Log.WriteErrorLog("CoreViewer Pipe Message : E @ Close Old WhiteBoardPopup 1 : " + ex.ToString());
                        }
                    });

                }
                else
                {
                    if (NewWhiteBoardPopupDict.ContainsKey(hostDesc))
                    {
                        Application.Current?.Dispatcher.Invoke(() =>
                        {
                            try
                            {
                                NewWhiteBoardPopupDict[hostDesc].SendWhiteBoardCloseMessage();
                                NewWhiteBoardPopupDict[hostDesc].Close();
                            }
                            catch (Exception ex)
                            {
                                Log.WriteErrorLog("CoreViewer Pipe Message : E @ Close New WhiteBoardPopup 1 : " + ex.ToString());
                            }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("CoreViewer Pipe Message : E @ CloseWhiteBoardPopup : " + ex.ToString());
            }
        }

        /// <summary>
        /// Returns true only when the OS code equals the Windows constant and the version number is
        /// at least DEEPINTEGRATION_WINDOWS_VERSIONSUPPORT; every other combination gives false.
        /// </summary>
        private bool VersionCheckForServicePerformanceMsgToSupport(int hostMachineOS, int hostVersionNumber)
        {
            if (hostMachineOS == Windows && hostVersionNumber >= DEEPINTEGRATION_WINDOWS_VERSIONSUPPORT)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Shows a screenshot-saved notification only when a host description is set. The saved
        /// path is read from the third list element. With two or fewer elements, the text shows an
        /// empty path.
        /// </summary>
        private void ProcessScreenShotNotification(List<string> receivedCoreViewerMessageList)
        {
            if (!string.IsNullOrEmpty(objHostDetails.hostDesc))
            {
                string filePath = string.Empty;

                if (receivedCoreViewerMessageList.Count > 2)
                {
                    filePath = receivedCoreViewerMessageList[2];
                }

                string text = ZaldaRio.Properties.strings.String_ScreenShotSavedSuccessfully + ": \n" + filePath;

                ZaldaRio.CommonMethods.GetInstance.DisplayNotification(text, 5);
            }
        }

        /// <summary>
        /// Finds the performance viewer window by its exact title, built as the host description
        /// followed by " - CalvaBex". Any exception is logged, and zero is returned.
        /// </summary>
        public nint GetPerformanceCoreViewerRunningHandle(string hostDesc)
        {
            nint ptr = IntPtr.Zero;
            try
            {
                string processTitle = ($"{hostDesc} - CalvaBex");
                ptr = GetHandleWindow(processTitle);
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E@GetPerformanceCoreViewerRunningHandle: " + ex.Message);
            }
            return ptr;
        }

        /// <summary>
        /// Searches the processes named RPCCoreViewer and RPCCoreViewerL for the first one whose
        /// main window title contains the host description followed by " - ". It returns that
        /// process's window handle, or zero if none matches. The match uses Contains, so the text
        /// may appear anywhere in the title.
        /// </summary>
        public nint GetClassicCoreViewerRunningHandle(string hostDesc)
        {
            nint ptr = IntPtr.Zero;
            try
            {
                List<Process> pList = new List<Process>();
                List<Process> p1List = Process.GetProcessesByName("RPCCoreViewer").ToList();
                List<Process> p2List = Process.GetProcessesByName("RPCCoreViewerL").ToList();
                pList.AddRange(p1List);
                pList.AddRange(p2List);
                foreach (Process p in pList)
                {
                    if (p.MainWindowTitle != "" && p.MainWindowTitle.Contains(hostDesc + " - "))
                    {
                        try
                        {
                            ptr = p.MainWindowHandle;
                            break;
                        }
                        catch (Exception ev)
                        {
                            Log.WriteErrorLog("E@GetClassicCoreViewerRunningHandle" + ev.Message.ToString());
                            break;
                        }
                    }
                }
                // The Process objects are disposed after the search. The returned handle is a
                // plain value copied out beforehand.
                pList.ForEach(p => p.Dispose());

            }
            catch (Exception ev)
            {
            }
            return ptr;
        }

        /// <summary>
        /// Chooses the key encoding by host OS code and version. OS "1" from 7649, OS "2" from 7634
        /// and OS "6" from 440 use EncryptHostKey. EncryptHostKey double-encodes keys that contain
        /// special characters. Every other host gets a single UTF-8 Base64 encoding.
        /// </summary>
        private string GetEncrHostKey(string machineOS, int hostVersion, string hostKey)
        {
            string encHostKey = string.Empty;

            if (string.IsNullOrEmpty(hostKey))
            {
                Log.WriteErrorLog("GetEncrHostKey : host key is empty");
                encHostKey = "0";
            }

            if (machineOS == "1" && hostVersion >= 7649 ||
                machineOS == "2" && hostVersion >= 7634 ||
                machineOS == "6" && hostVersion >= 440)
            {
                EncryptHostKey(hostKey, ref encHostKey);
            }
            else
            {
                encHostKey = EncryptCommandLinePara(hostKey);
            }
            return encHostKey;
        }

        /// <summary>
        /// Keys judged special by IsSpecialCharacterForPK are Base64-encoded twice. The first pass
        /// encodes the key's UTF-8 bytes, and the second encodes the resulting text's bytes. For
        /// example, "a|b" becomes "YXxi" and then "WVh4aQ==". Other keys are encoded once; "abc"
        /// becomes "YWJj".
        /// </summary>
        public void EncryptHostKey(string Hostkey, ref string encPwd)
        {
            if (IsSpecialCharacterForPK(Hostkey))
            {
                string value = Convert.ToBase64String(Encoding.UTF8.GetBytes(Hostkey));

                byte[] textBytes = Encoding.UTF8.GetBytes(value);
                encPwd = Convert.ToBase64String(textBytes, System.Base64FormattingOptions.None);
            }
            else
            {
                byte[] data = Encoding.UTF8.GetBytes(Hostkey);
                encPwd = Convert.ToBase64String(data, System.Base64FormattingOptions.None);
            }
        }

        /// <summary>
        /// Returns true when the key fails the allowed-character regex, contains '|', or has an
        /// OtherLetter or diacritic character. The regex class covers ASCII letters, digits, space
        /// and many punctuation marks. Any non-ASCII character therefore fails the regex. A null
        /// key throws from Regex.IsMatch.
        /// </summary>
        public bool IsSpecialCharacterForPK(string PK)
        {
            bool returnResult = false;

            bool isSpecialPKWithNoUnicodeCategoryMatch = false;

            const string unicodePKPattern = @"^[a-zA-Z0-9-/!/@/#/$/%/^/&/*""/(/)/{/}/;/'\/:/'/<\[\]/,/>/?/ /./=/+/`/~/_//-s]+$";

            Regex unicodePKRegex = new Regex(@unicodePKPattern);

            if (!unicodePKRegex.IsMatch(PK))
            {
                isSpecialPKWithNoUnicodeCategoryMatch = true;
            }

            // The regex and '|' results do not depend on c, so for a non-empty key they settle the
            // answer on the first character. An empty key skips the loop and returns false, even
            // though the regex needs at least one character.
            foreach (char c in PK.ToCharArray())
            {
                // The single | operator evaluates every operand on each pass, so
                // IsLetterWithDiacritics runs even when an earlier test is already true.
                if (Char.GetUnicodeCategory(c) == UnicodeCategory.OtherLetter | isSpecialPKWithNoUnicodeCategoryMatch | IsLetterWithDiacritics(c) | PK.Contains("|"))
                {
                    returnResult = true;
                    break;
                }
                else
                {
                    returnResult = false;
                }
            }
            return returnResult;
        }

        public string GetDomainName(string hostWinUserNameInput)
        {
            string returnResult = hostWinUserNameInput;

            try
            {
                string initialUsernamePatternWithXXX = @"^(?<domain>[^\\]+)\\\\(?<username>.+)$";
                string initialUsernamePattern = @"^(?<domain>[^\\]+)\\(?<username>.+)$";
                string outLookUsernamePattern = @"^(?<username>[^@]+)@(?<domain>.+)$";
                var match = Regex.Match(hostWinUserNameInput, initialUsernamePatternWithXXX);
                if (!match.Success)
                {
                    match = Regex.Match(hostWinUserNameInput, initialUsernamePattern);
                }
                if (!match.Success)
                {
                    match = Regex.Match(hostWinUserNameInput, outLookUsernamePattern);
                }
                if (match.Success)
                {
                    string userName = match.Groups["username"].Value;
                    string domain = match.Groups["domain"].Value;
                    returnResult = domain + @"\" + userName;
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("File Transfer : E @ GetDomainName : " + ex.ToString());
            }

            return returnResult;
        }

        /// <summary>
        /// A single Base64 pass over the UTF-8 bytes, with no line breaks inserted.
        /// </summary>
        private string EncryptCommandLinePara(string plainPwd)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(plainPwd), Base64FormattingOptions.None);
        }

        /// <summary>
        /// Encodes the description only when IsSpecialCharacter flags it. For example, "Office PC"
        /// is returned as it is, while a name with an accented letter is returned as Base64 of its
        /// UTF-8 bytes.
        /// </summary>
        public string ConvertToBase64(string HostDes)
        {
            if (IsSpecialCharacter(HostDes))
            {
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(HostDes));
            }
            return HostDes;
        }

        private bool IsLetterWithDiacritics(char c)
        {
            // Check if the character is a letter with diacritics
            string normalizedChar = c.ToString().Normalize(NormalizationForm.FormD);
            // FormD decomposition splits a precomposed letter into its base letter and combining
            // marks; for example, "é" becomes "e" plus a combining acute (a NonSpacingMark),
            // length 2, so the result is true. A plain "e" stays length 1 and gives false.
            return normalizedChar.Length > 1 && char.IsLetter(normalizedChar[0]) &&
                   normalizedChar.Skip(1).All(c2 => CharUnicodeInfo.GetUnicodeCategory(c2) == UnicodeCategory.NonSpacingMark);
        }

        /// <summary>
        /// Flags a description as special when it has any character outside letters, digits,
        /// underscore, space, apostrophe and hyphen, or has an OtherLetter or diacritic character.
        /// The result is also stored in the IsUnicodeSpecialString field. For an empty string, the
        /// loop is skipped and the field's earlier value is returned.
        /// </summary>
        public bool IsSpecialCharacter(string hostDes)
        {
            bool isSpecialStringWithNoUnicodeCategoryMatch = false;

            const string unicodePattern = @"^[a-zA-Z0-9_ '-]+$";

            Regex unicodeRegex = new Regex(unicodePattern);

            if (!unicodeRegex.IsMatch(hostDes))
            {
                isSpecialStringWithNoUnicodeCategoryMatch = true;
            }

            foreach (char c in hostDes.ToCharArray())
            {
                if (Char.GetUnicodeCategory(c) == UnicodeCategory.OtherLetter | isSpecialStringWithNoUnicodeCategoryMatch | IsLetterWithDiacritics(c))
                {
                    IsUnicodeSpecialString = true;
                    break;
                }
                else
                {
                    IsUnicodeSpecialString = false;
                }
            }
            return IsUnicodeSpecialString;
        }

        #region PerformanceViewerBroadCast

        /// <summary>
        /// Handles codec host websocket JSON whose msg field holds "command?payload". The payload
        /// is converted by GetPerformanceViewerStringToJson before the switch. Most cases first
        /// stop and clear the codec response wait timer. passSessionId and codecViewerExit leave
        /// that timer running. Commands with no case are ignored after logging.
        /// </summary>
        private void MessageRecievedFromWebSocket(string msgReceived)
        {
            try
            {
                PerformanceHostWebsocketJson performanceHostWebsocketJson =
                            Newtonsoft.Json.JsonConvert.DeserializeObject<PerformanceHostWebsocketJson>(msgReceived);

                if (performanceHostWebsocketJson != null && !string.IsNullOrEmpty(performanceHostWebsocketJson.msg))
                {
                    string command = string.Empty;
                    string message = string.Empty;
                    // Split always yields at least one element for a non-null string. A message
                    // without '?' gives an empty payload. Only the first two parts are used, so
                    // any text after a second '?' is dropped.
                    string[] s1 = performanceHostWebsocketJson.msg.Split('?');

                    if (s1.Length > 0)
                        command = s1[0];

                    if (s1.Length > 1)
                        message = s1[1];

                    string response = GetPerformanceViewerStringToJson(message);

                    Log.WriteErrorLog("Message Received From CodecHost : " + performanceHostWebsocketJson.msg);

                    switch (command)
                    {
                        case START_VIEWER:
                            {
                                CodecEngineResponseWaitTimer?.Stop();
                                CodecEngineResponseWaitTimer = null;
                                // The animation window is hidden only when the pipe connection
                                // flag was already true before this message. Both flags are then
                                // set to true before the viewer starts.
                                if (App.IsPerformancePipeConnectionSuccess)
                                {
                                    Application.Current.Dispatcher.Invoke(() =>
                                    {
                                        objAnimationWindow.Hide();
                                    });
                                }
                                App.IsPerformancePipeConnectionSuccess = true;
                                IsDeepIntPerfConnectionSuccess = true;
                                StartCodecEngineViewer(performanceHostWebsocketJson, response);
                                break;
                            }
                        case "authenticateHostResponse":
                            {
                                CodecEngineResponseWaitTimer?.Stop();
                                CodecEngineResponseWaitTimer = null;
                                ParsePerformanceHostAuthenticationFailed(performanceHostWebsocketJson, response);
                                break;
                            }
                        case "requestPermissionNeeded":
                            {
                                CodecEngineResponseWaitTimer?.Stop();
                                CodecEngineResponseWaitTimer = null;
                                ParsePerformanceHostRequestPermissionNeeded(response);
                                break;
                            }
                        case "startChatClient":
                            {
                                CodecEngineResponseWaitTimer?.Stop();
                                CodecEngineResponseWaitTimer = null;
                                ParsePerformanceHostStartChatDetails(performanceHostWebsocketJson, response);
                                break;
                            }
                        // These three failure replies share one path, which re-runs
                        // InitializeRPCOpener with true.
                        case "hostNotReady":
                        case "invalidToken":
                        case "brokerNotReady":
                            {
                                CodecEngineResponseWaitTimer?.Stop();
                                CodecEngineResponseWaitTimer = null;
                                InitializeRPCOpener(true);
                                break;
                            }
                        case ("passSessionId"):
                            {
                                ParsePerformanceHostSessionDetails(response);
                                break;
                            }
                        case "codecViewerExit":
                            {
                                CloseLauncherOnViewerClose();
                                break;
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E@MessageRecievedFromWebSocket: " + ex.Message);
            }
        }

        /// <summary>
        /// Reads the session ID from the payload and, when it is non-empty, writes it to
        /// RPCSettings.ini under FTSessionID for the host's macId. It then sends the ID to the
        /// codec engine over the pipe, along with this machine's ID from GetMACAddress and the host
        /// user name as topic.
        /// </summary>
        private void ParsePerformanceHostSessionDetails(string json)
        {
            PerformanceSessionIDMsgDetails? sessionIdObj = Newtonsoft.Json.JsonConvert.DeserializeObject<PerformanceSessionIDMsgDetails>(json);

            string sessionID = sessionIdObj.sessionId;
            string machineId = GetMACAddress("");

            if (!string.IsNullOrEmpty(sessionID))
            {
                IniFile ini = new IniFile("RPCSettings.ini");
                ini.Write("FTSessionID", sessionID, objHostDetails.macId);
                SendPipeDataToCodecEngine(CalvaBexPerformanceGeneralCommands.SessionId, sessionID, machineId, objHostDetails.username);
            }
        }

        /// <summary>
        /// Finds the session for the current host macId and the given user topic while holding the
        /// list lock. The write itself happens outside the lock. The frame is the command's numeric
        /// value, then "|", then the message; for example, an enum value of 5 gives "5|" followed
        /// by the text. Encoding.ASCII replaces non-ASCII characters with '?'. Nothing is written
        /// when the pipe is missing or disconnected; that case is only logged.
        /// </summary>
        private void SendPipeDataToCodecEngine(CalvaBexPerformanceGeneralCommands command, string msg, string machineID, string userTopic)
        {
            try
            {
                NamedPipeServerStream? namedPipeServerStream;
                lock (_lockSessionDetailsObject)
                {
                    namedPipeServerStream = PerformanceViewerSessionDetailsList?.FirstOrDefault(x => x.MachineID == objHostDetails.macId && x.UserTopic == userTopic)?.NamedPipeServer;
                }

                string pipeResponse = (double)command + "|" + msg;
                if (namedPipeServerStream != null && namedPipeServerStream.IsConnected)
                {
                    byte[] data = Encoding.ASCII.GetBytes(pipeResponse);
                    namedPipeServerStream.Write(data, 0, data.Length);
                    Log.WriteErrorLog("Message send to " + namedPipeServerStream.GetImpersonationUserName() + " pipe: " + pipeResponse);
                }
                else
                {
                    Log.WriteErrorLog("Pipe Object is null or not connected @ SendPipeDataToCodecEngine msg : " + pipeResponse);
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ SendPipeDataToCodecEngine : " + ex.ToString());
            }
        }

        /// <summary>
        /// Records a launched codec engine for the current host and user, with its process, proxy
        /// URL, policy ID and file-transfer flag. The list is created on first use. Entries are
        /// never merged, so a repeat launch adds another entry, and FirstOrDefault lookups return
        /// the older one.
        /// </summary>
        private void AddCodeEngineConnectionDetailsOnSuccess(string url, Process viewerProcess, PerformanceHostDeatils objCodecResponse)
        {
            try
            {
                lock (_lockSessionDetailsObject)
                {
                    CodeEngineConnectionDetails codeEngine = new CodeEngineConnectionDetails
                    {
                        MachineID = objHostDetails.macId,
                        UserTopic = objHostDetails.username,
                        ConnectionState = PerformanceHostConnectionState.CodecEngineLaunched,
                        ProccessID = viewerProcess.Id,
                        IsConnected = true,
                        ProxyServer = url,
                        ViewerProcess = viewerProcess,
                        PolicyUniqueId = objCodecResponse.policyUniqueId,
                        EnableFT = objCodecResponse.enableFT
                    };
                    if (PerformanceViewerSessionDetailsList == null)
                    {
                        PerformanceViewerSessionDetailsList = new List<CodeEngineConnectionDetails>();
                    }
                    PerformanceViewerSessionDetailsList.Add(codeEngine);
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Ex @ AddCodeEngineConnectionDetailsOnSuccess" + ex.ToString());
            }
        }

        /// <summary>
        /// Attaches the pipe to every entry with the current host macId, whatever its user topic.
        /// It does nothing when the list has not been created yet.
        /// </summary>
        private void UpdateCodeEnginePipeDetails(NamedPipeServerStream pipeServerStream)
        {
            try
            {
                lock (_lockSessionDetailsObject)
                {
                    var OnClickCodecList = PerformanceViewerSessionDetailsList;
                    if (OnClickCodecList == null)
                    {
                        return;
                    }
                    OnClickCodecList.Where(x => x.MachineID == objHostDetails.macId).ToList().ForEach(y => { y.NamedPipeServer = pipeServerStream; });
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Ex @ UpdateCodeEnginePipeDetails" + ex.ToString());
            }
        }

        /// <summary>
        /// Matches on machine ID alone and returns the first entry, or null when the list is empty
        /// or missing.
        /// </summary>
        private CodeEngineConnectionDetails? GetCodeEngineConnectionDetailsFromList(string hostMachineID)
        {
            lock (_lockSessionDetailsObject)
            {
                return PerformanceViewerSessionDetailsList?.FirstOrDefault(x => x.MachineID == hostMachineID);
            }
        }

        /// <summary>
        /// Under the list lock, stops the response timer without clearing it. It then removes and
        /// shuts down every entry for the current host and user. ToList takes a copy first, so
        /// removing from PerformanceViewerSessionDetailsList does not disturb the foreach. Closing
        /// the pipes and killing the processes both happen while the lock is held.
        /// </summary>
        private void StopCodecEnginePipeConnectionAndRemoveFromList()
        {
            try
            {
                lock (_lockSessionDetailsObject)
                {
                    CodecEngineResponseWaitTimer?.Stop();
                    var codecCodecs = PerformanceViewerSessionDetailsList?.Where(x => x.MachineID == objHostDetails.macId && x.UserTopic == objHostDetails.username).ToList();
                    if (codecCodecs == null)
                    {
                        codecCodecs = new List<CodeEngineConnectionDetails>();
                    }
                    foreach (var codec in codecCodecs)
                    {
                        PerformanceViewerSessionDetailsList.Remove(codec);
                        StopCodecEnginePipeConnection(codec);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Ex @ StopCodecEnginePipeConnectionAndRemoveFromList" + ex.ToString());
            }
        }

        /// <summary>
        /// Closes and disposes the pipe and clears the reference, then kills the viewer process.
        /// Each step has its own catch, so a pipe failure does not stop the kill. The ViewerProcess
        /// reference is left set.
        /// </summary>
        private void StopCodecEnginePipeConnection(CodeEngineConnectionDetails codecEngine)
        {
            if (codecEngine.NamedPipeServer != null)
            {
                try
                {
                    codecEngine.NamedPipeServer.Close();
                    codecEngine.NamedPipeServer.Dispose();
                    codecEngine.NamedPipeServer = null;
                }
                catch (Exception e) { }
            }
            if (codecEngine.ViewerProcess != null)
            {
                try
                {
                    codecEngine.ViewerProcess.Kill();
                }
                catch (Exception e) { }
            }
        }

        #endregion PerformanceViewerBroadCast
    }
}
