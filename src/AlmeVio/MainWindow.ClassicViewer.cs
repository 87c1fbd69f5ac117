/*
 * Fetches the account's user-type permissions from the server and stores them in App static fields
 * and RPCSettings.ini, then drives one launch of the RPCCoreViewer process for the selected host.
 * WorkThreadFunction picks a LAN or TCP connection tag and runs GetUserTypeJson on a second
 * thread, joining it before the file-transfer flag is read. It then extends App.strCmdLine and
 * writes per-host INI entries. Watcher threads are started on named global events before the
 * viewer is launched on the UI thread, and the method waits up to three minutes for a close event.
 * ParseMessageFromClassicViewer reads the result string the viewer leaves in the INI and turns
 * failures into dialogs. The field isClassicConnectionSuccess is shared: the main wait sets it,
 * and the watcher threads read it to decide whether to show a connection-refused message.
 */
using log4net;
using log4net.Config;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CalvaBexAppLauncher;
using ZaldaRio;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Management;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
namespace AlmeVio
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region get UserType from server and complete the configuration
        /// <summary>
        /// New Api which has all restrictions and features and permissions for all roles of users .
        /// </summary>
        public void GetUserTypeJson()
        {
            // Runs on App.GetUserTypeThread, started by WorkThreadFunction, which joins it before
            // reading App.FTAllowed. Any exception, including one from ToLower on a null userType
            // or plan_desc, lands in the outer catch and skips every step after it, so later
            // settings keep their previous values.
            try
            {
                IniFile ini = new IniFile("RPCSettings.ini");
                // The response body is written into result only when ExecuteURL is handed it by
                // reference. On failure, result is logged as it stands.
                string result = "";
                string err = "";
                string url = "https://web1.portal.example/rpcnew/api/v2/userType";
                // Although it is named err, this string is the URL-encoded request body that is
                // passed to ExecuteURL. The token is URL-encoded and proxy_topic carries the value
                // Base64Decode returns for App.username.
                err = "token=" + System.Web.HttpUtility.UrlEncode(App.ViewerToken) + "&proxy_topic=" + Base64Decode(App.username);
                if (ExecuteURL(url, ref result, err))
                {
                    Log.WriteErrorLog("result : " + result);
                    NewUserTypeJson value = null;
                    user_type_infoJson newUserJson = null;
                    // An empty response leaves every App field and INI key below untouched.
                    if (!string.IsNullOrEmpty(result))
                    {
                        try
                        {
                            // Parsing happens in two stages. The outer envelope is deserialized
                            // here, and message.user_type_info is itself a JSON string that is
                            // deserialized again at the next stage.
                            value = JsonConvert.DeserializeObject<NewUserTypeJson>(result);
                        }
                        catch (Exception ex)
                        {
                            Log.WriteErrorLog("E @ GetUserTypeJson result : " + ex.Message);
                        }
                        // If deserialization failed, value is still null and nothing is applied.
                        // The failure is only logged.
                        if (value != null)
                        {
                            if (value.message != null)
                            {
                                string userType = string.Empty;
                                if (!string.IsNullOrEmpty(value.message.user_type_info))
                                {
                                    try
                                    {
                                        // A malformed inner string leaves newUserJson null, so the
                                        // user-type block is skipped, but userComputerSettings
                                        // below is still applied.
                                        newUserJson = JsonConvert.DeserializeObject<user_type_infoJson>(value.message.user_type_info);
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.WriteErrorLog("E @ GetUserTypeJson user_type_info : " + ex.Message);
                                    }
                                    if (newUserJson != null)
                                    {
                                        App.userTypeInfoPerf.plan_desc = newUserJson.plan_desc;
                                        App.userTypeInfoPerf.first_name = newUserJson.first_name;
                                        App.userTypeInfoPerf.topic = newUserJson.topic;
                                        App.userTypeInfoPerf.userType = newUserJson.userType;
                                        // IsUser is reset before the comparison, so a previous
                                        // true value never survives. For example, "User" becomes
                                        // "user" and sets it to true, while "Sub User" leaves it
                                        // false.
                                        App.IsUser = false;
                                        userType = newUserJson.userType.ToLower();
                                        if (newUserJson.userType.ToLower() == "user")
                                        {
                                            App.IsUser = true;
                                        }
                                        // IsAllowDeny is "1" only for a plan_desc that lowercases
                                        // to "enterprise", such as "Enterprise". Every other plan
                                        // resets it to "0".
                                        App.IsAllowDeny = "0";
                                        if (newUserJson.plan_desc.ToLower() == "enterprise")
                                        {
                                            App.IsAllowDeny = "1";
                                        }
                                        App.IsFirstName = newUserJson.first_name;
                                        // The first name is persisted to the general section, so
                                        // it is also available from the INI after this call.
                                        ini.Write("FirstName", App.IsFirstName, AlmeVio.MainWindow.RPC_INI_SEC_GEN);
                                        App.IsTopic = newUserJson.topic;
                                    }
                                }
                                // The permission flags and every INI key in this block are written
                                // only when the server sent userComputerSettings. Without them,
                                // App.FTAllowed keeps whatever value it already had.
                                if (value.message.userComputerSettings != null)
                                {
                                    App.userComputerSettingsPerf.file_transfer = value.message.userComputerSettings.file_transfer;
                                    App.userComputerSettingsPerf.remote_reboot = value.message.userComputerSettings.remote_reboot;
                                    App.userComputerSettingsPerf.sys_auth = value.message.userComputerSettings.sys_auth;
                                    App.userComputerSettingsPerf.remote_print = value.message.userComputerSettings.remote_print;
                                    App.userComputerSettingsPerf.enable_concurrent_remote_sessions = value.message.userComputerSettings.concurrent_remote_sessions;
                                    App.userComputerSettingsPerf.video_chat_presession = value.message.userComputerSettings.video_chat_presession;
                                    App.userComputerSettingsPerf.session_recording = value.message.userComputerSettings.session_recording;
                                    App.userComputerSettingsPerf.remote_sound = value.message.userComputerSettings.remote_sound;
                                    // OSType stays 0 when App.HostOSType is not numeric. In that
                                    // case the test below treats the host like any non-4 value.
                                    int OSType = 0;
                                    int.TryParse(App.HostOSType, out OSType);
                                    // IsWinAuthSet copies sys_auth only when the user-type info
                                    // was parsed, the plan is enterprise and the host OS type is
                                    // not 4.
                                    if (newUserJson != null && newUserJson.plan_desc.ToLower() == "enterprise" && OSType != 4)
                                    {
                                        App.IsWinAuthSet = App.userComputerSettingsPerf.sys_auth;
                                    }
                                    // This first RemoteReboot write can be replaced further down:
                                    // by the raw server value for a sub user, or by "1" for
                                    // everyone else.
                                    if (value.message.userComputerSettings.remote_reboot == "1")
                                    {
                                        ini.Write("RemoteReboot", "1", "WebLauncher");
                                    }
                                    else
                                    {
                                        ini.Write("RemoteReboot", "0", "WebLauncher");
                                    }
                                    // Only a value of "1" changes the Windows-authentication
                                    // flags. Any other value leaves them as they were, and nothing
                                    // here turns them off.
                                    if (value.message.userComputerSettings.sys_auth == "1")
                                    {
                                        App.hostfeatures.enableWindowsAuthentication = true;
                                        App.hostaccesscontrol.enableWindowsAuthentication = true;
                                    }
                                    // BHS and BRI are set to "1" for every user type whenever
                                    // settings arrive.
                                    ini.Write("BHS", "1", "WebLauncher");
                                    ini.Write("BRI", "1", "WebLauncher");
                                    // A sub user gets the server's per-feature values. Each key is
                                    // written only when the server sent a non-empty value, so a
                                    // missing value keeps the key's earlier INI content.
                                    if (userType == "sub user")
                                    {
                                        if (!string.IsNullOrEmpty(value.message.userComputerSettings.file_transfer))
                                        {
                                            if (value.message.userComputerSettings.file_transfer.ToString() == "1")
                                            {
                                                ini.Write("FTAllowed", "1", "WebLauncher");
                                                App.FTAllowed = true;
                                            }
                                            else
                                            {
                                                ini.Write("FTAllowed", "0", "WebLauncher");
                                                App.FTAllowed = false;
                                            }
                                        }
                                        else
                                        {
                                            // When file_transfer is absent or empty, a sub user is
                                            // allowed file transfer by default.
                                            ini.Write("FTAllowed", "1", "WebLauncher");
                                            App.FTAllowed = true;
                                        }
                                        // These keys copy the server string verbatim, so any
                                        // non-empty value, not only "0" or "1", is stored.
                                        if (!string.IsNullOrEmpty(value.message.userComputerSettings.concurrent_remote_sessions))
                                        {
                                            ini.Write("concurrent_remote_sessions", value.message.userComputerSettings.concurrent_remote_sessions.ToString(), "WebLauncher");
                                        }
                                        if (!string.IsNullOrEmpty(value.message.userComputerSettings.remote_reboot))
                                        {
                                            ini.Write("RemoteReboot", value.message.userComputerSettings.remote_reboot.ToString(), "WebLauncher");
                                        }
                                        if (!string.IsNullOrEmpty(value.message.userComputerSettings.session_recording))
                                        {
                                            ini.Write("session_recording", value.message.userComputerSettings.session_recording.ToString(), "WebLauncher");
                                        }
                                        if (!string.IsNullOrEmpty(value.message.userComputerSettings.video_chat_presession))
                                        {
                                            ini.Write("video_chat_presession", value.message.userComputerSettings.video_chat_presession.ToString(), "WebLauncher");
                                        }
                                        if (!string.IsNullOrEmpty(value.message.userComputerSettings.remote_print))
                                        {
                                            ini.Write("remote_print", value.message.userComputerSettings.remote_print, "WebLauncher");
                                        }
                                        if (!string.IsNullOrEmpty(value.message.userComputerSettings.remote_sound))
                                        {
                                            ini.Write("ResumeSound", value.message.userComputerSettings.remote_sound.ToString(), "WebLauncher");
                                        }
                                    }
                                    else
                                    {
                                        // Every user type other than sub user gets every feature
                                        // key set to "1".
                                        ini.Write("FTAllowed", "1", "WebLauncher");
                                        ini.Write("concurrent_remote_sessions", "1", "WebLauncher");
                                        ini.Write("RemoteReboot", "1", "WebLauncher");
                                        ini.Write("session_recording", "1", "WebLauncher");
                                        ini.Write("video_chat_presession", "1", "WebLauncher");
                                        ini.Write("remote_print", "1", "WebLauncher");
                                        ini.Write("ResumeSound", "1", "WebLauncher");
                                        App.FTAllowed = true;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // ExecuteURL reported failure, so no settings are changed.
                    Log.WriteErrorLog("Error getting user type: " + result);
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ GetUserType : " + ex.ToString());
            }
        }
        #endregion
        /// <summary>
        /// Connection worker for the classic viewer. It prepares the command line and INI state,
        /// launches RPCCoreViewer on the UI thread, then blocks up to 180000 ms (three minutes) for
        /// the viewer's close event. Unless IsConnectToCoreViewerPipe is set, it ends the process
        /// with Environment.Exit(0), and it also exits from the outer catch on any unhandled
        /// exception.
        /// </summary>
        public void WorkThreadFunction()
        {
            try
            {
                // The flag is cleared before the watcher threads start, so Event1032Handle and
                // Event1033Handle cannot see a success left over from an earlier run.
                isClassicConnectionSuccess = false;
                IniFile ini = new IniFile("RPCSettings.ini");
                string[] process = App.strCmdLine.Split(' ');
                string HostDescription = string.Empty;
                HostDescription = App.HostDescription;
                if (App.isHostDescUnicode)
                {
                    HostDescription = AlmeVio.MainWindow.Base64Encode(App.HostDescription);
                }
                EventWaitHandleSecurity sec = new EventWaitHandleSecurity();
                // TCP is the default, and it is used without the ":UNATTENDED" suffix whenever
                // either public IP is unknown.
                string strconn = TCP_CONNECTION;

                #region LAN Connection
                if (!string.IsNullOrEmpty(App._HostPublicIP))
                {
                    string HostPublicIp = string.Empty;

                    // A port suffix is dropped, so "host:port" keeps only "host". Only the first
                    // colon is used as the cut point.
                    if (App._HostPublicIP.Contains(":"))
                        HostPublicIp = App._HostPublicIP.Substring(0, App._HostPublicIP.IndexOf(':'));
                    else
                        HostPublicIp = App._HostPublicIP;

                    string ViewerPublicIp = string.Empty;
                    // The viewer's own public IP comes from the IP key of the general INI section.
                    ViewerPublicIp = ini.Read("IP", RPC_INI_SEC_GEN);
                    Log.WriteErrorLog("LAN Enhancement : Host Publp IP : " + HostPublicIp + " Viewer IP : " + ViewerPublicIp);

                    if (!string.IsNullOrEmpty(ViewerPublicIp) && !string.IsNullOrEmpty(HostPublicIp))
                    {
                        // Matching public IPs mean both machines sit behind the same address, so
                        // the LAN tag is chosen. Any difference falls back to TCP.
                        if (ViewerPublicIp == HostPublicIp)
                        {
                            //LAN Connection
                            strconn = LAN_CONNECTION;
                        }
                        else
                        {
                            // TCP Connection
                            strconn = TCP_CONNECTION;
                        }

                        // The suffix is added only when both IPs were present, giving
                        // "<tag>:UNATTENDED".
                        strconn = strconn + ":UNATTENDED";
                        Log.WriteErrorLog("LAN Enhancement : Public IP of Viewer : " + ViewerPublicIp + ", Public IP of Host : " + HostPublicIp + ", Connection going through : " + strconn);
                    }

                    else
                        Log.WriteErrorLog("LAN Enhancement : Public IP of Viewer is Empty (OR) Public IP of Host is Empty");
                }

                else
                    Log.WriteErrorLog("LAN Enhancement : Host Public IP is Empty.");

                #endregion

                // A host that has both a resource and a scheduler id always uses TCP, overriding
                // the LAN decision above.
                if ((!string.IsNullOrEmpty(ResourceUid)) && (!string.IsNullOrEmpty(SchedulerUid)))
                {
                    // Use TCP as default in scheduler host
                    strconn = TCP_CONNECTION;
                    strconn = strconn + ":UNATTENDED";
                    Log.WriteErrorLog("LAN Enhancement : scheduler host making TCP connection as default");
                }
                #region New change implementation for get call to server
                if (!App.bGetUserTypeCalled)
                {
                    App.GetUserTypeThread = new Thread(() => GetUserTypeJson());
                    App.GetUserTypeThread.Start();
                }
                #endregion

                IniFile ini1 = new IniFile("RPCSettings.ini");
                #region[TCP]

                // In the TCP flow, the H265 probe runs first and MessageTo is then started and
                // joined immediately. Both therefore finish before the user-type join and the
                // launch.
                if (strconn.Contains(TCP_CONNECTION))
                {
                    Log.WriteErrorLog("DEBUG_LOG : Its TCP flow");
                    // H265 Support add
                    CheckH265SupportOrNot();
                    App.MsgToThread = new Thread(() => MessageTo());
                    App.MsgToThread.Start();

                    App.MsgToThread.Join();
                }
                #endregion

                #region New change implementation for get call to server
                // The join guarantees that GetUserTypeJson has finished writing App.FTAllowed and
                // the WebLauncher keys before they are read or overwritten below.
                if (!App.bGetUserTypeCalled)
                {
                    //server call
                    App.GetUserTypeThread.Join();
                }
                #endregion

                // When someone other than the owner topic connects, and the owner topic is known,
                // the file-transfer key mirrors App.FTAllowed, but only when App.FirstBestproxy is
                // set. Otherwise permissive defaults are written. A null App.username throws here
                // and reaches the outer catch, which exits the process.
                if (!App.username.Equals(App.OwnerTopicId) && !string.IsNullOrEmpty(App.OwnerTopicId))
                {
                    //Website
                    if (!string.IsNullOrEmpty(App.FirstBestproxy))
                    {
                        if (App.FTAllowed)
                        {
                            ini1.Write("FTAllowed", "1", "WebLauncher");
                        }
                        else if (!App.FTAllowed)
                        {
                            ini1.Write("FTAllowed", "0", "WebLauncher");
                        }
                    }
                }
                else
                {
                    //webD2D
                    ini1.Write("FTAllowed", "1", "WebLauncher");
                    // In this branch these values replace whatever GetUserTypeJson wrote for
                    // RemoteReboot, BRI and BHS.
                    ini1.Write("RemoteReboot", "1", "WebLauncher");
                    ini1.Write("BRI", "1", "WebLauncher");
                    ini1.Write("BHS", "1", "WebLauncher");
                }
                PopulateFlag12Value();

                PopulateSchedulerHostDetails(ResourceSchedulerGroupItem);

                // Flag8 and the host IP are stored under a section named by the decoded machine
                // id.
                ini1.Write("Flag8", App.CmdLineArgs.flag8, Base64Decode(App.MachineId));
                string strHostIp = App.CmdLineArgs.hostIp;
                if (!string.IsNullOrEmpty(strHostIp))
                {
                    ini1.Write("FTHostIPAddress", Base64Decode(strHostIp), AlmeVio.MainWindow.Base64Decode(App.MachineId));
                }
                // The order of these appends sets the final token order: the original arguments,
                // the connection tag, the optional username and password, HOSTDESC_UNICODE when
                // applicable, and LAUNCH_WEB last.
                App.strCmdLine = App.strCmdLine + " " + strconn;

                // The credentials are appended only when both are non-empty, so the command line
                // never carries just one of them.
                if (!string.IsNullOrEmpty(PKUsername) && !string.IsNullOrEmpty(PKPassword))
                {
                    App.strCmdLine = App.strCmdLine + " " + PKUsername + " " + PKPassword;
                }
                // Failures while writing HostDesc.ini are logged and do not stop the launch.
                try
                {
                    Log.WriteErrorLog(App.HostDescription.ToString());
                    string value = string.Empty;
                    value = App.HostDescription;
                    bool isValueBase64 = false;
                    Utilities.ConvertToBase64(value, ref isValueBase64);
                    // For a well-formed string, the round trip through UTF-16 bytes and back
                    // yields the same text. The description is written in Unicode form under a
                    // section named by the decoded machine id.
                    byte[] arr = Encoding.Unicode.GetBytes(value);
                    string _machineid = Base64Decode(App.MachineId);
                    Log.WriteErrorLog("Going to Connect Machine MID [" + _machineid + "]");
                    // App.ProgramDataPath is refreshed from the path key of Path.INI every time
                    // this method runs.
                    IniFileForUnicode objIni2 = new IniFileForUnicode("Path.INI");
                    App.ProgramDataPath = objIni2.Read("path", "Path");
                    string strIniFilePath = App.ProgramDataPath;
                    IniFileForUnicode objIni = new IniFileForUnicode("HostDesc.ini");

                    objIni.WriteUnicode("HostDesc", Encoding.Unicode.GetString(arr), _machineid);
                    Log.WriteErrorLog("After ini updation");

                }

                catch (Exception ex)
                {
                    Log.WriteErrorLog("Exception in writing hostdesc in ini: " + ex.ToString());
                }

                if (App.isHostDescUnicode)
                    App.strCmdLine += " HOSTDESC_UNICODE";

                // LAUNCH_WEB is always the last token appended before launch.
                App.strCmdLine += " LAUNCH_WEB";

                #region [1032] Wait for (client) coreviewer response of pipe client connection

                {
                    // The 1032 and 1033 watchers are started before the viewer is launched, so
                    // both named events already exist and are being waited on when the viewer may
                    // signal them.
                    try
                    {
                        //wait for coreviewer evnt 
                        Thread thread = new Thread(Event1032Handle);
                        thread.Start();
                        Log.WriteErrorLog("Started Event1032Handle");
                    }
                    catch (Exception ex)
                    {
                        Log.WriteErrorLog("Event1033Handle exception: " + ex.ToString());
                    }
                }
                #endregion

                #region [1033] Wait for (client) coreviewer response of pipe client connection

                {
                    try
                    {
                        //wait for coreviewer evnt 
                        Thread thread = new Thread(Event1033Handle);
                        thread.Start();
                        Log.WriteErrorLog("Started Event1033Handle");
                    }
                    catch (Exception ex)
                    {
                        Log.WriteErrorLog("Event1033Handle exception: " + ex.ToString());
                    }
                }
                #endregion
                Log.WriteErrorLog("HostDesc: " + HostDescription.ToString());
                ini.Write("Applauncher_ErrorMessage", "", HostDescription);

                ini.Write("Applauncher_BlockConenctSeconds", "", HostDescription);

                bool isBase64Value = false;
                string sencHD = string.Empty;
                string SRetrieveBase64Value = string.Empty;

                // An empty Flag5 becomes "0", so only an explicit "10" triggers the max-connection
                // dialog.
                if (string.IsNullOrEmpty(App._Flag5))
                    App._Flag5 = "0";

                #region Unicode HostDescription
                bool isUnicodeHD = false;
                // Only the out flag is used here. The encoded result is discarded and recomputed
                // in each write below.
                Utilities.ConvertToBase64(App.HostDescription, ref isUnicodeHD);
                // A Unicode description stores its per-host keys under a section named by the
                // description's Base64 form. Each call resets isBase64Value first because the flag
                // is passed by reference.
                if (isUnicodeHD)
                {
                    ini.Write("HostOSDetails", App.HostOSVersionDetail, Utilities.ConvertToBase64(App.HostDescription, ref isBase64Value));
                    isBase64Value = false;
                    ini.Write("HostOS", App.IsHostOSSet.ToString(), Utilities.ConvertToBase64(App.HostDescription, ref isBase64Value));
                    isBase64Value = false;
                    SRetrieveBase64Value = Utilities.ConvertToBase64(App.HostDescription, ref isBase64Value);
                    isBase64Value = false;
                    ini.Write("UnicodeHD", "1", AlmeVio.MainWindow.Base64Decode(App.MachineId));
                    isBase64Value = false;
                    ini.Write("UnicodeHD", "1", Utilities.ConvertToBase64(App.HostDescription, ref isBase64Value));
                    // sencHD receives the UTF-8 Base64 form of the value returned by
                    // ConvertToBase64.
                    EncryptPasswords(SRetrieveBase64Value, ref sencHD);
                }
                else
                {
                    //Check for special characters
                    isBase64Value = false;
                    // A description with special characters also uses the Base64-named section. A
                    // plain description is used directly as the section name and gets UnicodeHD
                    // "0".
                    if (Utilities.IsSpecialCharacter(App.HostDescription, ref isBase64Value))
                    {
                        isBase64Value = false;
                        ini.Write("HostOS", App.IsHostOSSet.ToString(), Utilities.ConvertToBase64(App.HostDescription, ref isBase64Value));
                        ini.Write("UnicodeHD", "1", AlmeVio.MainWindow.Base64Decode(App.MachineId));
                        isBase64Value = false;
                        ini.Write("UnicodeHD", "1", Utilities.ConvertToBase64(App.HostDescription, ref isBase64Value));
                        isBase64Value = false;
                        ini.Write("UnicodeHD", "1", Utilities.ConvertToBase64(App.HostDescription, ref isBase64Value));
                        isBase64Value = false;
                        ini.Write("HostOSDetails", App.HostOSVersionDetail, Utilities.ConvertToBase64(App.HostDescription, ref isBase64Value));
                        isBase64Value = false;
                    }
                    else
                    {
                        ini.Write("HostOS", App.IsHostOSSet.ToString(), App.HostDescription);
                        ini.Write("HostOSDetails", App.HostOSVersionDetail, App.HostDescription);
                        ini.Write("UnicodeHD", "0", App.HostDescription);
                    }
                    // SRetrieveBase64Value is set here only on this branch and holds the raw
                    // description.
                    SRetrieveBase64Value = App.HostDescription;
                    EncryptPasswords(App.HostDescription, ref sencHD);
                }
                // These keys are written for every description type, under the raw description and
                // under the decoded machine id.
                ini.Write("HostMachineID", AlmeVio.MainWindow.Base64Decode(App.MachineId), App.HostDescription);
                ini.Write("HostOS", App.IsHostOSSet.ToString(), AlmeVio.MainWindow.Base64Decode(App.MachineId));
                #endregion
                /* Seperated below writes outside of if else condition, to make sure it executes irrespective 
                 * of unicode or ascii to support deep integration*/
                ini.Write("UnicodeHD", "1", AlmeVio.MainWindow.Base64Decode(App.MachineId));
                isBase64Value = false;
                ini.Write("UnicodeHD", "1", Utilities.ConvertToBase64(App.HostDescription, ref isBase64Value));
                ini.Write("HostOSDetails", App.HostOSVersionDetail, AlmeVio.MainWindow.Base64Decode(App.MachineId));
                try
                {
                    // A null WebLoggedinUser or OwnerTopicId throws here. This catch logs it and
                    // the launch continues.
                    Log.WriteErrorLog("Loggedinemail: " + App.WebLoggedinUser.ToString());
                    Log.WriteErrorLog("OwnerTopicId: " + App.OwnerTopicId.ToString());
                    App.IsTopic.ToString();
                }
                catch (Exception ex)
                {
                    Log.WriteErrorLog("Exception @ writing ini values: " + ex.ToString());
                }
                try
                {
                    // Invoke blocks this worker until the UI-thread lambda returns, including any
                    // modal dialog it shows. The close-event wait therefore starts only after the
                    // launch attempt or the message has finished.
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        try
                        {
                            // Every running RPCCoreViewer window title is compared with the host
                            // description to detect a session that is already open for the same
                            // host.
                            string[] allTitles = Array.ConvertAll(System.Diagnostics.Process.GetProcessesByName("RPCCoreViewer"), p => p.MainWindowTitle);
                            foreach (var argument in allTitles)
                            {
                                try
                                {
                                    if (argument != null)
                                    {
                                        // The last 11 characters of the title are dropped before
                                        // comparing. A title shorter than 11 characters throws,
                                        // and the inner catch silently skips that process.
                                        string tmpHostDesc = argument.Substring(0, argument.Length - 11);
                                        Log.WriteErrorLog("Hostdescription: " + App.HostDescription.ToString());
                                        if (tmpHostDesc == App.HostDescription.ToString())
                                        {
                                            // This runs on the UI thread already, so the nested
                                            // Invoke executes inline.
                                            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                                            {
                                                objAnimationWindow.Hide();
                                                RPCMessageBox msgbox = new RPCMessageBox(this, true, MessageBoxOperationType.None)
                                                { txtMessage = { Text = ZaldaRio.Properties.strings.Strings_ConnAlreadyRun } };
                                                msgbox.ShowDialog();
                                            }));
                                            // Returning leaves the lambda without launching, but
                                            // the worker still waits on the close event
                                            // afterwards.
                                            return;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                        }
                        // Max Limit change
                        if (App._Flag5 != null && App._Flag5 == "10")
                        {
                            // A Flag5 of "10" shows the max-connection dialog instead of
                            // launching.
                            objAnimationWindow.Hide();
                            RPCMessageBox msgbox = new RPCMessageBox(this, true, MessageBoxOperationType.None)
                            {
                                Width = 320,
                                Height = 160,
                                txtMessage =
                                {
                                    Width = 290,
                                    Text = ZaldaRio.Properties.strings.Strings_MaxConnReached
                                }
                            };
                            msgbox.ShowDialog();
                        }
                        else
                        {
                            // The pipe name is built from the host's macId and stored under that
                            // macId's section before the viewer starts.
                            string strpipename = "ApplauncherPipe_" + objHostDetails.macId;
                            ini.Write("Pipe", strpipename, objHostDetails.macId);

                            //check if coreviewer should be listening to event so that host connect dependency checker kills the connection if coreviewer didnts listen to that.
                            if (IsConnectToCoreViewerPipe)
                            {
                                // The pipe listener is started only when IsConnectToCoreViewerPipe
                                // is set. The same flag later stops the Environment.Exit at the
                                // end of this method.
                                Log.WriteErrorLog("Connecting and listening to coreviewer Pipe");
                                Thread WaitForCoreviewerPipeConnection = new Thread(() => ListenToCoreviewerPipe());
                                // The listener thread runs in a single-threaded apartment.
                                WaitForCoreviewerPipeConnection.SetApartmentState(ApartmentState.STA);
                                WaitForCoreviewerPipeConnection.Start();
                            }
                            // The fully extended App.strCmdLine is handed to LauchRPCCoreViewer.
                            LauchRPCCoreViewer(App.strCmdLine);
                        }
                    }));
                }
                catch (Exception ex)
                {
                    Log.WriteErrorLog("Exception @ launch/check coreviewer:" + ex.ToString());
                }
                // Everyone gets full control, so a viewer process running under another account
                // can open and signal this global event.
                sec.AddAccessRule(new EventWaitHandleAccessRule("Everyone", EventWaitHandleRights.FullControl, AccessControlType.Allow));
                bool result;

                // The manual-reset event is named "Global\WaitForAppLauncherClose" plus the local
                // HostDescription, which is Base64-encoded for Unicode descriptions. The result
                // flag reports whether this call created it.
                EventWaitHandle WaitForAppLauncherClose = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\WaitForAppLauncherClose" + HostDescription, out result, sec);
                Log.WriteErrorLog("WaitForAppLauncherClose Wait Event Created value " + result);
                // WaitOne returns false after 180000 ms, which is three minutes, without a signal.
                // The handle is closed right after.
                bool isCloseSignalled = WaitForAppLauncherClose.WaitOne(180000);
                WaitForAppLauncherClose.Close();
                Log.WriteErrorLog("Got event from CoreViewer WaitForAppLauncherClose closing " + HostDescription + ", signalled " + isCloseSignalled);
                string CloseValuecheck = ini.Read("Applauncher_ErrorMessage", HostDescription);
                Log.WriteErrorLog("Applauncher_ErrorMessage Value from INI : " + CloseValuecheck.ToString());
                // Success is any value containing "Success" in any case, or a signalled close with
                // no value. A timeout with no value counts as failure, and so does a value such as
                // "WrongKey".
                if (Utilities.ContainsWithIgnoreCase(CloseValuecheck, "Success", StringComparison.OrdinalIgnoreCase) || (isCloseSignalled && string.IsNullOrWhiteSpace(CloseValuecheck)))
                {
                    isClassicConnectionSuccess = true;
                }
                // Only a non-empty value is parsed. Note that the switch there matches
                // case-sensitively and exactly.
                if (!string.IsNullOrEmpty(CloseValuecheck))
                {
                    ParseMessageFromClassicViewer(CloseValuecheck,HostDescription);
                }

                // Authentication-failure branches already hid the animation before their dialog,
                // so it is hidden here only otherwise.
                if (!App.IsAuthenticationFail)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        objAnimationWindow.Hide();
                    }));
                }
                // Without the pipe listener, the process ends here and the watcher threads end
                // with it.
                if (!IsConnectToCoreViewerPipe)
                {
                    Log.WriteErrorLog($"IsDeepIntegration = {IsConnectToCoreViewerPipe} ,calling  Environment.Exit(0)");
                    Environment.Exit(0);
                    System.Windows.Application.Current.Shutdown();
                }
            }
            catch (Exception ex)
            {
                // Any unhandled error in the flow ends the process as well.
                Log.WriteErrorLog("error wait for event " + ex.Message);
                System.Environment.Exit(0);
                System.Windows.Application.Current.Shutdown();
            }
        }

        // H265 Support add
        private void CheckH265SupportOrNot()
        {
            // Launches the viewer with the single argument "H265", then waits on the unsecured
            // global event "Global\H265CheckCompleted". WaitOne's result is not checked, so
            // control moves on after at most 2000 ms, two seconds, whether or not the event was
            // signalled, and the log line is written either way.
            try
            {
                LauchRPCCoreViewer("H265");
                EventWaitHandle H265WaitForAppLauncherClose = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\H265CheckCompleted");
                H265WaitForAppLauncherClose.WaitOne(2000);
                H265WaitForAppLauncherClose.Close();
                Log.WriteErrorLog($"Recevied event from coreviewer H265 CheckCompleted");
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog($"E @ CheckH265SupportOrNot {ex.ToString()}");
            }
        }

        /// <summary>
        /// Turns the UTF-8 bytes of plainPwd into Base64, for example "ab" to "YWI=". A null input
        /// throws from GetBytes.
        /// </summary>
        public void EncryptPasswords(string plainPwd, ref string encPwd)
        {
            var plainTextBytes = Encoding.UTF8.GetBytes(plainPwd);
            encPwd = Convert.ToBase64String(plainTextBytes);
        }

        /// <summary>
        /// Reverses EncryptPasswords, for example "YWI=" back to "ab". Text that is not valid
        /// Base64 makes FromBase64String throw a FormatException.
        /// </summary>
        public void DecryptPasswords(string encPwd, ref string decPwd)
        {
            var base64EncodedBytes = Convert.FromBase64String(encPwd);
            decPwd = System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
        }

        /// <summary>
        /// Maps the viewer's result string, read from Applauncher_ErrorMessage, to
        /// App.IsAuthenticationFail and a dialog. Any value that does not exactly match a case,
        /// including a different letter case, changes nothing. It runs on the worker thread, and
        /// each Invoke blocks until its modal dialog is closed.
        /// </summary>
        public void ParseMessageFromClassicViewer(string value, string hostdesc)
        {
            try
            {
                switch (value)
                {
                    case "WrongKey":
                        {
                            // The failure cases share the same opening steps: mark authentication
                            // as failed, delete the saved host description and remove stored
                            // credentials before showing anything.
                            App.IsAuthenticationFail = true;
                            Log.WriteErrorLog("CloseValuecheck event Value: WrongKey");
                            Log.WriteErrorLog("Host Authentication failed so clearing Auth");
                            /* Delete hostdesc */
                            ZaldaRio.ReadWriteHostDetails.DeleteHostDesc(App.HostDescription, "");
                            RemoveCredentialFromJson();
                            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                            {

                                IniFile ini = new IniFile("RPCSettings.ini");
                                string SMsecvalue = ini.Read("Applauncher_BlockConenctSeconds", hostdesc);
                                int iValue = 0;
                                bool isConveted = int.TryParse(SMsecvalue, out iValue);
                                string SRetrieveValue = ZaldaRio.Properties.strings.String_TooManyFailedAttempts + " " + TimeSpan.FromSeconds(iValue).ToString() + "s";
                                // A positive number of seconds records the retry time through
                                // BlockTime and shows the countdown, for example 125 seconds as
                                // "00:02:05s". A missing, non-numeric or zero value shows the
                                // two-minute invalid-key message instead.
                                if (isConveted && iValue > 0)
                                {
                                    // The returned text is only logged. The dialog rebuilds the
                                    // same wording itself.
                                    SRetrieveValue = BlockTime(iValue, hostdesc);
                                    Log.WriteErrorLog("SRetVal :" + SRetrieveValue);
                                    if (iValue > 0)
                                    {
                                        // This already runs on the UI thread, so this Invoke
                                        // executes inline.
                                        System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                                        {
                                            objAnimationWindow.Hide();
                                            RPCMessageBox msgbox = new RPCMessageBox(this, true, MessageBoxOperationType.None)
                                            { txtMessage = { Text = ZaldaRio.Properties.strings.String_TooManyFailedAttempts + " " + TimeSpan.FromSeconds(iValue).ToString() + "s" } };
                                            msgbox.ShowDialog();
                                        }));
                                    }
                                }
                                else
                                {
                                    objAnimationWindow.Hide();
                                    RPCMessageBox msgbox = new RPCMessageBox(this, true, MessageBoxOperationType.None)
                                    { txtMessage = { Text = ZaldaRio.Properties.strings.String_InvalidKeyTryAfter2Minutes } };
                                    msgbox.ShowDialog();
                                }
                            }));
                        }
                        break;
                    case "WrongAuth":
                        {
                            App.IsAuthenticationFail = true;
                            Log.WriteErrorLog("CloseValuecheck event Value: WrongAuth");
                            Log.WriteErrorLog("Host Authentication failed so clearing Auth");
                            /* Delete hostdesc */
                            ZaldaRio.ReadWriteHostDetails.DeleteHostDesc(App.HostDescription, "");
                            RemoveCredentialFromJson();
                            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                IniFile ini = new IniFile("RPCSettings.ini");
                                string SMsecvalue = ini.Read("Applauncher_BlockConenctSeconds", hostdesc);
                                int iValue = 0;
                                // The parsed seconds are not used. This case always shows the
                                // invalid user-or-password message.
                                int.TryParse(SMsecvalue, out iValue);
                                string SRetrieveValue = ZaldaRio.Properties.strings.String_TooManyFailedAttempts + " " + TimeSpan.FromSeconds(iValue).ToString() + "s";
                                objAnimationWindow.Hide();
                                RPCMessageBox msgbox = new RPCMessageBox(this, true, MessageBoxOperationType.None)
                                { txtMessage = { Text = ZaldaRio.Properties.strings.String_InvalidUSerOrPass } };
                                msgbox.ShowDialog();
                            }));
                        }
                        break;
                    case "UnableToConnect":
                        {
                            App.IsAuthenticationFail = true;
                            Log.WriteErrorLog("CloseValuecheck event Value: UnableToConnect");
                            Log.WriteErrorLog("Host Authentication failed so clearing Auth");
                            /* Delete hostdesc */
                            ZaldaRio.ReadWriteHostDetails.DeleteHostDesc(App.HostDescription, "");
                            RemoveCredentialFromJson();
                            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                IniFile ini = new IniFile("RPCSettings.ini");
                                string SMsecvalue = ini.Read("Applauncher_BlockConenctSeconds", hostdesc);
                                int iValue = 0;
                                bool isConveted = int.TryParse(SMsecvalue, out iValue);
                                string SRetrieveValue = ZaldaRio.Properties.strings.String_TooManyFailedAttempts + " " + TimeSpan.FromSeconds(iValue).ToString() + "s";
                                if (isConveted && iValue > 0)
                                {
                                    // The retry time is recorded, but the returned text is
                                    // discarded.
                                    BlockTime(iValue, hostdesc);
                                    if (iValue > 0)
                                    {
                                        objAnimationWindow.Hide();
                                        RPCMessageBox msgbox = new RPCMessageBox(this, true, MessageBoxOperationType.None)
                                        { txtMessage = { Text = ZaldaRio.Properties.strings.String_TooManyFailedAttempts + " " + TimeSpan.FromSeconds(iValue).ToString() + "s" } };
                                        msgbox.ShowDialog();
                                    }
                                }
                                else
                                {
                                    objAnimationWindow.Hide();
                                    RPCMessageBox msgbox = new RPCMessageBox(this, true, MessageBoxOperationType.None)
                                    { txtMessage = { Text = ZaldaRio.Properties.strings.String_UnableToConnect } };
                                    msgbox.ShowDialog();
                                }
                            }));
                        }
                        break;

                    case "Blocked":
                        {
                            App.IsAuthenticationFail = true;
                            Log.WriteErrorLog("CloseValuecheck event Value: Blocked");
                            Log.WriteErrorLog("Host Authentication failed so clearing Auth");
                            /* Delete hostdesc */
                            ZaldaRio.ReadWriteHostDetails.DeleteHostDesc(App.HostDescription, "");
                            RemoveCredentialFromJson();
                            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                            {

                                IniFile ini = new IniFile("RPCSettings.ini");
                                string SMsecvalue = ini.Read("Applauncher_BlockConenctSeconds", hostdesc);
                                int iValue = 0;
                                bool isConveted = int.TryParse(SMsecvalue, out iValue);
                                // This literal is never shown. The dialogs use the localized
                                // strings.
                                string SRetrieveValue = "Too many failed attempts. Try in " + TimeSpan.FromSeconds(iValue).ToString() + "s";
                                if (isConveted && iValue > 0)
                                {
                                    BlockTime(iValue, hostdesc);
                                    if (iValue > 0)
                                    {
                                        objAnimationWindow.Hide();
                                        RPCMessageBox msgbox = new RPCMessageBox(this, true, MessageBoxOperationType.None)
                                        { txtMessage = { Text = ZaldaRio.Properties.strings.String_TooManyFailedAttempts + " " + TimeSpan.FromSeconds(iValue).ToString() + "s" } };
                                        msgbox.ShowDialog();
                                    }
                                }
                                else
                                {
                                    objAnimationWindow.Hide();
                                    RPCMessageBox msgbox = new RPCMessageBox(this, true, MessageBoxOperationType.None)
                                    { txtMessage = { Text = ZaldaRio.Properties.strings.String_FailedAttemptsTryAgain } };
                                    msgbox.ShowDialog();
                                }
                            }));
                            // After the dialog closes, the worker waits another 10 seconds before
                            // WorkThreadFunction continues toward hiding the animation or exiting.
                            Thread.Sleep(10000);
                        }
                        break;
                    case "Success":
                        {
                            // Only an exact "Success" clears the failure flag.
                            // WorkThreadFunction's own success test is a case-insensitive
                            // contains.
                            App.IsAuthenticationFail = false;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Close Check exception: " + ex.ToString());
            }
        }

        // Calculates remaining block / ban time
        public string BlockTime(int secs, string HostDescription = "")
        {
            // Builds the "too many failed attempts" message for secs and stores "<now +
            // secs>|<message>" as ConnectAllowTime under the HostDescription section. For example,
            // 125 gives "... 00:02:05s". The try path writes even when HostDescription is empty,
            // and the catch path writes only when it is non-empty.
            IniFile ini = new IniFile("RPCSettings.ini");
            int sec = 0;
            int min = 0;
            int hr = 0;
            string retValsuccess = string.Empty;

            Log.WriteErrorLog($"Coreviewer PipeData - BlcokTime in seconds [{secs.ToString()}]");

            try
            {
                // TimeSpan.ToString gives hh:mm:ss for values under a day, so 125 becomes
                // "00:02:05". A full day or more adds a day prefix.
                retValsuccess = ZaldaRio.Properties.strings.String_TooManyFailedAttempts + " " + TimeSpan.FromSeconds(secs).ToString() + "s";
                Log.WriteErrorLog($"Coreviewer PipeData - BlcokTime Format Message [{retValsuccess}]");

                // Write Connect Retry Time after Wrong password
                double seconds = Convert.ToDouble((secs).ToString());
                // The allowed time is local time plus secs, stored in the current culture's
                // DateTime format.
                DateTime presDate = DateTime.Now;
                DateTime newDate = presDate.AddSeconds(seconds);

                ini.Write("ConnectAllowTime", newDate.ToString() + "|" + retValsuccess.ToString(), HostDescription);

            }
            catch (Exception ex)
            {
                Log.WriteErrorLog($"Exception @ BlockTime Parsing [{ex.ToString()}]");
                // The fallback splits the value by hand: 3725 gives sec 5, then secs 62, min 2, hr
                // 1, which formats as "01:02:05".
                sec = secs % 60;
                secs = secs / 60;
                min = secs % 60;
                hr = secs / 60;
                retValsuccess = ZaldaRio.Properties.strings.String_TooManyFailedAttempts + " " + String.Format("{0:D2}:{1:D2}:{2:D2}", hr, min, sec) + "s";

                if (!string.IsNullOrEmpty(HostDescription))
                {
                    // Rebuilding the seconds from hr, min and sec yields the original count, so
                    // 3725 again here.
                    double seconds = hr * 3600 + min * 60 + sec;
                    DateTime presDate = DateTime.Now;
                    DateTime newDate = presDate.AddSeconds(seconds);
                    ini.Write("ConnectAllowTime", newDate.ToString() + "|" + secs.ToString(), HostDescription);
                }
            }
            // This is the message text from whichever path ran.
            return retValsuccess;
        }

        // Connect to Host Dependency Checker >> Message to Viewer SET_APPLAUNCHER_EVENT Fail Handle
        public void Event1033Handle()
        {
            // Waits with no timeout on the global manual-reset event "Global\SetAppLauncher1033"
            // plus the raw App.HostDescription, created with full control for Everyone. Once
            // signalled, it shows the waiting-for-remote-user message, sleeps three minutes, and
            // shows connection refused unless isClassicConnectionSuccess has become true by then.
            try
            {
                IniFile ini = new IniFile("RPCSettings.ini");
                string[] process = App.strCmdLine.Split(' ');
                string HostDescription = App.HostDescription;

                EventWaitHandleSecurity sec = new EventWaitHandleSecurity();
                sec.AddAccessRule(new EventWaitHandleAccessRule("Everyone", EventWaitHandleRights.FullControl, AccessControlType.Allow));
                bool result;
                EventWaitHandle EvWaitForAppLauncher1033Handle = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\SetAppLauncher1033" + HostDescription, out result, sec);
                Log.WriteErrorLog("Event Created WaitingForRemoteUser 1033" + result);
                Log.WriteErrorLog(HostDescription);
                // There is no timeout, so this thread stays blocked until the viewer signals or
                // the process exits.
                EvWaitForAppLauncher1033Handle.WaitOne();
                Log.WriteErrorLog("Got event from coreviewer WaitForAppLauncher1033Handle" + HostDescription);
                CodecMsgWaitingForRemoteUser();
                // Sleeping 180000 ms, three minutes, matches the main close-event wait, so the
                // success flag has normally been settled before it is checked.
                Thread.Sleep(180000);

                if (!isClassicConnectionSuccess)
                {
                    Log.WriteErrorLog("Event not recevied from coreviewer showing Connection Refused Message" + HostDescription);
                    //If response not received from coreviewer,Launch connection refused message
                    ConnectionRefusedMessage();
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Event 1033exception: " + ex.ToString());
            }

        }

        /// <summary>
        /// Waits with no timeout on "Global\SetAppLauncher1032" plus the raw App.HostDescription,
        /// then shows the connection-refused message. ConnectionRefusedMessage itself returns early
        /// if the connection has already succeeded.
        /// </summary>
        public void Event1032Handle()
        {
            try
            {
                string HostDescription = App.HostDescription;

                EventWaitHandleSecurity sec = new EventWaitHandleSecurity();
                sec.AddAccessRule(new EventWaitHandleAccessRule("Everyone", EventWaitHandleRights.FullControl, AccessControlType.Allow));
                bool result;
                // Everyone gets full control of the event so the viewer process can signal it.
                // Manual reset keeps it signalled once set.
                EventWaitHandle EvWaitForAppLauncher1032Handle = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\SetAppLauncher1032" + HostDescription, out result, sec);
                Log.WriteErrorLog("Event Created value 1032" + result);
                EvWaitForAppLauncher1032Handle.WaitOne();
                Log.WriteErrorLog("Got event from coreviewer WaitForAppLauncher1032Handle" + HostDescription);
                ConnectionRefusedMessage();
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Event 1032 exception: " + ex.ToString());
            }
        }

        /// <summary>
        /// Shows the remote-refused dialog on the UI thread unless isClassicConnectionSuccess is
        /// already true. It is called from both watcher threads, and any exception is swallowed.
        /// </summary>
        private void ConnectionRefusedMessage()
        {
            try
            {
                if (isClassicConnectionSuccess)
                {
                    return;
                }
                // Invoke blocks the calling watcher thread until the modal dialog is closed.
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    objAnimationWindow.Hide();
                    RPCMessageBox msgbox = new RPCMessageBox(this, true, MessageBoxOperationType.None);

                    msgbox.txtMessage.Text = ZaldaRio.Properties.strings.String_ConnFailedRemoteRefused;
                    msgbox.ShowDialog();
                    return;
                }));
            }
            catch (Exception ex)
            {
            }
        }
    }
}
