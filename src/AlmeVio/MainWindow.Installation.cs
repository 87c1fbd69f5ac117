/*
 * Downloads, silently installs and registers the desktop viewer and its launcher, and declares the
 * JSON and Win32 interop types the window uses. StartDownloadViewerSetup saves a setup to the temp
 * folder; its completion handler retries once through BackupForDownload, then hands over to
 * callOnDownloadComplete and InstallCalvaBex. InstallCalvaBex runs the setup, confirms the install
 * through the registry, launches the viewer on the UI thread unless a blocking case applies, may
 * register the URL protocol, and then downloads the launcher, whose completion ends the process.
 * The download address fields, IsBackupDownloadTried and several App static values carry state
 * between these steps, and most failures log and call Environment.Exit(0). PopulateFlag12Value
 * separately turns a Base64 JSON argument into per-machine INI flags.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Net;
using System.Security.Cryptography;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Threading;
using System.Threading;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Management;
using System.ComponentModel;
using System.Text;
using System.ServiceProcess;
using System.Web;
using WebSocketSharp;

using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

using System.Windows.Controls;
using Forms = System.Windows.Forms;
using System.Security.AccessControl;
using System.Web.Script.Serialization;
using Newtonsoft.Json;
using CalvaBexAppLauncher;


namespace AlmeVio
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Public static, so one value is shared by every MainWindow instance and by any class that
        /// reads it.
        /// </summary>
        public static bool IsUnicodeSpecialString = false;
        /// <summary>
        /// Static lock object, so any code that locks on it is serialized across all MainWindow
        /// instances, not just one window.
        /// </summary>
        private static object _lockObjectFTLaunch = new object();
        /// <summary>
        /// Readonly static lock object; like the one above, it is shared by the whole class rather
        /// than owned by a single window.
        /// </summary>
        private static readonly object _lockSessionTimerObject = new object();
        /// <summary>
        /// Credential strings start empty and are public static, so any code in the process can
        /// read or replace them.
        /// </summary>
        public static string PKUsername = string.Empty;
        public static string PKPassword = string.Empty;
        /// <summary>
        /// Set by Client_DownloadFileCompleted on the first failed setup download and never reset
        /// here, so each window gets exactly one fallback attempt.
        /// </summary>
        private bool IsBackupDownloadTried = false;

        /// <summary>
        /// Snake_case property names match the JSON keys, so Newtonsoft.Json binds them by name
        /// without attributes; a key missing from the payload leaves false or 0.
        /// </summary>
        public class ResourceSettings
        {
            public bool connection_pool { get; set; }

            public bool exclusive_access { get; set; }

            public bool schedule_connection_pool { get; set; }

            public bool concurent_access { get; set; }

            public bool allow_access_loggedin_user { get; set; }

            public int allow_access_loggedin_user_timeout_minutes { get; set; }

            public bool bhs_bri_insession { get; set; }

            public bool logout_user_ondisconnect { get; set; }

            public int logout_user_ondisconnect_timeout_minutes { get; set; }

            public bool lock_screen_user_logout { get; set; }

            public int lock_screen_user_logout_timeout_minutes { get; set; }



            /// <summary>
            /// Like the other bools, this stays false whenever the payload leaves the key out.
            /// </summary>
            public bool resource_status { get; set; }        
        }

        /// <summary>
        /// Repeats several ResourceSettings switches at schedule level, so a payload can set the
        /// same option per resource and per schedule.
        /// </summary>
        public class SchedulerSettings
        {

            public bool session_disconnect_on_schedule_end { get; set; }

            public int notify_user_before_session_end_minutes { get; set; }

            public bool schedule_connection_pool { get; set; }

            public bool concurent_access { get; set; }

            public bool allow_access_loggedin_user { get; set; }

            public int allow_access_loggedin_user_timeout_minutes { get; set; }

        
            public bool bhs_bri_insession { get; set; }

        
            public bool logout_user_ondisconnect { get; set; }

        
            public int logout_user_ondisconnect_timeout_minutes { get; set; }

        
            public bool lock_screen_user_logout { get; set; }

        
            public int lock_screen_user_logout_timeout_minutes { get; set; }

            public bool schedule_status { get; set; }    

    }

        /// <summary>
        /// The offset and every id are kept as strings, so no numeric parsing happens while the
        /// JSON is being bound.
        /// </summary>
        public class Usertimezone
        {
            public string offset { get; set; }

            public string user_timezone_id { get; set; }

            public string timezone_id { get; set; }

            public string region_name { get; set; }

            public string time_zone { get; set; }

            public string region_code { get; set; }
        }

        /// <summary>
        /// Pairs one resource with one schedule; dates and times stay strings, so any parsing or
        /// time-zone conversion must happen wherever these values are read.
        /// </summary>
        public class ResourceSchedulerGroup
        {
            public string resource_unique_id { get; set; }

            public string resource_name { get; set; }

            public ResourceSettings resource_settings { get; set; }

            public string scheduler_unique_id { get; set; }

            public string scheduler_name { get; set; }

            public string start_date { get; set; }

            public string end_date { get; set; }

            public string scheduled_start_time { get; set; }

            public string scheduled_end_time { get; set; }

            public string scheduled_start_time_local { get; set; }

            public string scheduled_end_time_local { get; set; }

            public SchedulerSettings scheduler_settings { get; set; }
        }

        /// <summary>
        /// Envelope of the scheduler reply: a status text, a numeric code and an array of messages.
        /// </summary>
        public class SchedulerResourceResponse
        {
            public string status { get; set; }

            public int code { get; set; }

            public SchedulerResourceMessage[] message { get; set; }
        }

        /// <summary>
        /// Each message bundles the schedule and both settings objects together with the user's
        /// time zone for one resource.
        /// </summary>
        public class SchedulerResourceMessage
        {

            /// <summary>
            /// Typed as object so the JSON value can be a string, a number or a nested value; the
            /// deserializer decides the runtime type.
            /// </summary>
            public object token { get; set; }


            public object proxy_topic { get; set; }

        
            public object resource_unique_id { get; set; }

          
            public object schedule_unique_id { get; set; }


            public ScheduleInfo scheduleInfo { get; set; }

            public ResourceSettings resourceSetting { get; set; }

            public SchedulerSettings scheduleSetting { get; set; }

            public Usertimezone userTimeZone { get; set; }
        }


        /// <summary>
        /// Date fields are strings, except scheduled_date, which is a long; schedule_selected_days
        /// holds the chosen days as strings.
        /// </summary>
        public class ScheduleInfo
        {
            public string scheduler_unique_id { get; set; }

            public string scheduler_name { get; set; }    


            public string scheduler_description { get; set; }


            public string created_date { get; set; }

        
            public string modified_date { get; set; }

        
            public bool schedule_status { get; set; }

        
            public int schedule_type_id { get; set; }

        
            public string start_date { get; set; }

        
            public string end_date { get; set; }

        
            /// <summary>
            /// The only numeric date field, so its JSON value must be a number or a numeric string
            /// that fits in a long.
            /// </summary>
            public long scheduled_date { get; set; }

        
            public string scheduled_end_date { get; set; }

        
            public string scheduled_start_time { get; set; }

        
            public string scheduled_end_time { get; set; }

        
            public string scheduled_time_zone { get; set; }

        
            public string scheduled_utc_start_time { get; set; }

        
            public string scheduled_utc_end_time { get; set; }

        
            public string schedule_region_name { get; set; }

        
            public string processed_start_date { get; set; }

        
            public string processed_end_date { get; set; }
        
            public int scheduler_timezone_id { get; set; }

            public string[] schedule_selected_days { get; set; }

            public string resource_unique_id { get; set; }
        }

        /// <summary>
        /// Eight ushort fields, 16 bytes in all, in the field order of the Win32 SYSTEMTIME; C#
        /// structs are sequential by default, so it can be nested inside TIME_ZONE_INFORMATION.
        /// </summary>
        public struct SYSTEMTIME
        {
            public ushort Year;
            public ushort Month;
            public ushort DayOfWeek;
            public ushort Day;
            public ushort Hour;
            public ushort Minute;
            public ushort Second;
            public ushort Milliseconds;
        }

        /// <summary>
        /// Win32 layout: 4 + 64 + 16 + 4 + 64 + 16 + 4 = 172 bytes. Bias is in minutes, with UTC
        /// equal to local time plus Bias, and the SYSTEMTIME fields mark when standard and daylight
        /// time begin.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct TIME_ZONE_INFORMATION
        {
            public int Bias;
            /// <summary>
            /// ByValTStr with SizeConst 32 and a Unicode charset marshals a fixed 32-character
            /// buffer that includes the terminator, so at most 31 characters of the name survive.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string StandardName;
            public SYSTEMTIME StandardDate;
            public int StandardBias;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string DaylightName;
            public SYSTEMTIME DaylightDate;
            public int DaylightBias;
        }

        /// <summary>
        /// Registers the launcher's URL scheme under HKEY_CLASSES_ROOT, so the shell starts the
        /// located executable with the full URL as its argument; every failure is logged and
        /// swallowed.
        /// </summary>
        private void CreateCustomProtocol()
        {
            try
            {
                Log.WriteErrorLog("CreateCustomProtocol start");
                // Url Protocol entry needs to be added
                RegistryKey key = Registry.ClassesRoot;            
                // Writes the protocol's description and then the empty "URL Protocol" marker,
                // which Windows requires before it treats the key as a URL scheme.
                new ModifyRegistry().Write("", "URL:JALVERA Protocol", key, App.AppLauncherProtocol);                               
                new ModifyRegistry().Write("URL Protocol", "", key, App.AppLauncherProtocol);

                string programFilesx86 = string.Empty;
                string ProgramFiles = string.Empty;
                string ProgramFileslocation = string.Empty;
                string commandLine = string.Empty;
                bool bFileExist = false;
                //command path specification
                programFilesx86 = System.Environment.ExpandEnvironmentVariables("%ProgramFiles(x86)%");
                // On 32-bit Windows the ProgramFiles(x86) variable does not exist, so the string
                // comes back unexpanded; that case falls back to the normal Program Files folder.
                if (string.IsNullOrEmpty(programFilesx86) || programFilesx86.Equals("%ProgramFiles(x86)%"))
                {
                        {
                        // Search order: the primary install folder first, then the viewer folder,
                        // which is tried only when no executable was found in the first.
                        ProgramFiles = System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                        Log.WriteErrorLog("before program files ");
                        Log.WriteErrorLog(ProgramFiles);
                        Log.WriteErrorLog("after program files ");
                        // commandLine is set as soon as a folder exists, even when the file is
                        // absent, so the registry later gets that path; when neither folder exists
                        // it stays an empty string.
                        ProgramFileslocation = ProgramFiles + @"\CalvaBex\";
                        if (Directory.Exists(ProgramFileslocation))
                        {
                            ProgramFileslocation = ProgramFiles + @"\CalvaBex\";
                            commandLine = ProgramFileslocation + "ZaldaRio.exe";

                            if (Directory.Exists(ProgramFileslocation))
                            {
                                commandLine = ProgramFileslocation + "ZaldaRio.exe";
                                if (!File.Exists(commandLine))
                                {
                                    Log.WriteErrorLog("Unable to find application path");
                                }
                                else
                                {
                                    bFileExist = true;
                                }
                            }
                        }

                        // The second folder is checked only while bFileExist is still false, so a
                        // hit in the first folder keeps its path.
                        ProgramFileslocation = ProgramFiles + @"\CalvaBex Viewer\";
                        if(!bFileExist && Directory.Exists(ProgramFileslocation))
                        {
                           commandLine = ProgramFileslocation + "ZaldaRio.exe";
                            if (!File.Exists(commandLine))
                            {
                                Log.WriteErrorLog("Unable to find application path");
                            }
                            else
                            {
                                bFileExist = true;
                            }
                        }
                    }
                }
                else
                {
                 
                        // Same two-folder search as the branch above, run under the 64-bit
                        // system's x86 Program Files folder.
                        ProgramFileslocation = programFilesx86 + @"\CalvaBex\";
                        Log.WriteErrorLog("before program files ");
                        Log.WriteErrorLog(programFilesx86);
                        Log.WriteErrorLog("after program files ");
                        if (Directory.Exists(ProgramFileslocation))
                        {
                            ProgramFileslocation = programFilesx86 + @"\CalvaBex\";
                            commandLine = ProgramFileslocation + "ZaldaRio.exe";

                            if (Directory.Exists(ProgramFileslocation))
                            {
                                commandLine = ProgramFileslocation + "ZaldaRio.exe";
                                if (!File.Exists(commandLine))
                                {
                                    Log.WriteErrorLog("Unable to find application path");
                                }
                                else
                                {
                                    bFileExist = true;
                                }
                            }
                        }

                        // Reached only when the first folder produced no existing file.
                        ProgramFileslocation = programFilesx86 + @"\CalvaBex Viewer\";
                        if (!bFileExist && Directory.Exists(ProgramFileslocation))
                        {
                            commandLine = ProgramFileslocation + "ZaldaRio.exe";
                            if (!File.Exists(commandLine))
                            {
                                Log.WriteErrorLog("Unable to find application path");
                            }
                            else
                            {
                                bFileExist = true;
                            }
                        }
                }
                // The remaining keys are written whatever the search found, so the icon and open
                // command always point at the last value of commandLine.
                new ModifyRegistry().Write("", commandLine, key, App.AppLauncherProtocol + @"\DefaultIcon");
                new ModifyRegistry().Write("", "", key, App.AppLauncherProtocol + @"\Shell");
                new ModifyRegistry().Write("", "", key, App.AppLauncherProtocol + @"\Shell\Open");
                // Quotes both the path and %1, so paths with spaces and the full URL that Windows
                // puts in place of %1 each arrive as one argument.
                new ModifyRegistry().Write("", "\"" + commandLine + "\" \"%1\"", key, App.AppLauncherProtocol + @"\Shell\Open\command");

            }
            catch (Exception e)
            {
                // Exceptions are only logged, so callers carry on as if the protocol had been
                // registered.
                Log.WriteErrorLog("Exception in CreateCustomProtocol " + e.ToString());
            }
        }
              
        /// <summary>
        /// Deletes the whole protocol key tree. Any exception, such as the key not existing or
        /// access being denied, is swallowed, so calling it twice has no visible effect.
        /// </summary>
        private void RemoveCustomProtocol()
        {
            RegistryKey key = Registry.ClassesRoot;            
            try
            {                
                // DeleteSubKeyTree also removes DefaultIcon and the Shell\Open\command subkeys
                // that CreateCustomProtocol wrote.
                key.DeleteSubKeyTree(App.AppLauncherProtocol);             
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Only the exact viewer setup name gets the viewer address; any other name downloads the
        /// other setup but is still saved under Setupname. DownloadURL is kept so that a retry can
        /// reuse it.
        /// </summary>
        public void StartDownloadViewerSetup(string Setupname)
        {                                   
            if (Setupname == "CalvaBexViewer.exe")
            {
                DownloadURL = "https://www.vendor.example/downloads/CalvaBexViewer.exe";
            }
            else
            {
                DownloadURL = "https://www.vendor.example/downloads/CalvaBex.exe";
                
            }
            // The download is asynchronous; progress and completion come back through the two
            // handlers, and the completion handler detaches them on failure.
            WebClient Client = new WebClient();
            Uri Uri = new Uri(DownloadURL);      
            Client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(WebClientDownloadProgressChanged);
            Client.DownloadFileCompleted += new AsyncCompletedEventHandler(Client_DownloadFileCompleted);
            // The target file is the temp folder plus Setupname, the path InstallCalvaBex rebuilds
            // later to find the setup.
            Client.DownloadFileAsync(Uri, Path.Combine(Path.GetTempPath(), Setupname));
        }
        /// <summary>
        /// Completion of the setup download: on the first error it retries once through
        /// BackupForDownload, on a second error it ends the process, and on success it hands over
        /// to callOnDownloadComplete.
        /// </summary>
        private void Client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                // Handlers are detached from the failed client first, so the retry's fresh
                // WebClient is the only one that can report to this handler.
                if (e.Error != null)
                {
                    if (sender is WebClient)
                    {
                        ((WebClient)sender).DownloadFileCompleted -= new AsyncCompletedEventHandler(Client_DownloadFileCompleted);
                        ((WebClient)sender).DownloadProgressChanged -= new DownloadProgressChangedEventHandler(WebClientDownloadProgressChanged);
                    }
                    // A second failure ends the process with exit code 0, so a retry cannot be
                    // followed by another retry.
                    if (IsBackupDownloadTried)
                    {
                        Log.WriteErrorLog("Download failed again [" + e.Error.Message + "]");
                        System.Environment.Exit(0);
                    }
                    // Set before the retry starts, so if the retry also fails this handler sees
                    // the flag and exits.
                    IsBackupDownloadTried = true;
                    BackupForDownload(Setupname, DownloadURL);

                    return;
                }
                // Runs only when e.Error is null; Setupname selects the install branch in
                // callOnDownloadComplete.
                callOnDownloadComplete(Setupname);
            }
            catch (WebException ex)
            {
                Log.WriteErrorLog("WebException in DownloadFile [" + ex.ToString() + "]");
                return;
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception in DownloadFile [" + ex.ToString() + "]");
                                
                return;
            }
            
        }
        /// <summary>
        /// Picks one of two fixed launcher builds by Windows version and downloads it into the
        /// launcher subfolder of App.dataPath; completion goes to
        /// Client_OPenerDownloadFileCompleted, which ends the process.
        /// </summary>
        public void DownloadCalvaBexApplauncher()
        {
            bool bWinVer = false;
            // The Windows 10 check short-circuits the version table, and only such systems and
            // major version 6 select the first build.
            if (IsWindows10())
            {
                bWinVer = true;
            }
            String strOSVersion = string.Empty;
            if (!bWinVer)
            {
                Version vs = Environment.OSVersion.Version;
                // Major 5 keeps bWinVer false and so selects the second build. Example: version
                // 6.1 sets it true and gets the first build, while a major 10 that IsWindows10
                // rejects keeps false.
                if (vs.Major == 5)
                {
                    if (vs.Minor == 0 || vs.Minor == 1)
                    {         
                        strOSVersion = vs.Minor.ToString();
                    }
                    else
                    {
                        strOSVersion = vs.Minor.ToString();
                    }
                    bWinVer = false;
                }
                else if (vs.Major == 6)
                {
                    if (vs.Minor == 0 || vs.Minor == 1 || vs.Minor == 2)
                    {
                        strOSVersion = vs.Minor.ToString();
                    }
                    else
                    {
                        strOSVersion = vs.Minor.ToString();
                    }
                    bWinVer = true;
                }
                else if (vs.Major == 10 && vs.Minor == 0)
                {
                }
                
            }
            else
            {
                bWinVer = true;
            }
            // bWinVer alone decides the address; nothing else in this method changes it.
            if (bWinVer)
            {
                OpenerDownloadUrl = "https://www.vendor.example/downloads/CalvaBexAppLauncher/WOM/45/CalvaBexAppLauncher.exe";
            }
            else
            {
                OpenerDownloadUrl = "https://www.vendor.example/downloads/CalvaBexAppLauncher/WOM/40/CalvaBexAppLauncher.exe";
            }
            WebClient Client = new WebClient();
            Client.DownloadFileCompleted += new AsyncCompletedEventHandler(Client_OPenerDownloadFileCompleted);
            Client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(WebClientOPenerDownloadProgressChanged);
            // The folder is created before the download because DownloadFileAsync does not create
            // missing directories for its target file.
            if (!Directory.Exists(App.dataPath + @"\CalvaBexAppLauncher"))
            {
                Directory.CreateDirectory(App.dataPath + @"\CalvaBexAppLauncher");
            }
            var uri = new Uri(OpenerDownloadUrl);
            // The saved launcher name is the one callOnDownloadComplete sends to its exit branch.
            Client.DownloadFileAsync(uri, App.dataPath + @"\CalvaBexAppLauncher\ZaldaRio.exe");
        }
        /// <summary>
        /// Downloads the launcher from a server endpoint whose osType query value is built from the
        /// Windows version, saving into the same folder and file as DownloadCalvaBexApplauncher and
        /// using the same completion handler.
        /// </summary>
        public void DownloadJALVERAOpenerFromWeb()
        {
            bool bWinVer = false;
            if (IsWindows10())
            {
                bWinVer = true;
            }
            // The base address ends in "osType=", so the OS text built below is appended directly
            // as that query value.
            OpenerDownloadUrl = "https://www.vendor.example/rpcnew/api/opener/setup/download/pull?identifier=YOUR_OPENER_IDENTIFIER&osType=";
            String strOS = "Windows NT";
            String strOSVersion = string.Empty;
            // Example: version 6.1 gives " 6.1", so osType becomes "Windows NT 6.1". A minor
            // version missing from the table, such as 6.4, leaves just "Windows NT".
            if (!bWinVer)
            {
                Version vs = Environment.OSVersion.Version;
                if (vs.Major == 5)
                {
                    if (vs.Minor == 0)
                    {
                        strOSVersion = " 5.0";
                    }
                    else if (vs.Minor == 1)
                    {
                        strOSVersion = " 5.1";
                    }
                    else if (vs.Minor == 2)
                    {
                        strOSVersion = " 5.2";
                    }
                }
                else if (vs.Major == 6)
                {

                    if (vs.Minor == 0)
                    {
                        strOSVersion = " 6.0";
                    }
                    else if (vs.Minor == 1)
                    {
                        strOSVersion = " 6.1";
                    }
                    else if (vs.Minor == 2)
                    {
                        strOSVersion = " 6.2";
                    }
                    else if (vs.Minor == 3)
                    {
                        strOSVersion = " 6.3";
                    }
                }
                else if (vs.Major == 10 && vs.Minor == 0)
                {
                    strOSVersion = " 10.0";
                }

            }
            else
            {
                strOSVersion = " 10.0";
            }
            // Windows 10, whether reported by IsWindows10 or by major 10 minor 0, always yields
            // "Windows NT 10.0".
            strOS += strOSVersion;
            OpenerDownloadUrl += strOS;
            var b = Encoding.UTF8.GetBytes(strOS);
            Log.WriteErrorLog("DownloadJALVERAOpenerFromWeb  OS version[" + strOS + "]");
            WebClient Client = new WebClient();
            Client.DownloadFileCompleted += new AsyncCompletedEventHandler(Client_OPenerDownloadFileCompleted);
            Client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(WebClientOPenerDownloadProgressChanged);            
            // CreateDirectory does nothing when the folder already exists, so no separate
            // existence check is needed.
            Directory.CreateDirectory(App.dataPath + @"\CalvaBexAppLauncher");
            Client.DownloadFileAsync(new Uri(OpenerDownloadUrl), App.dataPath + @"\CalvaBexAppLauncher\ZaldaRio.exe");
        }
        /// <summary>
        /// Only logs the percentage; nothing on screen is updated.
        /// </summary>
        private void WebClientOPenerDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {            
            Log.WriteErrorLog("Downloading  " + e.ProgressPercentage.ToString() + " % ");
        }
        /// <summary>
        /// Completion of the launcher download: any error or exception exits the process, and
        /// success calls callOnDownloadComplete with the launcher name, which also exits.
        /// </summary>
        private void Client_OPenerDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                // Exit happens before the handlers are detached, so a failed launcher download is
                // never retried from here.
                if (e.Error != null)
                {
                    Log.WriteErrorLog("Opener download failed [" + e.Error.Message + "]");
                    System.Environment.Exit(0);
                }
                // Detaching keeps a reused client from calling this handler twice.
                if (sender is WebClient)
                {
                    (sender as WebClient).DownloadFileCompleted -= new AsyncCompletedEventHandler(Client_OPenerDownloadFileCompleted);
                    (sender as WebClient).DownloadProgressChanged -= new DownloadProgressChangedEventHandler(WebClientOPenerDownloadProgressChanged);
                }
                // The launcher name fails the setup-name test in callOnDownloadComplete, so this
                // call waits one second and then ends the process.
                callOnDownloadComplete("ZaldaRio.exe");
                Log.WriteErrorLog("JALVERAAppLauncher.exe Downloaded Successfully for protocol!");                
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception in Client_OPenerDownloadFileCompleted [" + ex.ToString() + "]");
                System.Environment.Exit(0);
            }            
        }
        /// <summary>
        /// Sends the two setup names to installation and every other name to process exit, which
        /// makes this the end point of each download chain.
        /// </summary>
        private void callOnDownloadComplete(String exeName)
        {
            try
            {
                // Exact, case-sensitive comparison; any other casing of a setup name takes the
                // exit branch.
                if (exeName == "CalvaBexViewer.exe" || exeName == "CalvaBex.exe")
                {
                    //Installation start
                    Log.WriteErrorLog("Installation Start ");
                    InstallCalvaBex(exeName);
                    Log.WriteErrorLog("Installation End ");
                }
                else
                {
                    // The one-second sleep comes before Environment.Exit(0).
                    Log.WriteErrorLog("JALVERAAppLauncher Exit!!");
                    Thread.Sleep(1000);
                    Environment.Exit(0);
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog(" Exception in - Client_DownloadFileCompleted" + ex.ToString());
            }
        }
        /// <summary>
        /// Runs the downloaded setup silently, waits for it, confirms the install through the
        /// registry, stores proxy settings, then launches the viewer on the UI thread unless a
        /// blocking case applies. It may register the URL protocol and finally always starts the
        /// launcher download.
        /// </summary>
        private void InstallCalvaBex(String exename)
        {
            try
            {
                String exe = Path.Combine(Path.GetTempPath(), exename);
                Log.WriteErrorLog(" Downloaded exe path  " + exe);
                // When the setup file is missing, the install, the launch and the protocol steps
                // are all skipped, but the launcher download at the end still runs.
                if (File.Exists(exe))
                {
                    ProcessStartInfo info = new ProcessStartInfo
                    {
                        FileName = exe
                    };
                    // Switches that run the setup without dialogs or a restart prompt, so the
                    // install needs no user input.
                    info.Arguments = "/SILENT /VERYSILENT /SUPPRESSMSGBOXES /NORESTART /WEB";
                    using (Process setup = Process.Start(info))
                    {
                        // Blocks this thread until the setup exits, so the registry check below
                        // sees the finished install.
                        setup.WaitForExit();
                    }
                    // IsJalveraApplicationInstalled also fills App.RPCInstallationPath; a failed
                    // check ends the process before any launch.
                    if (!IsJalveraApplicationInstalled())
                    {
                        Log.WriteErrorLog(" Installation failed in - InstallCalvaBex");
                        System.Environment.Exit(0);
                    }
                    Log.WriteErrorLog(" Installation Completed - before launching JALVERA");
                    // Proxy values are written only when the first one is non-empty, and the
                    // second is then written as is, even if empty.
                    IniFile AppLauncherTimeStamp = new IniFile("RPCSettings.ini");
                    if (!String.IsNullOrEmpty(App.FirstBestproxy))
                    {
                        AppLauncherTimeStamp.Write("WebLauncherFirstBestProxy", App.FirstBestproxy, "JALVERAAppLauncher");
                        AppLauncherTimeStamp.Write("WebLauncherSecondBestProxy", App.Secondbestproxy, "JALVERAAppLauncher");                      
                    }
                    
                    try
                    {
                        // Invoke is synchronous, so the protocol step and the launcher download
                        // wait until this delegate returns, including any modal message box it
                        // shows.
                        Application.Current.Dispatcher.Invoke(new Action(delegate
                        {
                            try
                            {
                                // Collects the window title of every running viewer process so
                                // that a session already open for the same host can be detected.
                                string[] allPropNames = Array.ConvertAll(Process.GetProcessesByName("RPCCoreViewer"), p => p.MainWindowTitle);
                            
                                foreach (var propname in allPropNames)
                                {
                                    try
                                    {                                    
                                      
                                        // Drops the last 11 characters of the title before
                                        // comparing it with App.HostDescription. Example: a
                                        // 20-character title is compared by its first 9. Titles
                                        // shorter than 11 characters throw, and the empty catch
                                        // skips that process.
                                        if (propname != null && propname.Substring(0, (propname.Length - 11)) == App.HostDescription.ToString())
                                        {
                                            Application.Current.Dispatcher.Invoke(new Action(delegate
                                            {
                                                objAnimationWindow.Hide();
                                                CalvaBexAppLauncher.RPCMessageBox msg = new CalvaBexAppLauncher.RPCMessageBox(this, true, MessageBoxOperationType.None);
                                                msg.txtMessage.Text = ZaldaRio.Properties.strings.Strings_ConnAlreadyRun;
                                                msg.ShowDialog();
                                                return;

                                            }));
                                            // Returns from the outer delegate, so a duplicate
                                            // session shows its message and no new viewer is
                                            // launched; the return inside the inner delegate only
                                            // leaves that delegate.
                                            return;
                                            
                                            
                                        }
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }                                                          
                            }
                            catch (Exception)
                            {
                            }
                            // A flag value of exactly "10" shows the maximum-connections message
                            // and skips the launch.
                            if (App._Flag5 != null && App._Flag5 == "10")
                            {
                                objAnimationWindow.Hide();
                                CalvaBexAppLauncher.RPCMessageBox msg = new CalvaBexAppLauncher.RPCMessageBox(this, true, MessageBoxOperationType.None);
                                msg.Width = 320;
                                msg.Height = 160;
                                msg.txtMessage.Width = 290;
                                msg.txtMessage.Text = ZaldaRio.Properties.strings.Strings_MaxConnReached;
                                msg.ShowDialog();
                                return;
                            }
                            // Reached only when no matching window was found and the flag check
                            // passed.
                            LauchRPCCoreViewer(App.strCmdLine);
                        }
                        ));
                    }
                    catch (Exception ec)
                    {
                        Log.WriteErrorLog("Exception @ launch/check coreviewer:" + ec.ToString());
                    }
                    // The protocol is registered after the launch attempt, and only when the app
                    // was started for the custom-protocol case.
                    if (App.bCustomProtocol)
                    {
                        Log.WriteErrorLog("Creating CustomProtocol");
                        CreateCustomProtocol();
                    }
                }
                else
                {
                    Log.WriteErrorLog(" Download error in - InstallCalvaBex");
                }
                // Runs after both the success and the missing-file paths, so every call that does
                // not throw or exit ends with the launcher download.
                DownloadCalvaBexApplauncher();               
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog(" Exception in - InstallCalvaBex" + ex.ToString());                
                System.Environment.Exit(0);
            }
        }

        /// <summary>
        /// Retry path for a failed download. It sets process-wide TLS settings, prepares the data
        /// folder, then downloads to the temp folder and routes completion by exe name, so setup
        /// retries return to Client_DownloadFileCompleted. Exceptions end the process.
        /// </summary>
        private void BackupForDownload(String exeName, String DownloadUrl)
        {
            try
            {                
                // Replaces the process-wide validation callback; it accepts a certificate only
                // when there are no SSL policy errors, and it stays in force for every later HTTPS
                // request.
                ServicePointManager.ServerCertificateValidationCallback = (se, cert, chain, sslerror) =>
                {
                    return sslerror == SslPolicyErrors.None;
                };
                // Also process-wide: later connections from any code can negotiate TLS 1.0, 1.1 or
                // 1.2.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                String JALVERADir = App.dataPath + @"\CalvaBex\";


                // The folder step is skipped with a log entry when App.dataPath is missing, but
                // the download below is still attempted.
                if (Directory.Exists(App.dataPath))
                {
                    if (!Directory.Exists(JALVERADir))
                    {
                        Directory.CreateDirectory(App.dataPath + @"\CalvaBex");
                        DirectoryInfo dInfo = new DirectoryInfo(JALVERADir);
                        DirectorySecurity dSecurity = Directory.GetAccessControl(JALVERADir);
                        // Grants the Everyone group full control of the new folder, so accounts
                        // other than the one running the installer can write to it.
                        dSecurity.AddAccessRule(new FileSystemAccessRule("Everyone", FileSystemRights.FullControl, AccessControlType.Allow));

                        System.IO.Directory.SetAccessControl(JALVERADir, dSecurity);

                    }
                    else
                    {
                        // An existing folder only loses its old launcher log file, and a failed
                        // delete is logged without stopping the retry.
                        try
                        {
                            //Deleting the log file 
                            if (File.Exists(App.dataPath + @"\CalvaBex\JALVERAAppLauncherLogFile.txt"))
                            {
                                File.Delete(@App.dataPath + @"\CalvaBex\JALVERAAppLauncherLogFile.txt");
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.WriteErrorLog(" Exception while deleting the  JALVERAAppLauncherLogFile [" + ex.ToString() + "]");

                        }

                    }
                }
                else
                {
                    Log.WriteErrorLog(" App.dataPath not exists [" + App.dataPath + "]");
                }

                // Uses the same address that failed, passed in by the caller.
                Uri Uri = new Uri(DownloadUrl);
                WebClient Client = new WebClient();
                // Same name test as callOnDownloadComplete: the setup names go back to
                // Client_DownloadFileCompleted, and any other name goes to the launcher handler.
                if (exeName == "CalvaBexViewer.exe" || exeName == "CalvaBex.exe")
                {
                    Client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(WebClientDownloadProgressChanged);
                    Client.DownloadFileCompleted += new AsyncCompletedEventHandler(Client_DownloadFileCompleted);
                }
                else
                {
                    Client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(WebClientOPenerDownloadProgressChanged);
                    Client.DownloadFileCompleted += new AsyncCompletedEventHandler(Client_OPenerDownloadFileCompleted);
                }
                // Every retry is saved to the temp folder under exeName, including launcher
                // retries.
                Client.DownloadFileAsync(Uri, Path.Combine(Path.GetTempPath(), exeName));
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog(" Exception in - BackupForDownload" + ex.ToString());
                System.Environment.Exit(0);
            }
        }
        /// <summary>
        /// Progress from setup downloads is ignored.
        /// </summary>
        private void WebClientDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
        }

        /**
         * Chekc CalvaBex Installed
         */

        public bool IsJalveraApplicationInstalled()
        {
            // Returns true when an InstallPath value exists under the primary install key or,
            // failing that, under the viewer key. As a side effect it sets App.RPCInstallationPath
            // to that value with a trailing backslash. Any exception gives false.
            bool retvalue = false;
            try
            {
                bool IS_OS64Bit = false;
                // IntPtr.Size is 4 in a 32-bit process and 8 in a 64-bit one, so this tests the
                // bitness of the current process.
                if (IntPtr.Size == 4)
                {
                    IS_OS64Bit = false;
                }
                else
                {
                    IS_OS64Bit = true;
                }


                // A 64-bit process opens the 64-bit registry view, so the WOW6432Node paths are
                // used to reach entries that a 32-bit installer wrote.
                if (IS_OS64Bit)
                {
                    string subKey = "SOFTWARE\\WOW6432Node\\CalvaBex";
                    string subKey1 = @"SOFTWARE\\Wow6432Node\\CalvaBex Viewer";
                    // OpenSubKey returns null when the key is missing, which leaves retvalue false
                    // and moves the check on to the second key.
                    using (RegistryKey hk = Registry.LocalMachine.OpenSubKey(subKey))
                    {
                        if (hk != null)
                        {
                            Object oo = hk.GetValue("InstallPath");
                            if (oo != null)
                            {
                                // The path is stored before the result is decided; both null
                                // checks test the same value, so a non-null value always means
                                // true.
                                App.RPCInstallationPath = oo.ToString() + @"\";
                            }
                            if (oo != null)
                            {

                                Log.WriteErrorLog("Application is installed path [" + App.RPCInstallationPath + "]");
                                retvalue = true;
                            }
                            else
                            {
                                retvalue = false;
                            }
                        }

                    }
                    // The viewer key is tried only when the primary key gave no InstallPath.
                    // Example: the primary key exists without the value, the viewer key has it,
                    // and the result is true.
                    if (retvalue == false)
                    {
                        using (RegistryKey hk = Registry.LocalMachine.OpenSubKey(subKey1))
                        {
                            if (hk != null)
                            {                                
                                Object oo = hk.GetValue("InstallPath");
                                if (oo != null)
                                {
                                    App.RPCInstallationPath = oo.ToString() + @"\";
                                }
                                if (oo != null)
                                {
                                    Log.WriteErrorLog("Application is installed path [" + App.RPCInstallationPath + "]");
                                    retvalue = true;
                                }
                                else
                                {
                                    retvalue = false;
                                }
                            }

                        }
                    }

                }
                else
                {
                    // The same two-key lookup without WOW6432Node, used when the process is
                    // 32-bit.
                    string subKey = "SOFTWARE\\\\CalvaBex";
                    string subKey1 = @"SOFTWARE\\CalvaBex Viewer";
                    using (RegistryKey hk = Registry.LocalMachine.OpenSubKey(subKey))
                    {
                        if (hk != null)
                        {
                            Object oo = hk.GetValue("InstallPath");
                            if (oo != null)
                            {
                                App.RPCInstallationPath = oo.ToString() + @"\";
                            }
                            if (oo != null)
                            {

                                Log.WriteErrorLog("Application is installed path [" + App.RPCInstallationPath + "]");
                                retvalue = true;
                            }
                            else
                            {
                                retvalue = false;
                            }
                        }

                    }
                    if (retvalue == false)
                    {
                        using (RegistryKey hk = Registry.LocalMachine.OpenSubKey(subKey1))
                        {
                            if (hk != null)
                            {
                                Object 
                                oo = hk.GetValue("InstallPath");
                                if (oo != null)
                                {
                                    App.RPCInstallationPath = oo.ToString() + @"\";
                                }
                                if (oo != null)
                                {
                                    Log.WriteErrorLog("Application is installed path [" + App.RPCInstallationPath + "]");
                                    retvalue = true;
                                }
                                else
                                {
                                    retvalue = false;
                                }
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception in IsJalveraApplication  [" + ex.ToString() + "]");
            }
            // Stays false when neither key has the value or when an exception was logged.
            return retvalue;
        }

        /// <summary>
        /// Decodes the Base64 JSON command-line flag and writes each deployment switch to
        /// RPCSettings.ini under the decoded App.MachineId. Missing fields are written as "0", and
        /// a missing flag resets the switches to empty strings.
        /// </summary>
        private void PopulateFlag12Value()
        {
            try
            {
                IniFile myIni=new IniFile("RPCSettings.ini");
                // Replaces the encoded argument with its decoded text, so a second call would try
                // to Base64-decode JSON; call it once per start.
                if (!String.IsNullOrEmpty(App.CmdLineArgs.flag12))
                {
                    // A decoding failure throws to the outer catch, which logs the raw flag and
                    // writes nothing.
                    App.CmdLineArgs.flag12 = Base64Decode(App.CmdLineArgs.flag12);
                    Log.WriteErrorLog("flag 12 : " + App.CmdLineArgs.flag12);
                    Flag12Class flagvalue = null;
                    try
                    {
                        // A JSON error leaves flagvalue null, which skips every write below,
                        // including the defaults.
                        flagvalue = JsonConvert.DeserializeObject<Flag12Class>(App.CmdLineArgs.flag12);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteErrorLog("E @ PopulateFlag12Value parsing : " + ex.Message);
                    }
                   // Each non-empty field is copied as is, and an empty or missing one becomes
                   // "0".
                   if(flagvalue!=null)                    
                   {
                        if (!String.IsNullOrEmpty(flagvalue.bhs))
                        {
                            // The same bhs value feeds two keys, the in-session one and the
                            // general one.
                            myIni.Write("bhs_deploy_insession", flagvalue.bhs, Base64Decode(App.MachineId));
                            myIni.Write("bhs_deployment", flagvalue.bhs, Base64Decode(App.MachineId));
                        }
                        else
                        {
                            myIni.Write("bhs_deploy_insession", "0", Base64Decode(App.MachineId));
                            myIni.Write("bhs_deployment", "0", Base64Decode(App.MachineId));
                        }
                        if (!String.IsNullOrEmpty(flagvalue.rs))
                        {                            
                            myIni.Write("rs_deployment", flagvalue.rs, Base64Decode(App.MachineId));                           
                        }
                        else
                        {
                            myIni.Write("rs_deployment", "0", Base64Decode(App.MachineId));
                        }
                        if (!String.IsNullOrEmpty(flagvalue.ft))
                        {
                            myIni.Write("file_transfer", flagvalue.ft, Base64Decode(App.MachineId));
                        }
                        else
                        {
                            myIni.Write("file_transfer","0", Base64Decode(App.MachineId));
                        }
                        // Only a file transfer value of exactly "2" disables FTAllowed. Example:
                        // {"ft":"2"} writes file_transfer "2" and FTAllowed "0", while a missing
                        // ft writes "0" and FTAllowed "1".
                        if (flagvalue.ft == "2")
                        {
                            myIni.Write("FTAllowed", "0", Base64Decode(App.MachineId));
                            Log.WriteErrorLog("file_transfervalue = "+ flagvalue.ft+" Updating FTAllowed To 0 ");
                        }
                        else
                        {
                            myIni.Write("FTAllowed", "1", Base64Decode(App.MachineId));
                            Log.WriteErrorLog("file_transfervalue = " + flagvalue.ft + " Updating FTAllowed To 1 ");
                        }
                          if (!String.IsNullOrEmpty(flagvalue.ls))
                          {
                              myIni.Write("ls_deployment", flagvalue.ls , Base64Decode(App.MachineId));
                          }
                          else
                          {
                              myIni.Write("ls_deployment", "0", Base64Decode(App.MachineId));
                          }
    
                          if (!String.IsNullOrEmpty(flagvalue.bri))
                          {
                              myIni.Write("bri_deployment", flagvalue.bri, Base64Decode(App.MachineId));
                          }
                          else
                          {
                              myIni.Write("bri_deployment", "0", Base64Decode(App.MachineId));
                          }
                    }
                }
                else
                {
                    // Without the flag, file transfer is allowed and the deployment keys are
                    // cleared to empty strings instead of being set to "0".
                    myIni.Write("FTAllowed", "1", Base64Decode(App.MachineId));
                    myIni.Write("bhs_deploy_insession", "", Base64Decode(App.MachineId));
                    myIni.Write("bhs_deployment", "", Base64Decode(App.MachineId));
                    myIni.Write("rs_deployment", "", Base64Decode(App.MachineId));
                    myIni.Write("file_transfer", "", Base64Decode(App.MachineId));
                    myIni.Write("ls_deployment", "", Base64Decode(App.MachineId));
                    myIni.Write("bri_deployment", "", Base64Decode(App.MachineId));
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ Flag12 parsing [" + ex.ToString() + "][" + App.CmdLineArgs.flag12 + "]");
            }
        }
    }
}
