/*
 * Shows a small always-on-top window that says the app is connecting to a host, and tears the
 * whole session down when the window is closed. Closing runs Window_Closed, which hides the
 * window, flushes the dispatcher and calls CloseWhenCoreviewerClosed. That method cancels the
 * performance connection through objWindow, kills the codec and viewer processes, sends an end
 * message over a WebSocket through CancelMessageTo, and then exits the process. Values read from
 * App such as user, machine id and broker are Base64 strings, which pass through Base64Decode
 * first.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using ZaldaRio;
using ZaldaRio.Properties;

namespace AlmeVio
{
    /// <summary>
    /// Interaction logic for AnimationWindow.xaml
    /// </summary>
    public partial class AnimationWindow : Window
    {
        /// <summary>
        /// Must be set before the window closes, because CloseWhenCoreviewerClosed dereferences it.
        /// If it is null, the exception is caught and logged, and the rest of the teardown still
        /// runs.
        /// </summary>
        public MainWindow objWindow;
        /// <summary>
        /// Lets Refresh queue an empty callback on the dispatcher.
        /// </summary>
        private delegate void NOArgDelegate();

        [DllImport("user32")]
        public static extern void mouse_event(uint dwFlags, uint dx, uint dy, uint cButtons, uint dwExtraInfo);

        /// <summary>
        /// These flag values go in the dwFlags argument of mouse_event; a down followed by an up
        /// makes one left click.
        /// </summary>
        private const int MOUSEEVENTF_LEFTDOWN = 0x02;
        private const int MOUSEEVENTF_LEFTUP = 0x04;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern void keybd_event(byte bVk, byte bScan, int dwFlags, int dwExtraInfo);

        [DllImport("User32.dll")]
        public static extern void SetCursorPos(uint x, uint y);

        public AnimationWindow()
        {
            InitializeComponent();
            this.Topmost = true;
            string HostDesc = App.HostDescription;
            this.Activate();
            // An empty host description falls back to a fixed label.
            if (HostDesc.Length == 0)
            {
                HostDesc = "Desktop Viewer";
            }
            // Longer names are cut to 12 characters plus "..." and the full name moves to the
            // tooltip. For example, a 20-character name becomes 15 characters, and a 14-character
            // name is left as it is.
            if (HostDesc.Length > 14)
            {
                this.TextContent.ToolTip = "Connecting to " + HostDesc;
                HostDesc = HostDesc.Substring(0, 12);
                HostDesc = HostDesc + "...";
            }
            this.TextContent.Text = strings.String_ConnectingTo + " " + HostDesc;
        }

        /// <summary>
        /// A synchronous Invoke at ApplicationIdle returns only after the dispatcher has done all
        /// higher-priority work, including rendering. Changes made just before the call, such as
        /// Hide, are therefore on screen when it returns.
        /// </summary>
        public static void Refresh(DependencyObject obj)
        {
            obj.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle, new NOArgDelegate(delegate { }));
        }

        /// <summary>
        /// Returns an empty string for null or malformed Base64 instead of throwing. Callers then
        /// build URLs and messages with empty values.
        /// </summary>
        public string Base64Decode(string base64EncodedData)
        {
            try
            {
                var base64EncodedBytes = Convert.FromBase64String(base64EncodedData);
                return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
            }
            catch (Exception )
            {
            }
            return string.Empty;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// DragMove throws when the left button is not actually down; that exception is ignored.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.ChangedButton == MouseButton.Left)
                    DragMove();
            }
            catch (Exception)
            { }
        }

        private void Window_Closed(object sender, EventArgs e)
        {

            try
            {
                Log.WriteErrorLog("AnimationWindow - Cancel or Close clicked");
                // The window is hidden and rendered away before the blocking teardown starts, so
                // it does not linger while processes are killed.
                System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    Hide();
                    Refresh(this);
                })); 
                CloseWhenCoreviewerClosed();
            }
            catch (Exception exp)
            {
                Log.WriteErrorLog(exp.Message);
            }
        }

        /// <summary>
        /// Two separate try blocks keep a failure in the performance-host cleanup from skipping the
        /// viewer cleanup. The finally block ends the process with exit code 0 on every path.
        /// </summary>
        public void CloseWhenCoreviewerClosed()
        {
            try
            {
                Log.WriteErrorLog("PerformanceConnection Cannecl MessageTo");
                objWindow.CancelConnectionToPerformanceHost();
                // The timer is stopped and released before the codec process is killed.
                objWindow.CodecEngineResponseWaitTimer?.Stop();
                objWindow.CodecEngineResponseWaitTimer = null;
                if (objWindow.CodecProcess != null)
                {
                    objWindow.CodecProcess.Kill();
                }
                // The pipe cancel is attempted only after a successful pipe connection, and it
                // uses the decoded machine id.
                if (App.IsPerformancePipeConnectionSuccess)
                {
                    App.pipeClient?.CancelConnection(Base64Decode(App.MachineId));

                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ PerformanceConnection Cancel : " + ex.ToString());
            }

            try
            {
                Log.WriteErrorLog("ClassicCoreViewer CancelMessageTo.");
                // The end message is sent while the viewer process is still running, before it is
                // killed.
                CancelMessageTo();
                if (App.viewerProcess != null)
                {
                    Log.WriteErrorLog("Classic CoreViewer killed pid=" + App.viewerProcess.Id);
                    App.viewerProcess.Kill();
                }
                else
                    Log.WriteErrorLog("App.viewerProcess in null = " + App.viewerProcess);
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ Classic CoreViewer kill" + ex.ToString());
            }
            finally
            {
                Log.WriteErrorLog("Environment.Exit called");
                Environment.Exit(0);
                System.Windows.Application.Current.Shutdown();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Converts the window's top-left corner to screen pixels, then moves the cursor and
            // clicks 5 pixels inside it. For example, a window at (300,200) is clicked at
            // (305,205).
            Point relativePoint = this.PointToScreen(new Point(0, 0));
            SetCursorPos((uint)(relativePoint.X + 5), (uint)(relativePoint.Y + 5));
            mouse_event(MOUSEEVENTF_LEFTDOWN, (uint)(relativePoint.X + 5), (uint)(relativePoint.Y + 5), 0, 0);
            mouse_event(MOUSEEVENTF_LEFTUP, (uint)(relativePoint.X + 5), (uint)(relativePoint.Y + 5), 0, 0);
        }

        public void CancelMessageTo()
        {
            try
            {
                string strLaunchParams = string.Empty;
                string proxyip = string.Empty;
                string proxyport = string.Empty;
                string username = string.Empty;
                string password = string.Empty;
                string proxyConnectionString = string.Empty;
                string socketUrl = string.Empty;

                IniFile iniFile = new IniFile("RPCSettings.ini");
                string proxySettingExist = iniFile.Read("proxytype", "Proxy Settings");
                // A proxy is used only when proxytype is "1" or "2"; otherwise empty proxy values
                // go to the WebSocket client.
                if (proxySettingExist == "1" || proxySettingExist == "2")
                {
                    proxyip = iniFile.Read("proxyip", "Proxy Settings");
                    proxyport = iniFile.Read("proxyport", "Proxy Settings");
                    username = iniFile.Read("username", "Proxy Settings");
                    password = iniFile.Read("password", "Proxy Settings");
                    if (proxyip != null && proxyip != string.Empty)
                    {
                        proxyConnectionString = "http://" + proxyip + ":" + proxyport;
                    }
                }
                string brokerServer = Base64Decode(App.BrokerServer);
                // This compares the still-encoded strings. When the user is the owner, or no owner
                // is set, the URL names the user. Otherwise it names the owner and passes the user
                // as token_owner.
                if ((App.username).Equals(App.OwnerTopicId) || string.IsNullOrEmpty(App.OwnerTopicId))
                {
                    socketUrl = "wss://" + brokerServer + "/proxy/remotehosts?username=" + System.Web.HttpUtility.UrlEncode(Base64Decode(App.username)) + "&machine_id=" + App.GetMACAddress("") + "&action=connect&token=" + System.Web.HttpUtility.UrlEncode(App.ViewerToken);
                }
                else
                {
                    socketUrl = "wss://" + brokerServer + "/proxy/remotehosts?username=" + System.Web.HttpUtility.UrlEncode(Base64Decode(App.OwnerTopicId)) + "&machine_id=" + App.GetMACAddress("") + "&action=connect&token_owner=" + System.Web.HttpUtility.UrlEncode(Base64Decode(App.username)) + "&action=connect&token=" + System.Web.HttpUtility.UrlEncode(App.ViewerToken);
                }
                WebSocketClient.RPCWebSocketClient broadcast = new WebSocketClient.RPCWebSocketClient(socketUrl, proxyConnectionString, username, password);

                // The placeholders are replaced with String.Replace rather than string.Format,
                // because the JSON braces would make Format throw. Each value is JSON-escaped
                // before insertion.
                strLaunchParams = "{\"message_type\":\"MESSAGE_TO\",\"to_machine_id\":\"{3}\",\"to_username\":\"{2}\",\"message_details\":{\"type\":\"EndInsession\",\"hostdesc\":\"{0}\",\"computerName\":\"{1}\"}}";
                strLaunchParams = strLaunchParams.Replace("{2}", MainWindow.JsonEscape(Base64Decode(App.username)));
                strLaunchParams = strLaunchParams.Replace("{3}", MainWindow.JsonEscape(Base64Decode(App.MachineId)));
                strLaunchParams = strLaunchParams.Replace("{0}", MainWindow.JsonEscape(App.HostDescription));
                strLaunchParams = strLaunchParams.Replace("{1}", MainWindow.JsonEscape(Environment.MachineName));
                Log.WriteErrorLog("Broadcast message " + strLaunchParams);
                // Any failure in building or sending the message is only logged, so the caller
                // goes on to kill the viewer.
                broadcast.SendData(strLaunchParams);
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Cancel message exception: " + ex.ToString());
            }
        }
    }
}
