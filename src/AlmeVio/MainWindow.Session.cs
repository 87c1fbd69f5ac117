using CalvaBexAppLauncher;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Web;
using System.Windows;
using Microsoft.Win32;

namespace AlmeVio
{
    /// <summary>
    /// The start of a session and the members that the other MainWindow parts share.
    /// </summary>
    public partial class MainWindow
    {
        private bool IsConnectToCoreViewerPipe;
        private readonly object _lockSessionDetailsObject = new object();
        private string UserTimeZoneOffSet = string.Empty;
        private string Setupname = string.Empty;
        private string DownloadURL = string.Empty;
        private string OpenerDownloadUrl = string.Empty;

        private readonly ConcurrentDictionary<Tuple<string, ResponseFromHostMessageTo>, Timer> ConnectionTimersDic = new ConcurrentDictionary<Tuple<string, ResponseFromHostMessageTo>, Timer>();
        private readonly Dictionary<string, ResponseFromHostMessageTo> HostStateOperationToResponseMap = new Dictionary<string, ResponseFromHostMessageTo>
        {
            { PredefinedElements.RPC_HOST_STATE_OP_FT, ResponseFromHostMessageTo.FileTransfer },
            { PredefinedElements.RPC_HOST_STATE_OP_WHITEBOARD, ResponseFromHostMessageTo.WhiteBoard },
            { PredefinedElements.RPC_HOST_STATE_OP_CHAT, ResponseFromHostMessageTo.Chat },
            { PredefinedElements.RPC_HOST_STATE_OP_SCH_CONNECTION, ResponseFromHostMessageTo.SchedulerConnection }
        };

        private readonly ConcurrentDictionary<string, WhiteBoardToolBox> NewWhiteBoardPopupDict = new ConcurrentDictionary<string, WhiteBoardToolBox>();
        private readonly ConcurrentDictionary<string, WhiteBoardToolbar> WhiteBoardToolBarPopupDict = new ConcurrentDictionary<string, WhiteBoardToolbar>();
        private readonly Dictionary<string, RPCMessageBox> msgboxChatErrorDictionary = new Dictionary<string, RPCMessageBox>();
        private readonly Dictionary<string, RPCMessageBox> msgboxWhiteBoardErrorDictionary = new Dictionary<string, RPCMessageBox>();
        private readonly Dictionary<string, RPCMessageBox> msgboxFileTransferErrorDictionary = new Dictionary<string, RPCMessageBox>();
        private readonly Dictionary<string, RPCMessageBox> msgboxFTDisableDictionary = new Dictionary<string, RPCMessageBox>();

        public MainWindow()
        {
            InitializeComponent();
            if (App.CmdLineArgs?.status != "200")
            {
                Log.WriteErrorLog("MainWindow : no host to connect to, exit");
                Environment.Exit(0);
            }

            objHostDetails = GetHostDetails(App.CmdLineArgs);
            objAnimationWindow = new AnimationWindow { objWindow = this };
            IsConnectToCoreViewerPipe = CheckForConnectToCoreViewerPipe();
            CreatePerformanceViewerSettingsJsonFile();
            SyncJsonAndXmlCredentials();
            objAnimationWindow.Show();

            Thread startThread = new Thread(() =>
            {
                if (ValidateSchedulerAllowConnection())
                {
                    InitializeConnection();
                }
            });
            startThread.SetApartmentState(ApartmentState.STA);
            startThread.Start();
        }

        /// <summary>
        /// The host's details, with the values that the launch URL carries in Base64 decoded.
        /// </summary>
        internal static HostDetailsMessage GetHostDetails(CommadLineArgs args)
        {
            return new HostDetailsMessage
            {
                macId = Base64Decode(args.macId),
                username = Base64Decode(args.username),
                ownerTopicId = Base64Decode(args.ownerTopicId),
                hostDesc = HttpUtility.UrlDecode(args.hostDesc ?? string.Empty),
                brokerServer = Base64Decode(args.brokerServer),
                hostIp = Base64Decode(args.hostIp),
                host_publicip = Base64Decode(args.host_publicip),
                hostVersion = Base64Decode(args.hostVersion),
                hostOSVersion = Base64Decode(args.hostOSVersion),
                host_os = args.host_os ?? string.Empty,
                proxy = Base64Decode(args.proxy),
                viewerAccessToken = args.viewerAccessToken,
                webLoginUser = args.webLoginUser,
                flag12 = Base64Decode(args.flag12)
            };
        }

        /// <summary>
        /// Connects through the codec engine where the host supports it, else through the classic viewer.
        /// </summary>
        private void InitializeConnection()
        {
            if (CheckForPerformanceHostSupport())
            {
                InitializePerformanceViewer();
            }
            else
            {
                InitializeRPCOpener();
            }
        }

        private bool CheckForPerformanceHostSupport()
        {
            int.TryParse(App.CmdLineArgs.host_os, out int hostOS);
            int.TryParse(objHostDetails.hostVersion.Replace(".", ""), out int hostVersion);
            return VersionCheckForServicePerformanceMsgToSupport(hostOS, hostVersion);
        }

        /// <summary>
        /// Starts RPCCoreViewer.exe from the install folder; App keeps the process to end it on cancel.
        /// </summary>
        private void LauchRPCCoreViewer(string args)
        {
            try
            {
                App.viewerProcess = Process.Start(new ProcessStartInfo(Path.Combine(App.RPCInstallationPath, "RPCCoreViewer.exe"), args));
                App.bLaunchedClassicCoreViewer = true;
                Log.WriteErrorLog("RPCCoreViewer launched with pid : " + App.viewerProcess.Id);
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ LauchRPCCoreViewer : " + ex.ToString());
            }
        }

        public static string Base64Decode(string base64EncodedData)
        {
            return App.Base64Decode(base64EncodedData);
        }

        private static string GetMACAddress(string prevMACID)
        {
            return App.GetMACAddress(prevMACID);
        }

        private static string ConvertFromBase64(string machineName, string flag5)
        {
            return ZaldaRio.Utilities.ConvertFromBase64(machineName, flag5);
        }

        private static bool ExecuteURL(string url, ref string result, string postData)
        {
            return App.ExecuteURL(url, ref result, postData);
        }

        private static bool IsWindows10()
        {
            return Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentMajorVersionNumber", 0) is int major && major >= 10;
        }

        /// <summary>
        /// A schedule time ("HH:mm" or "HH:mm:ss") given at the user's UTC offset ("+05:30"), as
        /// the same time of day in the local time zone.
        /// </summary>
        private string GetLocalSchedulerTime(string schedulerTime, string userOffset, TimeZoneInfo localTimeZone)
        {
            try
            {
                TimeSpan time = TimeSpan.Parse(schedulerTime, CultureInfo.InvariantCulture);
                TimeSpan offset = string.IsNullOrEmpty(userOffset) ? TimeSpan.Zero : TimeSpan.Parse(userOffset.TrimStart('+'), CultureInfo.InvariantCulture);
                DateTimeOffset userTime = new DateTimeOffset(DateTime.SpecifyKind(DateTime.Today.Add(time), DateTimeKind.Unspecified), offset);
                DateTimeOffset localTime = TimeZoneInfo.ConvertTime(userTime, localTimeZone ?? TimeZoneInfo.Local);
                return localTime.ToString(schedulerTime.Length > 5 ? "HH:mm:ss" : "HH:mm", CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ GetLocalSchedulerTime : " + ex.ToString());
            }
            return schedulerTime;
        }
    }
}
