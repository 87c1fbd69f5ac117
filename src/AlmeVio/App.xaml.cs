/*
 * Startup logic for a launcher process, with helpers for tray cleanup, URL-protocol registration
 * and virtual-printer removal. Application_Startup refreshes the tray and culture first. If the
 * single argument names a maintenance mode, it runs that mode and exits. Otherwise it collects
 * connection parameters, either from a web service keyed by a token in the executable's name or
 * from a protocol URL passed as the first argument. The parsing methods write the many public
 * static fields below and build strCmdLine; later code reads these, so the fields act as shared
 * process-wide state. IsRpcApplicationInstalled must run before anything needs RPCInstallationPath
 * or ProgramDataPath.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using WebSocketClient;
using System.ServiceProcess;
using System.ComponentModel;
using System.Web;
using System.Security.Cryptography;
using System.Web.UI.WebControls;
using System.Web.Script.Serialization;
using Microsoft.Win32;
using System.Windows;
using System.Globalization;
using System.Resources;

namespace AlmeVio
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Mirrors the Win32 RECT layout in declaration order so GetClientRect can fill it. For a
        /// client rectangle left and top are zero, so right and bottom are the width and height.
        /// </summary>
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }
        /// <summary>
        /// A null class name matches windows of any class. A null title matches any title. The
        /// result is IntPtr.Zero when nothing matches.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        /// <summary>
        /// Searches the children of hwndParent after hwndChildAfter. IntPtr.Zero as the second
        /// argument starts at the first child. Chained calls below walk a window hierarchy one
        /// level at a time.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);
        [DllImport("user32.dll")]
        public static extern bool GetClientRect(IntPtr hWnd, out RECT lpRect);
        /// <summary>
        /// SendMessage is synchronous: it returns only after the target window's thread has handled
        /// the message, so the loop below waits on the shell for each point.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint msg, int wParam, int lParam);
        
        /// <summary>
        /// Walks the taskbar hierarchy Shell_TrayWnd, TrayNotifyWnd, SysPager to reach the
        /// notification toolbar, then sweeps it with simulated mouse movement. If any step finds
        /// nothing, the following FindWindowEx calls get a zero parent and also return zero.
        /// </summary>
        public static void RefreshTrayArea()
        {
            IntPtr systemTrayContainerHandle = FindWindowEx(FindWindowEx(FindWindow("Shell_TrayWnd", null), IntPtr.Zero, "TrayNotifyWnd", null), IntPtr.Zero, "SysPager", null);
            IntPtr systemTrayHandle = FindWindowEx(systemTrayContainerHandle, IntPtr.Zero, "ToolbarWindow32", "Notification Area");
            // The notification toolbar's title differs between shell layouts. When the first title
            // is not found, the alternate title is tried, and the separate overflow window is
            // swept too.
            if (systemTrayHandle == IntPtr.Zero)
            {
                systemTrayHandle = FindWindowEx(systemTrayContainerHandle, IntPtr.Zero, "ToolbarWindow32", "User Promoted Notification Area");
                RefreshTrayArea(FindWindowEx(FindWindow("NotifyIconOverflowWindow", null), IntPtr.Zero, "ToolbarWindow32", "Overflow Notification Area"));
            }
            RefreshTrayArea(systemTrayHandle);
        }

        /// <summary>
        /// Sends a mouse-move message to every 5-pixel grid point of the window's client area, as
        /// if the pointer passed over each icon position. A zero or missing handle gives an empty
        /// rectangle, so no messages are sent.
        /// </summary>
        private static void RefreshTrayArea(IntPtr windowHandle)
        {
            const uint wmMousemove = 0x0200;
            RECT rect;
            GetClientRect(windowHandle, out rect);
            for (var x = 0; x < rect.right; x += 5)
                for (var y = 0; y < rect.bottom; y += 5)
                    SendMessage(windowHandle, wmMousemove, 0, (y << 16) + x);
        }

        /// <summary>
        /// Space-separated argument string built by PrepareCmdArgs or PrepareCmdArgsWithJson. It
        /// stays empty if neither reaches its final step.
        /// </summary>
        public static string strCmdLine = string.Empty;
        public static Thread WebSockthread = null;
        public static string dataPath = string.Empty;
        public static string ProgramDataPath = string.Empty;
        public static string XMLDataPath = string.Empty;
        /// <summary>
        /// Passed to the desktop-user launch in the SuiteLaunch mode. No code in this file assigns
        /// it, so there it is still its initial empty value.
        /// </summary>
        public static string ApiResult = string.Empty;
        /// <summary>
        /// Installation folder read from the registry by IsRpcApplicationInstalled, always stored
        /// with a trailing backslash.
        /// </summary>
        public static string RPCInstallationPath = string.Empty;
        /// <summary>
        /// Set to true when the executable name carries a token after an underscore, meaning
        /// parameters come from the web service rather than the command line.
        /// </summary>
        public static bool bCustomProtocol = false;
        public static Thread GetUserTypeThread = null;
        public static Process viewerProcess = null;
        public static string ViewerToken = string.Empty;
        public static string MachineId = string.Empty;
        /// <summary>
        /// Token taken from the executable's file name. When it is empty, startup falls back to
        /// parsing the command line.
        /// </summary>
        public static string RandomID = string.Empty;
        public static RPCWebSocketClient WebSocketClient = null;
        public static string HostDescription = string.Empty;
        public static string HostOSType = string.Empty;
        /// <summary>
        /// The first of up to five proxy hosts, filled in list order by PopulateBestProxy or
        /// PrepareCmdArgs. Slots beyond the list's length keep their previous values.
        /// </summary>
        public static string FirstBestproxy = string.Empty;
        public static bool FTAllowed = true;
        public static string username = string.Empty;
        public static string ProxyTopic = string.Empty;
        public static string OwnerTopicId = string.Empty;
        public static string BrokerServer = string.Empty;
        public static string Secondbestproxy = string.Empty;
        public static string Thirdbestproxy = string.Empty;
        public static string Fourthbestproxy = string.Empty;
        public static string Fifthbestproxy = string.Empty;
        /// <summary>
        /// These four flags hold the raw string values from the parameters. The prepare methods
        /// default the key-prompt and Windows-auth flags to "0" when empty, and compare the OS flag
        /// against "1".
        /// </summary>
        public static string IsHostKeySet = "";
        public static string IsWinAuthSet = "";
        public static string IsHostOSSet = "";
        public static string IsAllowDeny = "";
        public static bool IsAuthenticationFail = false;
        public static Thread MsgToThread = null;
        /// <summary>
        /// Named mutex created per host description. It is held in a static field, so it stays
        /// referenced for the life of the process.
        /// </summary>
        public static Mutex mutex;
        public static bool IsUser = false;
        public static bool _result = false;
        public static string HostVersion = string.Empty;
        public static string NewPassKey = "";
        public static string NewAuthUser = "";
        public static string NewAuthPass = "";
        /// <summary>
        /// Host public IP. Arrives Base64-encoded and is stored decoded.
        /// </summary>
        public static string _HostPublicIP = string.Empty;
        public static string _ConnectionTimeStamp = string.Empty;
        public static string _InactivityTimeOut = string.Empty;
        public static string hostPersonalKey = string.Empty;
        public static string hostOSUser = string.Empty;
        public static string hostOSPass = string.Empty;
        /// <summary>
        /// URL-protocol scheme name. It is the HKEY_CLASSES_ROOT key that CreateCustomProtocol
        /// writes and RemoveCustomProtocol deletes.
        /// </summary>
        public static string AppLauncherProtocol = "CALVABEX7653";
        public static string IsFirstName = string.Empty;
        public static string IsTopic = string.Empty;
        public static string ResValue = string.Empty;
        public static Boolean IsLogEnable = false;
        public static string _Flag5 = string.Empty;
        public static string _Flag9 = string.Empty;
        public static string WebLoggedinUser = string.Empty;
        /// <summary>
        /// Set when the host description needs Unicode handling; once true it is never reset in
        /// this file. The prepare methods set it from the utility's ConvertToBase64 result, the
        /// special-character check or the flag5 value.
        /// </summary>
        public static bool isHostDescUnicode = false;
        public static string usernameTopicID = string.Empty;
        public static string HostOSVersionDetail = string.Empty;
        public static string ToPassHostDesc = string.Empty;
        /// <summary>
        /// Two-letter language code cut from the UI culture name during startup, for example "en"
        /// from "en-US".
        /// </summary>
        public static string strCultureInfo = string.Empty;
        /// <summary>
        /// Parameters parsed into an object. CreateMutex and ExitAppLauncherIfItsAlreadyRunning
        /// dereference it, so it must be assigned before they run.
        /// </summary>
        public static CommadLineArgs CmdLineArgs = null;
        public static userTypeInfo userTypeInfoPerf = new userTypeInfo();
        public static userComputerSettings userComputerSettingsPerf = new userComputerSettings();
        public static Features hostfeatures = new Features();
        public static Accesscontrolsettings hostaccesscontrol = new Accesscontrolsettings();
        public static string CalvaBexPerformanceViewerZipPath = "";
        public static bool IsPerformancePipeConnectionSuccess = false;
        public static bool bLaunchPerformanceViewer = false;
        public static bool bGetUserTypeCalled = false;
        public static bool bLaunchedClassicCoreViewer = false;

        public static RPCPerformancePipe pipeClient = new RPCPerformancePipe();

        /// <summary>
        /// Environment names passed to the spooler APIs so the driver and monitor are removed for
        /// both the 32-bit and 64-bit platforms.
        /// </summary>
        private const string ENVIRONMENT_86 = "Windows NT x86";
        private const string ENVIRONMENT_64 = "Windows x64";
        /// <summary>
        /// Identifiers of the virtual printer, driver, port monitor, monitor DLL and port. The
        /// uninstall helpers use them to find what to delete.
        /// </summary>
        private const string PRINTERNAME = "CalvaBex Printer";
        private const string DRIVERNAME = "CalvaBex Virtual Printer";
        private const string HARDWAREID = @"CalvaBex_Driver0101";
        private const string PORTMONITOR = "CALVABEXPRINTER";
        private const string MONITORDLL = "CalvaBexmon.dll";
        private const string PORTNAME = "CALVABEX:";
        private const string PRINTPROCESOR = "winprint";

        /// <summary>
        /// Return installed application path from registry
        /// </summary>
        /// <returns>Yes : if application is installed No : not exists</returns>
        public static bool IsRpcApplicationInstalled()
        {
            // Looks first under the main product key, then under the viewer product key. The
            // second lookup runs only if the first did not yield an InstallPath.
            bool result = false;
            try
            {
                bool wow64 = false;
                // A 4-byte IntPtr means a 32-bit process, which reads the plain SOFTWARE keys. A
                // 64-bit process reads the WOW6432Node keys, which hold the 32-bit registry view.
                if (IntPtr.Size == 4 /* 32bit */)
                {
                    wow64 = false;
                }
                else
                {
                    wow64 = true;
                }

                if (wow64)
                {
                    string m_HiveKey64 = @"SOFTWARE\WOW6432Node\CalvaBex";
                    string m_HiveKeyViewer64 = @"SOFTWARE\\Wow6432Node\\CalvaBex Viewer";

                    using (RegistryKey Key = Registry.LocalMachine.OpenSubKey(m_HiveKey64))
                    {

                        if (Key != null)
                        {
                            var path = Key.GetValue("InstallPath");
                            // This local shadows the static dataPath field. Only ProgramDataPath
                            // is updated from it.
                            var dataPath = Key.GetValue("AppDataPath");
                            if (path != null)
                            {
                                RPCInstallationPath = path.ToString() + "\\";
                                // If InstallPath exists but AppDataPath does not, ToString on null
                                // throws here. The catch at the end then logs it, and the method
                                // returns false.
                                ProgramDataPath = dataPath.ToString();
                            }

                            if (path != null)
                            {
                                Log.WriteErrorLog("Application is installed path [" + RPCInstallationPath + "]");
                                result = true;
                            }
                            else
                            {
                                result = false;
                            }
                        }
                    }

                    if (result == false)
                    {
                        using (RegistryKey Key = Registry.LocalMachine.OpenSubKey(m_HiveKeyViewer64))
                        {

                            if (Key != null)
                            {
                                var path = Key.GetValue("InstallPath");
                                var dataPath = Key.GetValue("AppDataPath");
                                if (path != null)
                                {
                                    RPCInstallationPath = path.ToString() + "\\";
                                    ProgramDataPath = dataPath.ToString();
                                }

                                if (path != null)
                                {
                                    Log.WriteErrorLog("Application is installed path [" + RPCInstallationPath + "]");
                                    result = true;
                                }
                                else
                                {
                                    result = false;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The 32-bit branch repeats the same two-step lookup against the registry keys
                    // without the WOW6432Node segment.
                    string m_HiveKey64 = @"SOFTWARE\\CalvaBex";
                    string m_HiveKeyViewer64 = @"SOFTWARE\\CalvaBex Viewer";


                    using (RegistryKey Key = Registry.LocalMachine.OpenSubKey(m_HiveKey64))
                    {

                        if (Key != null)
                        {
                            var path = Key.GetValue("InstallPath");
                            var dataPath = Key.GetValue("AppDataPath");
                            if (path != null)
                            {
                                RPCInstallationPath = path.ToString() + "\\";
                                ProgramDataPath = dataPath.ToString();
                            }

                            if (path != null)
                            {
                                Log.WriteErrorLog("Application is installed path [" + RPCInstallationPath + "]");
                                result = true;

                            }
                            else
                            {
                                result = false;
                            }
                        }
                    }

                    if (result == false)
                    {
                        using (RegistryKey Key = Registry.LocalMachine.OpenSubKey(m_HiveKeyViewer64))
                        {

                            if (Key != null)
                            {
                                var path = Key.GetValue("InstallPath");
                                var dataPath = Key.GetValue("AppDataPath");
                                if (path != null)
                                {
                                    RPCInstallationPath = path.ToString() + "\\";
                                    ProgramDataPath = dataPath.ToString();
                                }

                                if (path != null)
                                {
                                    Log.WriteErrorLog("Application is installed path [" + RPCInstallationPath + "]");
                                    result = true;

                                }
                                else
                                {
                                    result = false;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                // Exceptions are logged and swallowed. Fields assigned before the throw keep their
                // new values.
                Log.WriteErrorLog("Exception in IsRpcApplication  [" + Ex.ToString() + "]");
            }
            return result;
        }

        /// <summary>
        /// see https://msdn.microsoft.com/en-us/library/windows/hardware/ff563719(v=vs.85).aspx
        /// </summary>
        public bool RemovePDFScribePrinterDriver()
        {
            // A null server name targets the local machine. The x86 call's result is discarded, so
            // the return value reflects only the x64 removal.
            NativeMethods.DeletePrinterDriverEx(null, ENVIRONMENT_86, DRIVERNAME, 1u, 3u);
            return NativeMethods.DeletePrinterDriverEx(null, ENVIRONMENT_64, DRIVERNAME, 1u, 3u);
        }

        /// <summary>
        /// Returns the handle of the first top-level window whose title matches exactly, of any
        /// class, or IntPtr.Zero.
        /// </summary>
        public IntPtr GetHandleWindow(string title)
        {
            IntPtr findWindowResult =
            App.FindWindow(null, title);
            return findWindowResult;
        }

        /// <summary>
        /// Starts the print spooler only when it is fully Stopped; other states such as
        /// StartPending are left alone. WaitForStatus has no timeout, so this blocks until the
        /// service reports Running. Failures, such as lacking rights, are logged only.
        /// </summary>
        private void CheckStartSpoolerService()
        {
            Log.WriteErrorLog("Checking for spooler service ");
            try
            {
                ServiceController spooler = new ServiceController("Spooler");
                if (spooler.Status.Equals(ServiceControllerStatus.Stopped))
                {
                    Log.WriteErrorLog("Checking for spooler service was stopped  .... starting....");
                    spooler.Start();
                    spooler.WaitForStatus(ServiceControllerStatus.Running);
                    Log.WriteErrorLog("Spooler service started.");
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Spooler service exception ." + ex.Message);
            }
        }

        private void CreateCustomProtocol()
        {
            try
            {
                Log.WriteErrorLog("CreateCustomProtocol start");
                // Registers the scheme under HKEY_CLASSES_ROOT. Per the shell's URL-protocol
                // convention, that needs a display name on the key and an empty "URL Protocol"
                // value.
                RegistryKey RegKey = Registry.ClassesRoot;
                ModifyRegistry modifyRegistry = new ModifyRegistry();
                modifyRegistry.Write(@"", "URL:RPC Protocol", RegKey, AppLauncherProtocol);
                modifyRegistry.Write(@"URL Protocol", "", RegKey, AppLauncherProtocol);

                string sPath = string.Empty;
                string sProgFiles = string.Empty;
                string appPath = string.Empty;
                bool appfound = false;
                // ExpandEnvironmentVariables leaves an undefined variable's text unchanged. So an
                // unexpanded result means there is no 32-bit Program Files folder, and the regular
                // Program Files folder is used.
                sPath = Environment.ExpandEnvironmentVariables("%ProgramFiles(x86)%");
                if (string.IsNullOrEmpty(sPath) || sPath.Equals("%ProgramFiles(x86)%"))
                {
                    sProgFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                    Log.WriteErrorLog("before program files ");
                    Log.WriteErrorLog(sProgFiles);
                    Log.WriteErrorLog("after program files ");
                    sPath = sProgFiles + "\\" + "CalvaBex" + "\\";
                    // Tries the main product folder first, then the viewer folder, and stops at
                    // the first folder that holds the executable. appPath is assigned whenever a
                    // folder exists, even if the executable is missing.
                    if (Directory.Exists(sPath))
                    {
                        sPath = sProgFiles + "\\" + "CalvaBex" + "\\";
                        appPath = sPath + "ZaldaRio.exe";
                        if (Directory.Exists(sPath))
                        {
                            appPath = sPath + "ZaldaRio.exe";
                            if (!File.Exists(appPath))
                            {
                                Log.WriteErrorLog("Unable to find application path");
                            }
                            else
                            {

                                appfound = true;
                            }
                        }
                    }

                    sPath = sProgFiles + "\\" + "CalvaBex Viewer" + "\\";
                    if (appfound == false)
                    {
                        if (Directory.Exists(sPath))
                        {
                            appPath = sPath + "ZaldaRio.exe";
                            if (!File.Exists(appPath))
                            {
                                Log.WriteErrorLog("Unable to find application path");
                            }
                            else
                            {

                                appfound = true;
                            }
                        }
                    }
                }
                else
                {
                    sProgFiles = sPath;
                    sPath = sProgFiles + "\\" + "CalvaBex" + "\\";
                    Log.WriteErrorLog("before program files ");
                    Log.WriteErrorLog(sProgFiles);
                    Log.WriteErrorLog("after program files ");
                    if (Directory.Exists(sPath))
                    {
                        sPath = sProgFiles + "\\" + "CalvaBex" + "\\";
                        appPath = sPath + "ZaldaRio.exe";
                        if (Directory.Exists(sPath))
                        {
                            appPath = sPath + "ZaldaRio.exe";
                            if (!File.Exists(appPath))
                            {
                                Log.WriteErrorLog("Unable to find application path");
                            }
                            else
                            {
                                appfound = true;
                            }
                        }
                    }
                    sPath = sProgFiles + "\\" + "CalvaBex Viewer" + "\\";
                    if (appfound == false)
                    {
                        if (Directory.Exists(sPath))
                        {
                            appPath = sPath + "ZaldaRio.exe";
                            if (!File.Exists(appPath))
                            {
                                Log.WriteErrorLog("Unable to find application path");
                            }
                            else
                            {

                                appfound = true;
                            }
                        }
                    }
                }
                // These keys are written whether or not an executable was found. If neither folder
                // exists, appPath is empty.
                modifyRegistry.Write(@"", appPath, RegKey, AppLauncherProtocol + "\\" + "DefaultIcon");
                modifyRegistry.Write(@"", "", RegKey, AppLauncherProtocol + "\\" + "Shell");
                modifyRegistry.Write(@"", "", RegKey, AppLauncherProtocol + "\\" + "Shell" + "\\" + "Open");
                // The open command quotes the executable path and passes the full URL as its
                // single argument (%1). Startup later splits that argument at '?'.
                modifyRegistry.Write(@"", "\"" + appPath + "\" \"%1\"", RegKey, AppLauncherProtocol + "\\" + "Shell" + "\\" + "Open" + "\\" + @"command");
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception in CreateCustomProtocol " + ex.ToString());
            }
        }

        /// <summary>
        /// Deletes the current scheme key and several fixed scheme names. Each deletion has its own
        /// try, because DeleteSubKeyTree throws when a key is absent, and one missing key must not
        /// stop the rest.
        /// </summary>
        private void RemoveCustomProtocol()
        {
            RegistryKey RegKey = Registry.ClassesRoot;
            try
            {
                try
                {
                    RegKey.DeleteSubKeyTree(AppLauncherProtocol);
                }
                catch (Exception ex)
                {
                    Log.WriteErrorLog("Exception in RemoveProtocol " + AppLauncherProtocol + " " + ex.ToString());
                }
                try
                {
                    RegKey.DeleteSubKeyTree("CALVABEX");
                }
                catch (Exception ex)
                {
                    Log.WriteErrorLog("Exception in RemoveProtocol CALVABEX " + ex.ToString());
                }
                try
                {
                    RegKey.DeleteSubKeyTree("CALVABEX7623");
                }
                catch (Exception ex)
                {
                    Log.WriteErrorLog("Exception in RemoveProtocol CALVABEX7623 " + ex.ToString());
                }
                try
                {
                    RegKey.DeleteSubKeyTree("CALVABEX7625");
                }
                catch (Exception ex)
                {
                    Log.WriteErrorLog("Exception in RemoveProtocol CALVABEX7625 " + ex.ToString());
                }
                try
                {
                    RegKey.DeleteSubKeyTree("CALVABEX7626");
                }
                catch (Exception ex)
                {
                    Log.WriteErrorLog("Exception in RemoveProtocol CALVABEX7626 " + ex.ToString());
                }
                try
                {
                    RegKey.DeleteSubKeyTree("CALVABEX7652");
                }
                catch (Exception ex)
                {
                    Log.WriteErrorLog("Exception in RemoveProtocol CALVABEX7652 " + ex.ToString());
                }
                try
                {
                    RegKey.DeleteSubKeyTree("CALVABEX7653");
                }
                catch (Exception ex)
                {
                    Log.WriteErrorLog("Exception in RemoveProtocol CALVABEX7653 " + ex.ToString());
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception in RemoveProtocol " + ex.ToString());
            }

        }

        /// <summary>
        /// Opens the virtual printer by name with the requested access mask and deletes it. The
        /// handle is closed in finally, whether or not the delete succeeds. Returns true only when
        /// DeletePrinter reports success; a failed OpenPrinter returns false.
        /// </summary>
        private bool DeletePdfScribePrinter()
        {
            bool result = false;
            PRINTER_DEFAULTS pd = new PRINTER_DEFAULTS();
            pd.DesiredAccess = 0xF000C;
            pd.pDatatype = null;
            pd.pDevMode = IntPtr.Zero;
            IntPtr printerHandle = IntPtr.Zero;
            try
            {
                if (NativeMethods.OpenPrinter(PRINTERNAME, ref printerHandle, pd) != 0)
                {
                    if (NativeMethods.DeletePrinter(printerHandle))
                    {
                        result = true;
                    }
                    Log.WriteErrorLog("Delete printer successful");
                }
            }
            finally
            {
                if (printerHandle != IntPtr.Zero)
                {
                    NativeMethods.ClosePrinter(printerHandle);
                }
            }
            return result;
        }

        /// <summary>
        /// Talks to a port monitor through the spooler's ",XcvMonitor &lt;name&gt;" pseudo-printer
        /// and runs the named operation on the given port. Returns 0 on success; otherwise it
        /// returns the XcvData status or the Win32 error from OpenPrinter.
        /// </summary>
        private int DoXcvDataPortOperation(string portName, string portMonitor, string xcvDataOperation)
        {
            int lastWin32Error;
            PRINTER_DEFAULTS pd = new PRINTER_DEFAULTS();
            pd.pDatatype = null;
            pd.pDevMode = IntPtr.Zero;
            pd.DesiredAccess = 1;
            IntPtr hPrinter = IntPtr.Zero;

            if (NativeMethods.OpenPrinter(",XcvMonitor " + portMonitor, ref hPrinter, pd) != 0)
            {
                // The port name is sent as a null-terminated UTF-16 string. The 9-character
                // PORTNAME gains a terminator, giving 10 chars and nBytes = 20.
                if (!portName.EndsWith("\0"))
                {
                    portName += "\0";
                }
                uint nBytes = (uint)(portName.Length * 2);
                IntPtr buffer1 = Marshal.AllocHGlobal((int)nBytes);
                Marshal.Copy(portName.ToCharArray(), 0, buffer1, portName.Length);
                NativeMethods.XcvData(hPrinter, xcvDataOperation, buffer1, nBytes, IntPtr.Zero, 0, out nBytes, out uint status);
                // The printer handle is closed before the buffer is freed. The output-size value
                // written back into nBytes is not used.
                NativeMethods.ClosePrinter(hPrinter);
                Marshal.FreeHGlobal(buffer1);
                lastWin32Error = (int)status;
            }
            else
            {
                lastWin32Error = Marshal.GetLastWin32Error();
            }
            return lastWin32Error;
        }

        /// <summary>
        /// Removes the virtual port through DoXcvDataPortOperation. Succeeds only when that
        /// operation returns 0.
        /// </summary>
        public bool DeletePdfScribePort()
        {
            bool result = false;
            if (DoXcvDataPortOperation(PORTNAME, PORTMONITOR, "DeletePort") == 0)
            {
                result = true;
                Log.WriteErrorLog("Delete port monitor successful");
            }
            return result;
        }

        /// <summary>
        /// Tries to delete the monitor for both environments. Returns true if either call succeeds.
        /// After each success it also deletes the monitor DLL, so the DLL deletion can run twice.
        /// </summary>
        public bool RemovePdfScribePortMonitor()
        {
            bool result = false;
            if (NativeMethods.DeleteMonitor(null, ENVIRONMENT_64, PORTMONITOR) != 0)
            {
                result = true;
                Log.WriteErrorLog("Delete port monitor API success");
                DeletePdfScribePortMonitorDll();
            }
            if (NativeMethods.DeleteMonitor(null, ENVIRONMENT_86, PORTMONITOR) != 0)
            {
                result = true;
                Log.WriteErrorLog("Delete port monitor API success");
                DeletePdfScribePortMonitorDll();
            }
            return result;
        }

        private bool RemovePdfScribePortConfig()
        {
            bool result = false;
            try
            {
                // throwOnMissingSubKey is false, so an already-absent key still counts as success.
                // Only an access-denied error returns false; any other exception propagates to the
                // caller.
                Registry.LocalMachine.DeleteSubKey(@"SYSTEM\CurrentControlSet\Control\Print\Monitors\CALVABEXPRINTER\Ports\CALVABEX:", false);
                result = true;
                Log.WriteErrorLog("Delete port reg key success");
            }
            catch (System.UnauthorizedAccessException)
            {
            }
            return result;
        }

        /// <summary>
        /// Only a 32-bit process on a 64-bit OS is redirected from System32, so only then is
        /// redirection turned off. The returned token must be passed to RevertWow64Redirection.
        /// Failure throws Win32Exception.
        /// </summary>
        private IntPtr DisableWow64Redirection()
        {
            IntPtr oldValue = IntPtr.Zero;
            if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
            {
                if (!NativeMethods.Wow64DisableWow64FsRedirection(ref oldValue))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error(), "Could not disable Wow64 file system redirection.");
                }
            }
            return oldValue;
        }

        private void RevertWow64Redirection(IntPtr oldValue)
        {
            if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
            {
                if (!NativeMethods.Wow64RevertWow64FsRedirection(oldValue))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error(), "Could not reenable Wow64 file system redirection.");
                }
            }
        }

        /// <summary>
        /// Deletes the DLL from the real system directory with redirection off, then restores
        /// redirection in finally. File.Delete does not throw for a missing file, so an absent DLL
        /// returns true. IO and access errors return false. Win32Exception from toggling
        /// redirection is rethrown.
        /// </summary>
        private bool DeletePortMonitorDll(string monitorDll)
        {
            bool result = false;
            IntPtr redirValue = IntPtr.Zero;
            try
            {
                redirValue = DisableWow64Redirection();
                File.Delete(Path.Combine(Environment.SystemDirectory, monitorDll));
                result = true;
            }
            catch (Win32Exception)
            {
                throw;
            }
            catch (System.IO.IOException)
            {
            }
            catch (System.UnauthorizedAccessException)
            {
            }
            finally
            {
                try
                {
                    // re-enable wow64 FS redirection if it was originally disabled
                    if (redirValue != IntPtr.Zero)
                    {
                        RevertWow64Redirection(redirValue);
                    }
                }
                catch (Win32Exception)
                {
                    throw;
                }
            }
            return result;
        }

        private bool DeletePdfScribePortMonitorDll()
        {
            return DeletePortMonitorDll(MONITORDLL);
        }

        /// <summary>
        /// Removes the virtual printer in dependency order: the printer, then its port, the
        /// monitor, the port's registry key, the monitor DLL, and last the driver. The result is
        /// false if the port, monitor or port-key step fails. The printer and driver results do not
        /// affect it.
        /// </summary>
        public bool UninstallPdfScribePrinter()
        {
            bool status = true;
            DeletePdfScribePrinter();
            if (!DeletePdfScribePort())
            {
                status = false;
            }
            if (!RemovePdfScribePortMonitor())
            {
                status = false;
            }
            if (!RemovePdfScribePortConfig())
            {
                status = false;
            }
            DeletePdfScribePortMonitorDll();
            RemovePDFScribePrinterDriver();

            return status;
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                // Tray refresh failures are ignored so they cannot block startup.
                RefreshTrayArea();
            }
            catch (Exception ex)
            {

            }
            #region workaround for make sure AlmeVio startup culture will match with RPCViewerUI's culture
            try
            {
                // Clearing the cached culture data makes the culture objects re-read the user's
                // current regional settings. The UI culture is then reassigned to the current
                // thread.
                CultureInfo.CurrentCulture.ClearCachedData();
                CultureInfo.CurrentUICulture.ClearCachedData();
                Thread.CurrentThread.CurrentUICulture.ClearCachedData();
                Thread.CurrentThread.CurrentCulture.ClearCachedData();
                Thread.CurrentThread.CurrentUICulture = CultureInfo.CurrentUICulture;
               
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception in clearing cache data for globalization: " + ex.ToString());
            }

            try
            {
                Thread.CurrentThread.CurrentUICulture = CultureInfo.CurrentUICulture;
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception in fetching current culture: " + ex.ToString());
            }
            #endregion

            try
            {
                string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                dataPath = path.ToString();
                Log.WriteErrorLog("dataPath " + dataPath);
                //Commandline arguments from Ope_nerwebsite and bat file
                string strExeName = AppDomain.CurrentDomain.FriendlyName;
                // The module's bare file name is computed here but not used later in this method.
                string strModulename = Process.GetCurrentProcess().MainModule.FileName;
                string modulename = strModulename.Substring(strModulename.LastIndexOf('\\') + 1);
                // Each single-argument maintenance mode below does its work and then exits.
                // Environment.Exit does not return, and Shutdown runs only if Exit throws. Any
                // other argument falls through to normal parameter handling.
                if (e.Args.Length == 1 && e.Args[0] == "SuiteLaunch")
                {

                    try
                    {
                        Log.WriteErrorLog(" RunAsDesktopUser***");
                        // Path.INI supplies ProgramDataPath before RPCSettings.ini is opened. Only
                        // a configured type of "viewer" launches the viewer UI as the desktop
                        // user.
                        IniFile myIni1 = new IniFile("Path.INI");
                        ProgramDataPath = myIni1.Read("path", "Path");
                        IniFile myIni = new IniFile("RPCSettings.ini");
                        string type = myIni.Read("RPCType", "General Settings");
                        if (type == "viewer")
                        {
                            Log.WriteErrorLog(" RunAsDesktopUser launching viewer***");
                            DesktopUser.RunAsDesktopUser("RPCViewerUIU.exe", ApiResult);
                        }
                    }
                    catch (Exception ex)
                    { }

                    try
                    {
                        Log.WriteErrorLog("Application quit 1");
                        System.Environment.Exit(0);
                    }
                    catch(Exception ex)
                    {
                        Log.WriteErrorLog("Application quit 2");
                        System.Windows.Application.Current.Shutdown(0);
                    }

                }

                // Mode "4" looks for a video controller with the given display-adapter name
                // through WMI. Each match refreshes the install paths and sets
                // InstallDisplayDriver to 1 in the settings file.
                if (e.Args.Length == 1 && e.Args[0] == "4")
                {
                    try
                    {
                        RefreshTrayArea();
                    }
                    catch (Exception ex)
                    {

                    }
                    try
                    {
                        var SearchObject = new ManagementObjectSearcher("select * from Win32_VideoController");

                        foreach (ManagementObject MObject in SearchObject.Get())
                        {
                            if (MObject["Name"].Equals("CalvaBex Graphics Adapter"))
                            {
                                IsRpcApplicationInstalled();
                                IniFile myIni1 = new IniFile("Path.INI");
                                ProgramDataPath = myIni1.Read("path", "Path");
                                Log.WriteErrorLog("App.ProgramDataPath" + ProgramDataPath);
                                Log.WriteErrorLog("App.RPCInstallationPath" + RPCInstallationPath);
                                ProgramDataPath = myIni1.Read("path", "Path");
                                IniFile myIni = new IniFile("RPCSettings.ini");
                                myIni.Write("InstallDisplayDriver", "1", "General Settings");
                            }
                        }
                    }
                    catch (Exception ex)
                    { }
                    try
                    {
                        Log.WriteErrorLog("Application quit 3");
                        System.Environment.Exit(0);
                    }
                    catch (Exception ex)
                    {
                        System.Windows.Application.Current.Shutdown(0);
                    }
                }
                // Mode "5" writes a ProductVersion of 0.00.0 into the settings file.
                if (e.Args.Length == 1 && e.Args[0] == "5")
                {
                    try
                    {
                        IniFile myIni1 = new IniFile("Path.INI");
                        ProgramDataPath = myIni1.Read("path", "Path");
                        IniFile myIni = new IniFile("RPCSettings.ini");
                        myIni.Write("ProductVersion", "0.00.0", "General Settings");
                    }
                    catch (Exception ex)
                    { }
                    try
                    {
                        Log.WriteErrorLog("Application quit 4");
                        System.Environment.Exit(0);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteErrorLog("Application quit 5");
                        System.Windows.Application.Current.Shutdown(0);
                    }
                }
                // Mode "6" runs the full printer uninstall three times, restarting the spooler
                // around each pass if it stopped. There are 3-second and 2-second pauses between
                // passes. All exceptions are swallowed before exit.
                if (e.Args.Length == 1 && e.Args[0] == "6")
                {
                    try
                    {
                        CheckStartSpoolerService();
                        UninstallPdfScribePrinter();
                        CheckStartSpoolerService();
                        CheckStartSpoolerService();
                        Thread.Sleep(3000);
                        CheckStartSpoolerService();
                        UninstallPdfScribePrinter();
                        CheckStartSpoolerService();
                        Thread.Sleep(2000);
                        CheckStartSpoolerService();
                        UninstallPdfScribePrinter();
                        CheckStartSpoolerService();

                    }
                    catch (Exception ex)
                    { }
                    try
                    {
                        Log.WriteErrorLog("Application quit 6");
                        System.Environment.Exit(0);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteErrorLog("Application quit 7");
                        System.Windows.Application.Current.Shutdown(0);
                    }
                }
                //Launch protocol install/Uninstall - Launched from RPCViewerUI
                if ((e.Args.Length == 1 && e.Args[0] == "1") || (e.Args.Length == 1 && e.Args[0] == "3"))
                {
                    // Modes "1" and "3" register the URL protocol after reading the install paths.
                    // They set SuiteFirstTimeLaunch to 1 and make sure the data folder exists. An
                    // empty ProgramDataPath makes CreateDirectory throw, and that error is
                    // ignored.
                    bool _boolInstalled = IsRpcApplicationInstalled();
                    CreateCustomProtocol();

                    IniFile myIni1 = new IniFile("Path.INI");
                    Log.WriteErrorLog("App.ProgramDataPath" + ProgramDataPath);
                    Log.WriteErrorLog("App.RPCInstallationPath" + RPCInstallationPath);
                    IniFile myIni = new IniFile("RPCSettings.ini");
                    myIni.Write("SuiteFirstTimeLaunch", "1", "General Settings");
                    try
                    {
                        if (!(System.IO.Directory.Exists(ProgramDataPath)))
                        {
                            System.IO.Directory.CreateDirectory(ProgramDataPath);
                        }
                    }
                    catch(Exception ex)
                    {

                    }

                    // Mode "3" then overrides SuiteFirstTimeLaunch to 0, sets LaunchFromWeb, and
                    // repeats the display-adapter check from mode "4".
                    if (e.Args.Length == 1 && e.Args[0] == "3")
                    {
                        Log.WriteErrorLog(@"^^^3 ");
                        myIni = new IniFile("RPCSettings.ini");
                        myIni.Write("SuiteFirstTimeLaunch", "0", "General Settings");
                        myIni.Write("LaunchFromWeb", "1", "General Settings");
                        try
                        {
                            var SearchObject = new ManagementObjectSearcher("select * from Win32_VideoController");
                            Log.WriteErrorLog(@"search for  graphics adapter  ");

                            foreach (ManagementObject MObject in SearchObject.Get())
                            {
                                if (MObject["Name"].Equals("CalvaBex Graphics Adapter"))
                                {
                                    Log.WriteErrorLog(@"^^^3 found graphics adapter  ");
                                    myIni.Write("InstallDisplayDriver", "1", "General Settings");
                                }
                            }
                        }
                        catch (Exception ex)
                        { }
                    }
                    try
                    {
                        Log.WriteErrorLog("Application quit 8");
                        System.Environment.Exit(0);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteErrorLog("Application quit 9");
                        System.Windows.Application.Current.Shutdown(0);
                    }
                }
                else if (e.Args.Length == 1 && e.Args[0] == "2")
                {
                    // Mode "2" removes every registered scheme key and exits.
                    RemoveCustomProtocol();
                    try
                    {
                        Log.WriteErrorLog("Application quit 10");
                        System.Environment.Exit(0);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteErrorLog("Application quit 11");
                        System.Windows.Application.Current.Shutdown(0);
                    }
                }

                RandomID = string.Empty;

                Log.WriteErrorLog("Exename [" + strExeName + "]");
                // The token is the text between the first underscore and the next dot of the
                // executable's name. For Launcher_ab12.exe it is "ab12". For a name without an
                // underscore, or with nothing after it, the token stays empty.
                string[] splitElements = strExeName.Split('_');
                if (splitElements.Length > 1)
                {
                    if (!string.IsNullOrEmpty(splitElements[1]))
                    {
                        RandomID = splitElements[1].Split('.')[0];
                        bCustomProtocol = true;
                        Log.WriteErrorLog("Random ID  :" + RandomID);
                    }
                    else
                    {
                        Log.WriteErrorLog("Random ID not Exist");
                    }
                }
                else
                {
                    Log.WriteErrorLog("Random ID not Exist - 1");
                }

                // Set the culture information.
                strCultureInfo = Thread.CurrentThread.CurrentUICulture.ToString();
                // Assumes the culture name has at least two characters. The full name is also
                // written to the settings file.
                strCultureInfo = strCultureInfo.Substring(0, 2);
                IniFile myIni2 = new IniFile("RPCSettings.ini");
                myIni2.Write("CultureInfo", Thread.CurrentThread.CurrentUICulture.ToString(), "General Settings");

                if (!string.IsNullOrEmpty(RandomID))
                {
                    string resultDetails = "";
                    string postData1 = "";

                    string url = "https://web1.launcher.example/rpcnew/api/opener/getInfo";
                    postData1 = "client=win&identifier=YOUR_OPENER_IDENTIFIER&token=" + RandomID;

                    // Posts the token to the service. On failure ExecuteURL leaves resultDetails
                    // empty, so nothing is parsed. A non-empty reply is a comma-separated list of
                    // key:value pairs, which PrepareCmdArgs reads by position.
                    bool executestatus = ExecuteURL(url, ref resultDetails, postData1);

                    if (resultDetails != "")
                    {
                        string[] CmdLineArray = resultDetails.Split(',');
                        CmdLineArgs = CommandLineArgToJsonObject(CmdLineArray);
                        PrepareCmdArgs(CmdLineArray);
                    }
                }
                else
                {
                    Log.WriteErrorLog("Empty Random ID");
                }

                int commandlineargscount = e.Args.Length;

                // Command-line parsing is used only when no name token exists. A token in the name
                // causes any arguments to be ignored here.
                if ((string.IsNullOrEmpty(RandomID)) && (commandlineargscount > 0))
                {
                    Log.WriteErrorLog("Commandline from Opener received");
                    try
                    {

                        // Expects a URL-style argument and takes the text after the first '?' as
                        // comma-separated key:value pairs. An argument without '?' throws
                        // IndexOutOfRangeException, which is logged.
                        string[] Param = e.Args[0].Split('?')[1].Split(',');

                        CmdLineArgs = CommandLineArgToJsonObject(Param);
                        PrepareCmdArgsWithJson();
                    }
                    catch (Exception ex)
                    {
                        Log.WriteErrorLog("Exception @ parsing [" + ex.ToString() + "]");
                    }
                }
                else
                {
                    Log.WriteErrorLog("Commandline Arguments zero");
                }

            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("App startup exception: " + ex.ToString());
            }

        }

        /// <summary>
        /// UTF-8 encodes the text, then Base64-encodes the bytes. A null input throws
        /// ArgumentNullException, because the method does not guard against it.
        /// </summary>
        public static string Base64Encode(string plainText)
        {
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return System.Convert.ToBase64String(plainTextBytes);
        }

        /// <summary>
        /// Returns an empty string instead of throwing when the input is null or not valid Base64;
        /// the error is logged. Callers cannot tell a failed decode from an empty value.
        /// </summary>
        public static string Base64Decode(string base64EncodedData)
        {
            string base64DecodedData = string.Empty;
            try
            {
                var base64EncodedBytes = Convert.FromBase64String(base64EncodedData);
                base64DecodedData = System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception while decoding [" + ex.ToString() + "]");
            }
            return base64DecodedData;
        }
        /// <summary>
        /// Turns key:value strings into a JSON object text and deserializes it into CommadLineArgs.
        /// For ["status:200","macId:QUJD"] the text is {"status":"200","macId":"QUJD"}. A
        /// deserialization failure is logged and returns a fresh empty instance, never null.
        /// </summary>
        private CommadLineArgs CommandLineArgToJsonObject(string[] CmdLineArray)
        {
            string strJsonObj;
            CommadLineArgs CommadLineArgsObj = new CommadLineArgs();
            try
            {
                strJsonObj = string.Empty;

                List<String> list = new List<String>(CmdLineArray);
                strJsonObj += '{';
                list.ForEach(x => strJsonObj += GetItemandValue(x));
                // Every item adds a trailing comma. Only the final one is removed before the
                // closing brace.
                strJsonObj = strJsonObj.TrimEnd(',');
                strJsonObj += '}';

                try
                {
                    CommadLineArgsObj = new JavaScriptSerializer().Deserialize<CommadLineArgs>(strJsonObj);
                }
                catch (Exception ex)
                {
                    Log.WriteErrorLog("E @ CommandLineArgToJsonObject Deserialize : " + ex.Message);
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ CommandLineArgToJsonObject : " + ex.ToString());
            }
            return CommadLineArgsObj;
        }
        /// <summary>
        /// Splits on every ':' and keeps only the first two parts. "a:b:c" yields key "a" and value
        /// "b". An item without a colon gets an empty value. An item with an empty key contributes
        /// nothing.
        /// </summary>
        private string GetItemandValue(string item_value)
        {
            string strItemandValue = string.Empty;
            string Item = string.Empty;
            string Value = string.Empty;
            string[] Item_Valobj = item_value.Split(':');
            if (Item_Valobj.Length > 0)
            {
                Item = Item_Valobj[0];
            }
            if (Item_Valobj.Length > 1)
            {
                Value = Item_Valobj[1];
            }
            if (!String.IsNullOrEmpty(Item))
            {
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                // Serializing each part separately adds the JSON quotes and escapes any quote or
                // backslash inside the key or value.
                strItemandValue = serializer.Serialize(Item) + ":" + serializer.Serialize(Value) + ",";
            }
            return strItemandValue;
        }

        /// <summary>
        /// Quotes one argument so the standard Windows command-line splitting reads it back
        /// unchanged. Null, empty, or values without whitespace or quotes are returned as-is. An
        /// empty value therefore adds no token of its own.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (string.IsNullOrEmpty(value) || value.IndexOfAny(new[] { ' ', '\t', '\n', '\v', '"' }) < 0)
            {
                return value;
            }
            StringBuilder sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                // Backslashes are counted and emitted only when a later character shows their
                // meaning. Before a quote they are doubled, plus one to escape the quote: say "hi"
                // becomes "say \"hi\"". Before any other character they are kept literally.
                sb.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                backslashes = 0;
                sb.Append(c);
            }
            // Trailing backslashes are doubled so the closing quote is not escaped: a b\ becomes
            // "a b\\".
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }

        //Prepare command line from JOSON format
        private void PrepareCmdArgsWithJson()
        {
            // Builds the same state and argument line as PrepareCmdArgs from the
            // already-deserialized CmdLineArgs. It does not do the single-instance check that
            // PrepareCmdArgs does. Any exception is logged at the end, leaving strCmdLine
            // unchanged.
            try
            {
                if (CmdLineArgs != null)
                {
                    if (CmdLineArgs.status == "200")
                    {
                        IniFile myIni = new IniFile("RPCSettings.ini");
                        string _userTopicId = CmdLineArgs.username;
                        // Base64Encode throws on a null ownerTopicId. The outer catch then
                        // abandons all of the steps below.
                        ProxyTopic = Base64Encode(CmdLineArgs.ownerTopicId);
                        _HostPublicIP = Base64Decode(CmdLineArgs.host_publicip);
                        _ConnectionTimeStamp = CmdLineArgs.connectmsg_timestamp;
                        _InactivityTimeOut = CmdLineArgs.sessionIdleTimeout;
                        _Flag5 = CmdLineArgs.flag5;
                        _Flag9 = CmdLineArgs.flag9;
                        WebLoggedinUser = CmdLineArgs.webLoginUser;

                        PopulateBestProxy(CmdLineArgs.proxy);

                        IsHostKeySet = CmdLineArgs.show_key_prompt;
                        IsWinAuthSet = CmdLineArgs.sys_auth;
                        IsHostOSSet = CmdLineArgs.host_os;

                        HostVersion = Base64Decode(CmdLineArgs.hostVersion);

                        if (string.IsNullOrEmpty(IsHostKeySet))
                        {
                            IsHostKeySet = "0";
                        }
                        if (string.IsNullOrEmpty(IsWinAuthSet))
                        {
                            IsWinAuthSet = "0";
                        }
                        if (!string.IsNullOrEmpty(CmdLineArgs.hostOSVersion))
                        {
                            HostOSVersionDetail = Base64Decode(CmdLineArgs.hostOSVersion);
                        }


                        int hostVersionIntVal = Convert.ToInt32(HostVersion.Replace(".", ""));

                        HostDescription = CmdLineArgs.hostDesc;
                        ToPassHostDesc = string.Empty;
                        // Every branch URL-decodes the description. Only the branch where the OS
                        // flag is not "1" also runs the special-character check that may set
                        // isHostDescUnicode.
                        if (IsHostOSSet == "1" && (hostVersionIntVal >= Convert.ToInt32("7649")))
                        {
                            if (string.IsNullOrEmpty(_Flag5) || _Flag5 == "0")
                            {
                                HostDescription = HttpUtility.UrlDecode(CmdLineArgs.hostDesc);
                            }
                            else
                            {
                                HostDescription = HttpUtility.UrlDecode(CmdLineArgs.hostDesc);
                            }
                        }
                        else if (IsHostOSSet == "1" && (hostVersionIntVal < Convert.ToInt32("7649")))
                        {
                            HostDescription = HttpUtility.UrlDecode(CmdLineArgs.hostDesc);
                        }
                        else
                        {
                            HostDescription = HttpUtility.UrlDecode(CmdLineArgs.hostDesc);
                            if (!string.IsNullOrEmpty(HostDescription))
                            {
                                ZaldaRio.Utilities.IsSpecialCharacter(HostDescription, ref isHostDescUnicode);
                            }
                        }

                        Log.WriteErrorLog("HostDesc: " + HostDescription.ToString());

                        if (CmdLineArgs.hostIp == "")
                        {
                            byte[] passIPAddress = System.Text.Encoding.UTF8.GetBytes("1.1.1.1");
                            CmdLineArgs.hostIp = System.Convert.ToBase64String(passIPAddress, Base64FormattingOptions.None);
                        }
                        byte[] CustomerId = System.Text.Encoding.UTF8.GetBytes("0000");

                        ViewerToken = CmdLineArgs.viewerAccessToken;
                        MachineId = CmdLineArgs.macId;

                        username = _userTopicId;
                        // The settings-file writes take (key, value, section). The HostOS and
                        // TokenOwner entries use the decoded host description as their section, so
                        // each host gets its own section.
                        myIni.Write("userTopicID", username, "WebLauncher");
                        OwnerTopicId = CmdLineArgs.ownerTopicId;
                        BrokerServer = CmdLineArgs.brokerServer;
                        HostOSType = CmdLineArgs.host_os;

                        myIni.Write("HostOS", IsHostOSSet.ToString(), HostDescription);
                        myIni.Write("TokenOwner", Base64Decode(_userTopicId), HostDescription);
                        myIni.Write("Username", WebLoggedinUser.ToString(), "DesktopIconClick");
                        // When the user and owner topic IDs differ, the first argument becomes
                        // "user|owner". The username field keeps the unjoined value.
                        if (!_userTopicId.Equals(CmdLineArgs.ownerTopicId))
                        {
                            _userTopicId = _userTopicId + "|" + CmdLineArgs.ownerTopicId;
                        }

                        Log.WriteErrorLog("Username @: " + _userTopicId);

                        bool isUnicode = false;
                        string strencodedPwd = string.Empty;
                        // If ConvertToBase64 reports Unicode, its output is used as the encoded
                        // description. Otherwise EncryptPasswords Base64-encodes the UTF-8 bytes.
                        // Either way, the UnicodeHD entry records which form was used.
                        string passValue1 = ZaldaRio.Utilities.ConvertToBase64(HostDescription, ref isUnicode);
                        if (isUnicode)
                        {
                            isHostDescUnicode = true;
                            strencodedPwd = passValue1;
                            myIni.Write("UnicodeHD", "1", passValue1);
                        }
                        else
                        {
                            EncryptPasswords(HostDescription, ref strencodedPwd); // base64 encode and send it to RPC client launcher
                            myIni.Write("UnicodeHD", "0", HostDescription);
                        }


                        try
                        {
                            // The argument order is fixed: topic ID, MAC ID, Base64 of "0000",
                            // encoded description, new-user flag, proxy flag, broker, host IP,
                            // encoded description again, sound flag, raw Base64 host version, OS
                            // version, Base64 of "1", and viewer token. That is 14 tokens.
                            strCmdLine = QuoteArgument(_userTopicId) + " " + QuoteArgument(CmdLineArgs.macId) + " " + System.Convert.ToBase64String(CustomerId, Base64FormattingOptions.None) + " " + QuoteArgument(strencodedPwd) + " " +
                          QuoteArgument(CmdLineArgs.isNewUser) + " " + QuoteArgument(CmdLineArgs.isProxyEnabeld) + " " + QuoteArgument(CmdLineArgs.brokerServer) + " " + QuoteArgument(CmdLineArgs.hostIp) + " " + QuoteArgument(strencodedPwd) + " " + QuoteArgument(CmdLineArgs.isSoundEnabled) +
                          " " + QuoteArgument(CmdLineArgs.hostVersion) + " " + QuoteArgument(CmdLineArgs.hostOSVersion) + " " + Base64Encode("1") + " " + QuoteArgument(CmdLineArgs.viewerAccessToken);
                        }
                        catch (Exception ex)
                        {
                            Log.WriteErrorLog("command line prepare " + ex.Message);
                        }
                    }
                    else
                    {
                        Log.WriteErrorLog("No proper commanline arguments");
                    }
                }

            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Prepare commandline args: " + ex.ToString());
            }
        }

        /// <summary>
        /// Decodes the Base64 proxy list and splits it on commas. The host part before ':' of each
        /// of the first five entries is stored. For "a:1,b:2" only First and Second are set, the
        /// others keep earlier values, and entries past five are ignored.
        /// </summary>
        private void PopulateBestProxy(string bestproxy)
        {
            try
            {
                if (!string.IsNullOrEmpty(bestproxy))
                {
                    var decodedBestProxy = Base64Decode(bestproxy);
                    string[] arrayStr = decodedBestProxy.Split(',');
                    int count = arrayStr.Length;
                    string[] proxy;
                    for (int i = 1; i <= count; i++)
                    {
                        proxy = arrayStr[i - 1].Split(':');
                        switch (i)
                        {
                            case 1:
                                FirstBestproxy = proxy[0];
                                break;
                            case 2:
                                Secondbestproxy = proxy[0];
                                break;
                            case 3:
                                Thirdbestproxy = proxy[0];
                                break;
                            case 4:
                                Fourthbestproxy = proxy[0];
                                break;
                            case 5:
                                Fifthbestproxy = proxy[0];
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ PopulateBestProxy : " + ex.ToString());
            }
        }

        /// <summary>
        /// Keeps one instance per host description. If the named global event already exists,
        /// another instance created it. This instance then signals that event and exits. Otherwise
        /// it closes its own copy and takes the named mutex, exiting if the mutex already existed.
        /// </summary>
        private void CreateMutex()
        {
            try
            {
                bool result = false;
                EventWaitHandle ewh;

                try
                {
                    bool isEvWHCreated = false;
                    // The event name uses the decoded HostDescription while the mutex below uses
                    // the raw hostDesc from CmdLineArgs. So HostDescription and CmdLineArgs must
                    // both be set first.
                    ewh = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\HostKEyPoPuPBringFront" + HostDescription, out isEvWHCreated);
                    if (!isEvWHCreated)
                    {
                        ewh.Set(); // Signal to the other instance.        
                        Log.WriteErrorLog("HostKeyPopUpBringFrontHandle set");
                        System.Environment.Exit(0);
                    }
                    else
                    {
                        ewh.Close();
                        Log.WriteErrorLog("HostKeyPopUpBringFrontHandle not set");
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteErrorLog("Host keypopup bring front " + ex.Message);
                }
                // A mutex name without the Global\ prefix lives in the session's local namespace,
                // so instances in other sessions do not collide on it.
                mutex = new Mutex(true, "CalvaBexWebLauncherMutex" + CmdLineArgs.hostDesc, out result);
                if (!result)
                {
                    Log.WriteErrorLog("Mutex not created");
                    System.Environment.Exit(0);
                }
                else
                {
                    Log.WriteErrorLog("Mutex created");
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ Creating Mutex : " + ex.ToString());
            }
        }

        //Prepare command line in string format
        private static void PrepareCmdArgs(string[] CmdLineArray)
        {
            // Reads the web service reply by position. Index 0 must be status:200, and indices
            // 1–16 hold fixed fields whose key names are ignored. Every field keeps only the text
            // after its first ':'.
            try
            {
                string[] status = CmdLineArray[0].Split(':');
                string[] userTopicId = null;
                string[] ownerTopicId = null;
                string[] macid = null;
                string[] hostdesc = null;
                string[] newuser = null;
                string[] proxy = null;
                string[] broker = null;
                string[] hostip = null;
                string[] isSound = null;
                string[] hostver = null;
                string[] hostOSVersionDetail = null;
                string[] viewerToken = null;
                string[] bestproxy = null;
                string[] os = null;
                string[] haskey = null;
                string[] winauth = null;
                string[] Param_IP = null;
                if (status.Length > 1)
                {
                    if (status[1] == "200")
                    {
                        try
                        {
                            userTopicId = CmdLineArray[1].Split(':');
                            ownerTopicId = CmdLineArray[2].Split(':');
                            macid = CmdLineArray[3].Split(':');
                            hostdesc = CmdLineArray[4].Split(':');
                            newuser = CmdLineArray[5].Split(':');
                            proxy = CmdLineArray[6].Split(':');
                            broker = CmdLineArray[7].Split(':');
                            hostip = CmdLineArray[8].Split(':');
                            isSound = CmdLineArray[9].Split(':');
                            hostver = CmdLineArray[10].Split(':');
                            hostOSVersionDetail = CmdLineArray[11].Split(':');
                            viewerToken = CmdLineArray[12].Split(':');
                            bestproxy = CmdLineArray[13].Split(':');
                            os = CmdLineArray[14].Split(':');
                            haskey = CmdLineArray[15].Split(':');
                            winauth = CmdLineArray[16].Split(':');

                            // Scans from index 16 to the end for optional named fields. For a
                            // 20-item array, i runs 1..4 and visits indices 16–19. Index 16 is the
                            // Windows-auth field and matches none of the names.
                            for (int i = 1, j = CmdLineArray.Length - 16; i <= j; i++)
                            {
                                Param_IP = CmdLineArray[i + 15].Split(':');

                                try
                                {
                                    if (Param_IP[0] == "host_publicip")
                                    {
                                        _HostPublicIP = Base64Decode(Param_IP[1]);
                                    }
                                    if (Param_IP[0] == "connectmsg_timestamp")
                                    {
                                        _ConnectionTimeStamp = Param_IP[1];
                                    }
                                    if (Param_IP[0] == "sessionIdleTimeout")
                                    {
                                        _InactivityTimeOut = Param_IP[1];
                                    }
                                    if (Param_IP[0] == "flag5")
                                    {
                                        _Flag5 = Param_IP[1];
                                    }
                                    if (Param_IP[0] == "flag9")
                                    {
                                        _Flag9 = Param_IP[1];
                                    }
                                    if (Param_IP[0] == "webLoginUser")
                                    {
                                        WebLoggedinUser = Param_IP[1];
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.WriteErrorLog("Exception @ prepare command line: " + ex.ToString());
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.WriteErrorLog("Parsing Exception." + ex.ToString());
                            Param_IP[1] = string.Empty;
                            _HostPublicIP = string.Empty;
                        }

                        try
                        {
                            // Same proxy parsing as PopulateBestProxy, applied to the raw field at
                            // index 13.
                            if (!string.IsNullOrEmpty(bestproxy[1]))
                            {
                                var decodedBestProxy = Base64Decode(bestproxy[1]);
                                string[] arrayStr = decodedBestProxy.Split(',');
                                int count = arrayStr.Length;
                                string[] proxyArray;
                                for (int i = 1; i <= count; i++)
                                {
                                    proxyArray = arrayStr[i - 1].Split(':');
                                    switch (i)
                                    {
                                        case 1:
                                            FirstBestproxy = proxyArray[0];
                                            break;
                                        case 2:
                                            Secondbestproxy = proxyArray[0];
                                            break;
                                        case 3:
                                            Thirdbestproxy = proxyArray[0];
                                            break;
                                        case 4:
                                            Fourthbestproxy = proxyArray[0];
                                            break;
                                        case 5:
                                            Fifthbestproxy = proxyArray[0];
                                            break;
                                        default:
                                            break;
                                    }
                                }
                            }

                            IsHostKeySet = haskey[1];
                            IsWinAuthSet = winauth[1];
                            IsHostOSSet = os[1];

                            HostVersion = Base64Decode(hostver[1]);

                            if (!string.IsNullOrEmpty(hostOSVersionDetail[1]))
                            {
                                HostOSVersionDetail = Base64Decode(hostOSVersionDetail[1]);
                            }


                            int hostVersionIntVal = Convert.ToInt32(HostVersion.Replace(".", ""));

                            HostDescription = hostdesc[1];
                            ToPassHostDesc = string.Empty;
                            if (IsHostOSSet == "1" && (hostVersionIntVal >= Convert.ToInt32("7649")))
                            {
                                // When flag5 is set to a value other than "0", the description is
                                // also marked as Unicode. The JSON path does not do this.
                                if (string.IsNullOrEmpty(_Flag5) || _Flag5 == "0")
                                {
                                    HostDescription = HttpUtility.UrlDecode(hostdesc[1]);
                                }
                                else
                                {
                                    HostDescription = HttpUtility.UrlDecode(hostdesc[1]);
                                    isHostDescUnicode = true;
                                }
                            }
                            else if (IsHostOSSet == "1" && (hostVersionIntVal < Convert.ToInt32("7649")))
                            {
                                HostDescription = HttpUtility.UrlDecode(hostdesc[1]);
                            }
                            else
                            {
                                HostDescription = HttpUtility.UrlDecode(hostdesc[1]);
                                if (!string.IsNullOrEmpty(HostDescription))
                                {
                                    ZaldaRio.Utilities.IsSpecialCharacter(HostDescription, ref isHostDescUnicode);
                                }
                            }

                            Log.WriteErrorLog("HostDesc: " + HostDescription.ToString());

                            if (hostip[1] == "")
                            {
                                byte[] passIPAddress = System.Text.Encoding.UTF8.GetBytes("1.1.1.1");
                                hostip[1] = System.Convert.ToBase64String(passIPAddress, Base64FormattingOptions.None);
                            }
                            byte[] CustomerId = System.Text.Encoding.UTF8.GetBytes("0000");

                            IniFile myIni = new IniFile("RPCSettings.ini");
                            ViewerToken = viewerToken[1];
                            MachineId = macid[1];
                            username = userTopicId[1];
            
                            OwnerTopicId = ownerTopicId[1];
                            BrokerServer = broker[1];
                            HostOSType = os[1];

                            myIni.Write("HostOS", IsHostOSSet.ToString(), HostDescription);
                            myIni.Write("TokenOwner", Base64Decode(userTopicId[1]), HostDescription);
                            // When the topic IDs differ, the settings are written again and the
                            // first argument becomes "user|owner". username keeps the unjoined
                            // value assigned above.
                            if (!userTopicId[1].Equals(ownerTopicId[1]))
                            {
                                HostOSType = os[1];
                                myIni.Write("HostOS", IsHostOSSet.ToString(), HostDescription);
                                myIni.Write("TokenOwner", Base64Decode(userTopicId[1]), HostDescription);
                                userTopicId[1] = userTopicId[1] + "|" + ownerTopicId[1];
                            }

                            bool result = false;
                            EventWaitHandle ewh;

                            try
                            {
                                bool isEvWHCreated = false;
                                // Inline single-instance check, the same as CreateMutex. The event
                                // name uses the decoded description and the mutex name uses the
                                // raw field.
                                ewh = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\HostKEyPoPuPBringFront" + HostDescription, out isEvWHCreated);
                                if (!isEvWHCreated)
                                {
                                    ewh.Set(); // Signal to the other instance.                               
                                    System.Environment.Exit(0);

                                }
                                else
                                {
                                    ewh.Close();
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.WriteErrorLog("Host keypopup bring front " + ex.Message);

                            }

                            mutex = new Mutex(true, "CalvaBexWebLauncherMutex" + hostdesc[1], out result);

                            if (!result)
                            {
                                System.Environment.Exit(0);
                            }

                            bool isUnicode = false;
                            string strencodedPwd = string.Empty;
                            string passValue = ZaldaRio.Utilities.ConvertToBase64(HostDescription, ref isUnicode);
                            if (isUnicode)
                            {
                                isHostDescUnicode = true;
                                strencodedPwd = passValue;
                                myIni.Write("UnicodeHD", "1", passValue);
                            }
                            else
                            {

                                EncryptPasswords(HostDescription, ref strencodedPwd); // base64 encode and send it to RPC client launcher
                                // In the non-Unicode case the section name is passValue, the value
                                // ConvertToBase64 returned. The JSON path uses the plain
                                // description instead.
                                myIni.Write("UnicodeHD", "0", passValue);
                            }

                            // The argument order matches PrepareCmdArgsWithJson. A missing field
                            // throws, is logged with the message only, and leaves strCmdLine as it
                            // was.
                            strCmdLine = QuoteArgument(userTopicId[1]) + " " + QuoteArgument(macid[1]) + " " + System.Convert.ToBase64String(CustomerId, Base64FormattingOptions.None) + " " + QuoteArgument(strencodedPwd) + " " +
                                    QuoteArgument(newuser[1]) + " " + QuoteArgument(proxy[1]) + " " + QuoteArgument(broker[1]) + " " + QuoteArgument(hostip[1]) + " " + QuoteArgument(strencodedPwd) + " " + QuoteArgument(isSound[1]) +
                                    " " + QuoteArgument(hostver[1]) + " " + QuoteArgument(hostOSVersionDetail[1]) + " " + Base64Encode("1") + " " + QuoteArgument(viewerToken[1]);
                        }
                        catch (Exception ex)
                        {
                            Log.WriteErrorLog("command line prepare " + ex.Message);
                        }
                    }
                    else
                    {
                        Log.WriteErrorLog("No proper commanline arguments");
                    }
                }

            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Prepare commandline args: " + ex.ToString());
            }
        }

        /// <summary>
        /// Finds other processes with the same name whose startup argument carries the same decoded
        /// macId. It kills each one unless both a regular viewer window and a performance window
        /// for this host exist. For example, a regular window without a performance window still
        /// leads to the kill.
        /// </summary>
        private void ExitAppLauncherIfItsAlreadyRunning(string Filename, string strMadulename)
        {
            try
            {
                Process currentProcess = Process.GetCurrentProcess();
                string currentCmdArgs = Base64Decode(CmdLineArgs.macId);

                Process[] pArr = Process.GetProcessesByName(currentProcess.ProcessName);

                foreach (Process process in pArr)
                {
                    if (currentProcess.Id != process.Id)
                    {
                        string[] ArgsArr = GetCommandLineArgs(process, Filename, strMadulename);
                        string sID = GetUniqueID(ArgsArr);

                        // An empty ID on either side never matches, so processes whose command
                        // line cannot be read or parsed are left alone.
                        if (!string.IsNullOrEmpty(currentCmdArgs) && !string.IsNullOrEmpty(sID) && currentCmdArgs == sID)
                        {
                            if (!CheckRegularConnectedORNotExists(HostDescription) || !CheckPerfConnectedORNotExists(HostDescription))
                            {
                                process.Kill();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ ExitAppLauncherIfItsAlreadyRunning : " + ex.ToString());
            }
        }

        /// <summary>
        /// Returns true when any window title of the viewer processes contains "&lt;machine&gt; -
        /// ". This is a substring test, so a host named PC1 also matches a title containing XPC1 -
        /// .
        /// </summary>
        public bool CheckRegularConnectedORNotExists(string _machineName)
        {
            try
            {
                List<string> myWindowsList = GetListOfWindowsTitle();

                try
                {
                    foreach (string wTitle in myWindowsList)
                    {
                        if (wTitle.Contains(_machineName + " - "))
                        {
                            return true;
                        }
                    }
                }
                catch (Exception ex)
                { }

                return false;
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception @ CheckRegularConnectedORNotExists : " + ex.ToString());
                return false;
            }
        }

        public bool CheckPerfConnectedORNotExists(string _machineName)
        {
            try
            {
                // Needs an exact full-title match, unlike the substring test in
                // CheckRegularConnectedORNotExists. A non-zero handle means the window exists.
                IntPtr ptrWnd = new IntPtr();
                //Search for Title of windows
                string strWindowTitle = _machineName + " - CalvaBex Performance";
                ptrWnd = GetHandleWindow(strWindowTitle);
                if (ptrWnd.ToString() != "0")
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception @ CheckPerfConnectedORNotExists : " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Collects the non-empty main window titles of processes with the fixed viewer process
        /// name. If an exception occurs, the titles gathered so far are returned.
        /// </summary>
        public static List<string> GetListOfWindowsTitle()
        {
            List<string> titles = new List<string>();

            try
            {
                foreach (Process process in Process.GetProcessesByName("RPCCoreViewer"))
                {
                    if (process.MainWindowTitle != "")
                    {
                        titles.Add(process.MainWindowTitle);
                    }
                }
            }
            catch (Exception ez)
            { }

            return titles;
        }

        /// <summary>
        /// Removes the module path, the file name and all quotes from the process's command line,
        /// then splits it on spaces. Returns an empty array on any failure, including a null
        /// command line from ExtractCommandLineFromWin32.
        /// </summary>
        private string[] GetCommandLineArgs(Process process, string Filename, string strMadulename)
        {
            try
            {
                string commandLine = ExtractCommandLineFromWin32(process);

                commandLine = commandLine.Replace(strMadulename, "");
                commandLine = commandLine.Replace(Filename, "");
                commandLine = commandLine.Replace("\"", "").Trim();

                Log.WriteErrorLog("cmd read for process " + process.Id);

                return commandLine.Split(' ');
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ GetCommandLineArgs : " + ex.ToString());
            }

            return new string[0];
        }

        /// <summary>
        /// Queries WMI for one process's command line. Returns null when the process has already
        /// exited or its command line cannot be read, and an empty string when the query throws.
        /// </summary>
        private string ExtractCommandLineFromWin32(Process process)
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT CommandLine FROM Win32_Process WHERE ProcessId = " + process.Id))
                using (var collection = searcher.Get())
                {
                    var item = collection.Cast<ManagementBaseObject>().SingleOrDefault();
                    var cmdLine = item?["CommandLine"]?.ToString();
                    return cmdLine;
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ ExtractCommandLineFromWin32 : " + ex.ToString());
            }

            return string.Empty;
        }

        /// <summary>
        /// Parses the first token with the same '?' and key:value rules as startup and returns the
        /// decoded macId. An empty array, a token without '?', or a missing macId gives an empty
        /// string.
        /// </summary>
        private string GetUniqueID(string[] cmdArgs)
        {
            string result = string.Empty;

            try
            {
                string[] Param = cmdArgs[0].Split('?')[1].Split(',');

                var cmd = CommandLineArgToJsonObject(Param);

                result = Base64Decode(cmd.macId);
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ GetUniqueID ex : " + ex.ToString());
            }

            Log.WriteErrorLog("result : " + result);

            return result;
        }

        #region Password base 64 encode and decode
        /// <summary>
        /// Despite the name, it only Base64-encodes the UTF-8 bytes, and the original text can be
        /// recovered with DecryptPasswords.
        /// </summary>
        public static void EncryptPasswords(string plainPwd, ref string encPwd)
        {
            byte[] data = System.Text.Encoding.UTF8.GetBytes(plainPwd);
            encPwd = System.Convert.ToBase64String(data, Base64FormattingOptions.None);
        }
        /// <summary>
        /// Reverses EncryptPasswords. Invalid Base64 throws FormatException, which is not caught
        /// here.
        /// </summary>
        public void DecryptPasswords(string encPwd, ref string decPwd)
        {
            byte[] data = System.Convert.FromBase64String(encPwd);
            decPwd = System.Text.Encoding.UTF8.GetString(data);
        }
        #endregion

        internal static bool ExecuteURL(string url, ref string result, string postData)
        {
            bool _isSuccess = true;
            try
            {
                // ServicePointManager settings are process-wide, so this protocol choice also
                // applies to every later web request in the process.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                HttpWebRequest objRequest = (HttpWebRequest)HttpWebRequest.Create(url);
                // Timeout is in milliseconds, so the request gets 12 seconds.
                objRequest.Timeout = 12000;
                objRequest.Method = "POST";

                // The form body is sent as ASCII, so any non-ASCII character in postData is
                // replaced.
                byte[] byteArray = Encoding.ASCII.GetBytes(postData);

                objRequest.ContentType = "application/x-www-form-urlencoded";
                objRequest.ContentLength = byteArray.Length;


                Stream dataStream = objRequest.GetRequestStream();
                dataStream.Write(byteArray, 0, byteArray.Length);
                dataStream.Close();

                HttpWebResponse objResponse = (HttpWebResponse)objRequest.GetResponse();

                if (objResponse != null && (objResponse.StatusCode == HttpStatusCode.OK))
                {
                    using (objResponse)
                    using (StreamReader objSReader = new StreamReader(objResponse.GetResponseStream()))
                    {
                        result = objSReader.ReadToEnd();
                    }
                }
                else
                {
                    objResponse?.Close();
                    result = "NO INTERNET";
                    _isSuccess = false;
                    Log.WriteErrorLog("Not able to download -- No internet");
                }
            }
            catch (Exception ex)
            {
                _isSuccess = false;
                Log.WriteErrorLog("Exeption in ExecuteURL: " + ex.Message);
            }

            return _isSuccess;
        }

        /// <summary>
        /// Prefers an ID stored in the settings file. Otherwise it returns a MAC address without
        /// separators. A non-empty PrevMACID is kept if an adapter still has it; otherwise the
        /// first adapter seen is used. PrevMACID must not be null, since it is trimmed without a
        /// check.
        /// </summary>
        public static string GetMACAddress(string PrevMACID)
        {
            string strMACID = string.Empty;
            IniFile myIni = new IniFile("RPCSettings.ini");
            strMACID = myIni.Read("ID", "General Settings").Trim();

            if (!string.IsNullOrEmpty(strMACID))
            {
                return strMACID;
            }
            if (!string.IsNullOrEmpty(PrevMACID.Trim()))
            {
                string FinalMacId = string.Empty;
                try
                {
                    var searcher = new ManagementObjectSearcher("Select MACAddress,PNPDeviceID FROM Win32_NetworkAdapter WHERE MACAddress IS NOT NULL AND PNPDeviceID IS NOT NULL");

                    foreach (ManagementObject queryObj in searcher.Get())
                    {
                        // Only adapters whose PnP ID contains a PCI prefix are treated as physical
                        // hardware. WMI returns colon-separated addresses, so the colons are
                        // removed before comparing.
                        if (queryObj["PNPDeviceID"].ToString().Contains(@"PCI\"))
                        {
                            strMACID = queryObj["MACAddress"].ToString();
                            strMACID = strMACID.Replace(":", string.Empty);
                            // With adapters A then B and PrevMACID B: A does not match, so
                            // FinalMacId becomes A and strMACID is cleared. Then B matches,
                            // FinalMacId becomes B, and the loop stops.
                            if (PrevMACID == strMACID)
                            {
                                FinalMacId = strMACID;
                                break;
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(FinalMacId.Trim()))
                                {
                                    FinalMacId = strMACID;
                                }
                                strMACID = string.Empty;
                            }
                        }
                    }
                }
                catch (Exception ex)
                { }

                // strMACID is non-empty only when a match ended the WMI loop. Otherwise the
                // interface list is searched too, and a match there replaces the earlier
                // first-seen fallback.
                if (string.IsNullOrEmpty(strMACID.Trim()))
                {
                    foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                    {
                        if (strMACID != string.Empty)
                            break;
                        IPInterfaceProperties adapterProperties = nic.GetIPProperties();
                        // PhysicalAddress.ToString already has no separators, so these values
                        // compare directly with the WMI values once their colons are removed.
                        strMACID = nic.GetPhysicalAddress().ToString();
                        if (PrevMACID == strMACID)
                        {
                            FinalMacId = strMACID;
                            break;
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(FinalMacId.Trim()))
                            {
                                FinalMacId = strMACID;
                            }
                            strMACID = string.Empty;
                        }
                    }
                }

                if (!string.IsNullOrEmpty(FinalMacId.Trim()))
                {
                    strMACID = FinalMacId;
                }
            }
            else
            {
                // With no previous ID, the first PCI adapter's address is taken as-is.
                try
                {
                    var searcher = new ManagementObjectSearcher("Select MACAddress,PNPDeviceID FROM Win32_NetworkAdapter WHERE MACAddress IS NOT NULL AND PNPDeviceID IS NOT NULL");

                    foreach (ManagementObject queryObj in searcher.Get())
                    {
                        if (queryObj["PNPDeviceID"].ToString().Contains(@"PCI\"))
                        {
                            strMACID = queryObj["MACAddress"].ToString();
                            strMACID = strMACID.Replace(":", string.Empty);
                            break;
                        }
                    }
                }
                catch (Exception ex)
                { }

                if (string.IsNullOrEmpty(strMACID.Trim()))
                {
                    // Fallback: take the first interface with a non-empty physical address.
                    // Interfaces with an empty address, such as loopback, leave strMACID empty,
                    // and the loop moves on.
                    foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                    {
                        if (strMACID != string.Empty)
                            break;
                        IPInterfaceProperties adapterProperties = nic.GetIPProperties();
                        strMACID = nic.GetPhysicalAddress().ToString();
                    }
                }
            }
            return strMACID;
        }
    }
}
