/*
 * Prepares and starts a remote connection from the main window. InitializeRPCOpener closes any
 * earlier codec timer and socket, warns when a viewer window for the same host is already open,
 * records proxies, owner and host details in RPCSettings.ini, settles host authentication from
 * stored credentials or a prompt, rewrites the third token of App.strCmdLine, and then hands off
 * to WorkThreadFunction on a new thread. MessageTo builds a MESSAGE_TO connect request as a
 * hand-assembled JSON string and sends it over the shared App.WebSocketClient. If no connected
 * client exists, it first creates one for the broker address from GetBrokerUrl, using the proxy
 * from GetProxyDetails. GetPublicIP and the two GET helpers use a 12-second timeout and a user
 * agent that ends with the product version from the ini file. VersionCheckForManyToOne compares
 * the host version with a minimum chosen per host OS type, and the result sets the message's
 * unicode flag.
 */
using CalvaBexAppLauncher;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.Net.Security;
using System.Runtime.Serialization.Json;
using System.Management;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Web.Script.Serialization;
using System.Diagnostics;
using System.Security.Principal;
using WebSocketClient;
using System.ServiceProcess;
using ZaldaRio;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Net.Sockets;
using ZaldaRio.Properties;

namespace AlmeVio
{
    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// Encodes the text as UTF-8 bytes and then as Base64, so "ab" becomes "YWI=". MessageTo
        /// uses it for host descriptions that are flagged as unicode.
        /// </summary>
        public static string Base64Encode(string plainText)
        {
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return System.Convert.ToBase64String(plainTextBytes);
        }

        /// <summary>
        /// Returns the inside of a JSON string literal. JavaScriptSerializer writes the value with
        /// its surrounding quotes and escapes, and the Substring drops the first and last
        /// character. For example, a"b serializes to "a\"b" and comes back as a\"b, ready to place
        /// between the quotes that MessageTo adds.
        /// </summary>
        internal static string JsonEscape(string value)
        {
            // Null turns into an empty string, so callers can splice any App field into the
            // message without checking it first.
            if (value == null)
            {
                return string.Empty;
            }
            string quoted = new JavaScriptSerializer().Serialize(value);
            return quoted.Substring(1, quoted.Length - 2);
        }
        /// <summary>
        /// Sends a GET and returns true only for a 200 response whose content type mentions JSON;
        /// the body is then placed in result. Any other response closes the connection, sets result
        /// to "NO INTERNET" and returns false. GetResponse throws WebException for error status
        /// codes and timeouts; the catch turns those into false and leaves result with whatever the
        /// caller passed in.
        /// </summary>
        private bool ExecuteGetURL(String url, ref String result)
        {
            bool returnVal = true;
            try
            {
                HttpWebRequest client = (HttpWebRequest)WebRequest.Create(url);
                // Timeout is in milliseconds, so 12000 allows 12 seconds for the whole request.
                client.Timeout = 12000;
                client.Method = "GET";
                string userAgent = "CalvaBex Windows:";
                // The user agent version comes from the ProductVersion key in RPCSettings.ini,
                // with a fixed fallback when the key is missing or empty.
                IniFile ini = new IniFile("RPCSettings.ini");
                string productVersion = ini.Read("ProductVersion", RPC_INI_SEC_GEN);
                if (string.IsNullOrEmpty(productVersion))
                {
                    productVersion = "7.6.21";
                }
                // The result is the fixed prefix followed by the version, for example the prefix
                // plus 7.6.21 when the ini has no value.
                client.UserAgent = userAgent + productVersion;
                HttpWebResponse response = (HttpWebResponse)client.GetResponse();
                if (response != null)
                {
                    string type = response.ContentType.ToString();
                    bool isJson = false;
                    // This is a substring test, so "application/json; charset=utf-8" also counts
                    // as JSON, and so does the spaced form of the type.
                    if (type.Contains("application / json") || type.Contains("application/json"))
                    {
                        isJson = true;
                    }

                    if (response.StatusCode == HttpStatusCode.OK && isJson)
                    {
                        // The using block disposes both the response and the reader, but only on
                        // this success branch.
                        using (response)
                        using (StreamReader s = new StreamReader(response.GetResponseStream()))
                        {
                            result = s.ReadToEnd();
                        }
                        returnVal = true;
                    }
                    else
                    {
                        // This branch sits outside the using block, so the response has to be
                        // closed here by hand.
                        response.Close();
                        result = "NO INTERNET";
                        returnVal = false;
                    }
                }
                else
                {
                    result = "NO INTERNET";
                    returnVal = false;
                }
            }
            catch (Exception ex)
            {
                // On an exception, result keeps whatever the caller passed in, so callers must
                // rely on the return value alone.
                returnVal = false;
            }
            return returnVal;
        }

        /// <summary>
        /// Like ExecuteGetURL, but it accepts any content type. It returns true only when the
        /// status is 200 and the body is not empty. A 200 response with an empty body returns false
        /// and leaves response untouched. Exceptions are logged and give false.
        /// </summary>
        public bool ExecuteGetUrl(string sUrl, string postData, ref string response)
        {

            bool sReturn = false;
            try
            {
                // This setting applies to the whole process, so every later request in it,
                // including those from ExecuteGetURL, is limited to TLS 1.2.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                HttpWebRequest new_HttpWebRequest = null;
                if (!string.IsNullOrEmpty(postData))
                {
                    new_HttpWebRequest = (HttpWebRequest)System.Net.WebRequest.Create(sUrl + "?" + postData);
                }
                else
                {
                    new_HttpWebRequest = (HttpWebRequest)System.Net.WebRequest.Create(sUrl);
                }
                IniFile ini = new IniFile("RPCSettings.ini");
                string productVersion = ini.Read("ProductVersion", RPC_INI_SEC_GEN);
                if (string.IsNullOrEmpty(productVersion))
                {
                    productVersion = "7.6.21";
                }
                new_HttpWebRequest.Timeout = 12000;
                new_HttpWebRequest.Method = "GET";
                new_HttpWebRequest.ContentType = "application/x-www-form-urlencoded";
                new_HttpWebRequest.UserAgent = "CalvaBex Windows:" + productVersion;

                string respData = string.Empty;
                // The using block disposes the response; the stream the reader wraps belongs to
                // it.
                using (HttpWebResponse webResponse = (HttpWebResponse)new_HttpWebRequest.GetResponse())
                {
                    if (webResponse != null && webResponse.StatusCode == HttpStatusCode.OK)
                    {
                        respData = new StreamReader(webResponse.GetResponseStream()).ReadToEnd();
                        // An empty body keeps sReturn false, so an empty reply cannot pass for a
                        // valid one.
                        if (!string.IsNullOrEmpty(respData))
                        {
                            response = respData;
                            sReturn = true;
                        }
                    }
                    else
                    {
                        response = "NO INTERNET";
                        sReturn = false;
                    }
                }

            }
            catch (WebException ex)
            {

                if (ex != null)
                {
                    Log.WriteErrorLog("Exception @ ExecuteGetUrl Webex : " + ex.ToString());
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception @ ExecuteGetUrl " + ex.ToString());
            }
            return sReturn;
        }

        /// <summary>
        /// Sends the connect request for the current host over the broker WebSocket. It finds the
        /// viewer's public IP, reads the proxy, resolution, print and H265 settings, and picks the
        /// video format and unicode flags. It creates the socket client when none is connected,
        /// waits for the user-type lookup if needed, and sends the message only when the client
        /// reports that it is connected.
        /// </summary>
        private void MessageTo()
        {
            Log.WriteErrorLog("Sending MESSAGE_TO to Host");
            // Holds the IP text for the "ip" field. It stays empty if both lookups succeed but
            // return nothing.
            string hexIp = "";
            IniFile rpcSettings = new IniFile("RPCSettings.ini");

            Log.WriteErrorLog("RPC Writing PublicIP 1");
            string storedIP = rpcSettings.Read("IP", RPC_INI_SEC_GEN);
            if (string.IsNullOrEmpty(storedIP) || storedIP == "1.1.1.1")
            {
                string iP = GetPublicIP();
                Log.WriteErrorLog("RPC Writing PublicIP 2");
                if (!string.IsNullOrEmpty(iP))
                {
                    Log.WriteErrorLog("RPC Writing PublicIP ");
                    // Trailing newlines are trimmed before the value is stored. The value is then
                    // read back, so the message carries exactly what the ini file holds.
                    rpcSettings.Write("IP", iP.Trim('\n'), RPC_INI_SEC_GEN);
                    hexIp = rpcSettings.Read("IP", RPC_INI_SEC_GEN);
                    Log.WriteErrorLog("RPC printing PublicIP " + hexIp);
                }
                else
                {
                    try
                    {
                        // A second lookup runs through a plain-text public IP echo service
                        // whenever GetPublicIP returns an empty string.
                        iP = new WebClient().DownloadString("http://icanhazip.com/");
                        Log.WriteErrorLog("RPC printing PublicIP 3 " + hexIp);
                        if (!string.IsNullOrEmpty(iP))
                        {
                            rpcSettings.Write("IP", iP.Trim('\n'), RPC_INI_SEC_GEN);
                            hexIp = rpcSettings.Read("IP", RPC_INI_SEC_GEN);
                        }
                    }
                    catch (Exception)
                    {
                        // When both lookups fail, the placeholder is stored and used, so the "ip"
                        // field is not left empty on this path.
                        rpcSettings.Write("IP", "1.1.1.1", RPC_INI_SEC_GEN);
                        hexIp = "1.1.1.1";

                    }
                }
            }
            else
            {
                // Reuses the stored IP instead of making a network call.
                hexIp = rpcSettings.Read("IP", RPC_INI_SEC_GEN);
            }

            // codecurl is always reset to "1" below, so the value sent as video_fmt is either "1"
            // or "2".
            string codecurl = "0";
            GetProxyDetails(out string username, out string password, out string urlProxy);

            int HostVersionNo = 0;

            try
            {
                // Removes the dots before parsing, so "1.2.0" becomes 120. A string that does not
                // parse is logged and leaves 0, which then fails the 119 threshold.
                HostVersionNo = int.Parse(App.HostVersion.Replace(".", ""));
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception @ " + ex.ToString());
            }

            Log.WriteErrorLog("HostVersionNo" + HostVersionNo.ToString());
            int HostOSVersion = 0;
            try
            {
                // TryParse sets 0 for values such as "10.0" that are not plain integers, so such
                // values never reach the threshold of 29.
                int.TryParse(App.HostOSVersionDetail, out HostOSVersion);
            }
            catch (Exception ex)
            {
            }

            codecurl = "1";

            // All three conditions must hold. With HostOSType "4", HostVersion "1.2.0" (giving
            // 120) and HostOSVersionDetail "29", video_fmt becomes "2"; change any one of them and
            // it stays "1".
            if ((App.HostOSType == "4" && HostVersionNo >= 119 && HostOSVersion >= 29))
            {
                codecurl = "2";
            }

            string strUrl = GetBrokerUrl();
            Log.WriteErrorLog("strUrl:wss " + strUrl.ToString());
            // A connected client is reused as it is. A missing or disconnected client is replaced
            // by one built for the broker URL and proxy credentials.
            if (App.WebSocketClient == null || !App.WebSocketClient.isConnected)
            {
                App.WebSocketClient = new WebSocketClient.RPCWebSocketClient(strUrl, urlProxy, username, password);
            }
            else
            {
                Log.WriteErrorLog("WebSocketClient is already connected, no need to create a new instance.");
            }

            string ssound = "0";
            // Resolution is read from the ini section named by the decoded machine id.
            App.ResValue = rpcSettings.Read("RemoteResolution", Base64Decode(App.MachineId));

            Log.WriteErrorLog("Resolution: " + App.ResValue.ToString());

            // Blocks until App.GetUserTypeThread finishes when the user-type lookup has not been
            // flagged as done. InitializeRPCOpener sets that flag after it calls GetUserTypeJson
            // itself, and in that case this wait is skipped.
            if (!App.bGetUserTypeCalled)
            {
                App.GetUserTypeThread.Join();
            }

            // If the client is not connected at this point, the method only logs "Connection
            // Failed" and returns. Nothing is sent and there is no retry here.
            if (App.WebSocketClient.isConnected)
            {
                if (App.WebSocketClient != null)
                {
                    Log.WriteErrorLog("App.WebSocketClient.isConnected: " + App.WebSocketClient.isConnected.ToString());
                }
                string strconunicode = "1"; //One to one
                // A result of 0 or more means the host is at or above its minimum version and
                // gives "2"; otherwise the flag is "1". For example, HostOSType "2" with
                // HostVersion "7.7.10" compares equal and gives "2", while "7.7.9" gives "1".
                strconunicode = VersionCheckForManyToOne() >= 0 ? "2" : "1";

                string strMessage = null;

                string hostdesc = string.Empty;
                hostdesc = App.HostDescription;

                // The print flag comes from the WebLauncher section and defaults to "1" when it is
                // missing.
                string remote_print = rpcSettings.Read("remote_print", "WebLauncher");
                if (string.IsNullOrEmpty(remote_print))
                    remote_print = "1";

                // Unicode host descriptions are sent Base64-encoded; all others are sent as plain
                // text.
                if (App.isHostDescUnicode)
                {
                    hostdesc = Base64Encode(App.HostDescription);
                }

                string sProductVersion = rpcSettings.Read("ProductVersion", RPC_INI_SEC_GEN);
                Log.WriteErrorLog("Reading ProductVersion Value from ini Value : " + sProductVersion);
                string H265Supported = rpcSettings.Read("H265Supported ", RPC_INI_SEC_GEN);
                Log.WriteErrorLog("Reading H265 Value from ini Value : " + H265Supported);
                // A blank or whitespace-only H265 setting is sent as "0".
                if (String.IsNullOrWhiteSpace(H265Supported))
                {
                    Log.WriteErrorLog("Reading H265 Value from ini is empty setting to default 0 ");
                    H265Supported = "0";
                }

                string strScheulerDetails = string.Empty;

                // Scheduler fields are added only when both ResourceUid and SchedulerUid are set.
                // GetSchedulerDetailsForCodecMsgTo fills luid and lstr from
                // ResourceSchedulerGroupItem.
                if ((!string.IsNullOrEmpty(ResourceUid) && !string.IsNullOrEmpty(SchedulerUid)))
                {
                    string luid = string.Empty;
                    string lstr = string.Empty;
                    GetSchedulerDetailsForCodecMsgTo(ResourceSchedulerGroupItem, ref luid, ref lstr);
                    // The fragment starts with a comma because it is appended straight after the
                    // closing quote of the RDP field.
                    strScheulerDetails = ",\"lut\":\"" + JsonEscape(luid) + "\"" + ",\"lst\":\"" + JsonEscape(lstr) + "\"";
					
                }

                // The owner branch covers a user who is the owner or a host with no owner
                // recorded. It addresses the message to the user's own topic, leaves
                // viewer_topicid empty and sends pref "1".
                if (App.username.Equals(App.OwnerTopicId) || string.IsNullOrEmpty(App.OwnerTopicId))
                {
                    // Every variable value goes through JsonEscape. video_fmt and unicode come
                    // only from the fixed values set above, so they are inserted directly.
                    strMessage = "{" +
                        "\"message_type\":\"MESSAGE_TO\"," +
                        "\"to_machine_id\":\"" + JsonEscape(Base64Decode(App.MachineId)) + "\"," +
                        "\"to_username\":\"" + JsonEscape(Base64Decode(App.username)) + "\"," +
                        "message_details:" + "{" +
                        "\"type\":\"connect\"," +
                        "\"hostdesc\":\"" + JsonEscape(hostdesc) + "\"," +
                        "\"conntype\":\"0\"," +
                        "\"viewer_u_desc\":\"" + JsonEscape(GetMACAddress(string.Empty)) + "\"," +
                        "\"ver\":\"" + JsonEscape(sProductVersion) + "\"," +
                        "\"enc\":\"" + JsonEscape(H265Supported) + "\"," +
                        "\"emailid\":\"" + JsonEscape(App.WebLoggedinUser) + "\"," +
                        "\"ip\":\"" + JsonEscape(hexIp) + "\"," +
                        "\"issoundenabled\":\"" + "0" + "\"," +
                        "\"viewer_username\":\"" + "" + "\"," +
                        "\"firstname\":\"" + JsonEscape(App.IsFirstName) + "\"," +
                        "\"viewer_topicid\":\"" + "" + "\"," +
                        "\"pno\":\"2\"," +
                        "\"vproxy\":\"" + JsonEscape(App.FirstBestproxy) + "\"," +
                        "\"pref\":\"1\"," +
                        "\"rscp\":\"1\"," +
                        "\"icon\":\"2\"," +
                        "\"dnd\":\"1\"," +
                        "\"blk\":\"1\"," +
                        "\"pri\":\"" + JsonEscape(remote_print) + "\"," +
                        "\"res\":\"1\"," +
                        "\"hostOsname\":\"" + JsonEscape(App.hostOSUser) + "\"," +
                        "\"hostOspass\":\"" + JsonEscape(App.hostOSPass) + "\", " +
                        "\"res\":\"" + JsonEscape(App.ResValue) + "\"  ," +
                        "\"icp\":\"4\", " +
                        "\"video_fmt\":\"" + codecurl + "\"," +
                        "\"allow_deny\":\"" + JsonEscape(App.IsAllowDeny) + "\"," +
                        "\"reconnect\":\"0\"," +
                        "\"WinL\":\"1\"," +
                        "\"unicode\":\"" + strconunicode + "\"," +
                        "\"RDP\":\"1\"" + strScheulerDetails + "" +
                        "}" + "}";
                }
                else
                {
                    // The non-owner branch addresses the owner's topic, puts the user's decoded
                    // topic in viewer_topicid and sends pref "0". The sound flag comes from
                    // ssound, which is always "0".
                    strMessage = "{" +
                        "\"message_type\":\"MESSAGE_TO\"," +
                        "\"to_machine_id\":\"" + JsonEscape(Base64Decode(App.MachineId)) + "\"," +
                        "\"to_username\":\"" + JsonEscape(Base64Decode(App.OwnerTopicId)) + "\"," +
                        "message_details:" + "{" +
                        "\"type\":\"connect\"," +
                        "\"hostdesc\":\"" + JsonEscape(hostdesc) + "\"," +
                        "\"conntype\":\"0\"," +
                        "\"viewer_u_desc\":\"" + JsonEscape(GetMACAddress(string.Empty)) + "\"," +
                        "\"ver\":\"" + JsonEscape(sProductVersion) + "\"," +
                        "\"enc\":\"" + JsonEscape(H265Supported) + "\"," +
                        "\"emailid\":\"" + JsonEscape(App.WebLoggedinUser) + "\"," +
                        "\"ip\":\"" + JsonEscape(hexIp) + "\"," +
                        "\"issoundenabled\":\"" + ssound + "\"," +
                        "\"viewer_username\":\"" + "" + "\"," +
                        "\"firstname\":\"" + JsonEscape(App.IsFirstName) + "\"," +
                        "\"viewer_topicid\":\"" + JsonEscape(Base64Decode(App.username)) + "\"," +
                        "\"pno\":\"2\"," +
                        "\"vproxy\":\"" + JsonEscape(App.FirstBestproxy) + "\"," +
                        "\"pref\":\"0\"," +
                        "\"rscp\":\"1\"," +
                        "\"icon\":\"2\"," +
                        "\"dnd\":\"1\"," +
                        "\"blk\":\"1\"," +
                        "\"pri\":\"" + JsonEscape(remote_print) + "\"," +
                        "\"res\":\"1\"," +
                        "\"hostOsname\":\"" + JsonEscape(App.hostOSUser) + "\"," +
                        "\"hostOspass\":\"" + JsonEscape(App.hostOSPass) + "\", " +
                        "\"res\":\"" + JsonEscape(App.ResValue) + "\"  ," +
                        "\"icp\":\"4\", " +
                        "\"video_fmt\":\"" + codecurl + "\"," +
                        "\"allow_deny\":\"" + JsonEscape(App.IsAllowDeny) + "\"," +
                        "\"reconnect\":\"0\"," +
                        "\"WinL\":\"1\"," +
                        "\"unicode\":\"" + strconunicode + "\"," +
                        "\"RDP\":\"1\"" + strScheulerDetails + "" +
                        "}" + "}";
                }
                // Only the length is logged, because the message includes the host OS user name
                // and password.
                Log.WriteErrorLog("RPC Broadcast sttring length " + strMessage.Length.ToString());
                // The message is sent as one text frame on the shared App.WebSocketClient
                // instance.
                App.WebSocketClient.SendData(strMessage);
            }
            else
            {
                // Reached when the client exists but is not connected.
                Log.WriteErrorLog("Connection Failed");
            }
        }

        /// <summary>
        /// Fetches network proxy details from the RPCSettings.ini file and sets them in output parameters.
        /// </summary>
        /// <param name="username">Gets the proxy username if proxy settings was found</param>
        /// <param name="password">Gets the proxy password if proxy settings was found</param>
        /// <param name="urlProxy">Gets the proxy url for usage</param>
        private void GetProxyDetails(out string username, out string password, out string urlProxy)
        {
            IniFile ini = new IniFile("RPCSettings.ini");
            string proxyip = string.Empty;
            string proxyport = string.Empty;
            // The outputs start empty, so callers get empty strings, not nulls, whenever no proxy
            // is configured.
            username = string.Empty;
            password = string.Empty;
            urlProxy = string.Empty;
            string proxyType = ini.Read("proxytype", "Proxy Settings");
            if (proxyType == "1" || proxyType == "2")
            {
                proxyip = ini.Read("proxyip", "Proxy Settings");
                proxyport = ini.Read("proxyport", "Proxy Settings");
                username = ini.Read("username", "Proxy Settings");
                password = ini.Read("password", "Proxy Settings");

                // Without a proxy IP, urlProxy stays empty even if a user name and password were
                // read.
                if (!string.IsNullOrEmpty(proxyip))
                {
                    urlProxy = "http://" + proxyip + ":" + proxyport;
                }
            }
        }

        /// <summary>
        /// Builds the broker WebSocket address. The host comes from the decoded App.BrokerServer.
        /// machine_id joins the MAC address, the decoded machine id and the fixed "_sapl" suffix
        /// with underscores.
        /// </summary>
        private string GetBrokerUrl()
        {
            string brokerServer = Base64Decode(App.BrokerServer);
            string viewerMachineId = GetMACAddress(string.Empty) + "_" + Base64Decode(App.MachineId) + "_sapl";

            // Only the user name and the token are URL-encoded; machine_id is inserted exactly as
            // built.
            return
                "wss://"
                + brokerServer
                + "/proxy/remotehosts?"
                + "username=" + System.Web.HttpUtility.UrlEncode(Base64Decode(App.username))
                + "&machine_id=" + viewerMachineId
                + "&action=connect"
                + "&token=" + System.Web.HttpUtility.UrlEncode(App.ViewerToken);
        }

        /// <summary>
        /// Returns Version.CompareTo between the host version and a minimum chosen by HostOSType:
        /// "6" uses 4.6.0, "2" uses 7.7.10 and every other type uses 7.6.63. The result is
        /// negative, zero or positive. For HostOSType "1", older Windows releases return -1 before
        /// any comparison is made.
        /// </summary>
        public static int VersionCheckForManyToOne()
        {
            Version One2OneMinimumVersionSupported;
            // The Version constructor throws on a malformed App.HostVersion. Nothing here catches
            // it, so the exception goes to the caller.
            Version HostVersion = new Version(App.HostVersion);
            if (App.HostOSType == "6")
            {
                One2OneMinimumVersionSupported = new Version("4.6.0");
            }
            else if (App.HostOSType == "2")
            {
                One2OneMinimumVersionSupported = new Version("7.7.10");
            }
            else
            {
                One2OneMinimumVersionSupported = new Version("7.6.63");
            }

            // For HostOSType "1", HostOSVersionDetail must be in "major.minor" form. Majors of 5
            // or below, and 6.0 itself, return -1. So "6.0" and "5.1" give -1, while "6.1" and
            // "10.0" go on to the version comparison.
            if (App.HostOSType == "1")
            {
                string[] windowsVersionDetails = App.HostOSVersionDetail.Split('.');
                if (int.Parse(windowsVersionDetails[0]) > 5)
                {
                    // When the major is not 6, the && stops before the minor is parsed, so only
                    // 6.x values have their minor checked.
                    if (!(int.Parse(windowsVersionDetails[0]) == 6 && int.Parse(windowsVersionDetails[1]) <= 0))
                    {
                        Log.WriteErrorLog("HostOS  [" + App.HostOSVersionDetail + " ] "
                                                          + windowsVersionDetails[0] + " " + windowsVersionDetails[1]);
                    }
                    else
                    {
                        Log.WriteErrorLog("HostOS outside [" + App.HostOSVersionDetail + " ] "
                                                          + windowsVersionDetails[0] + " " + windowsVersionDetails[1]);
                        return -1;
                    }
                }
                else
                {
                    Log.WriteErrorLog("HostOS outside [" + App.HostOSVersionDetail + " ] "
                                                         + windowsVersionDetails[0] + " " + windowsVersionDetails[1]);
                    return -1;
                }
            }

            // Version compares each part as a number, so 7.6.100 is above 7.6.63. A version with a
            // missing part ranks lower, so "7.7" compared with 7.7.10 is negative.
            int result = HostVersion.CompareTo(One2OneMinimumVersionSupported);

            return result;

        }

        /// <summary>
        /// Gets client PublicIP
        /// </summary>
        /// <returns>Client PublicIP</returns>
        public string GetPublicIP()
        {
            string userIpAddress = string.Empty;
            try
            {
                string result = string.Empty;
                // Goes through ExecuteGetURL, so only a 200 JSON reply is parsed here.
                if (ExecuteGetURL("https://web1.launcher.example/rpcnew/getRemoteIP", ref result))
                {
                    JavaScriptSerializer dcrJSON = new JavaScriptSerializer();
                    dcrJSON.MaxJsonLength = Int32.MaxValue;
                    // Expects a JSON object. Any other shape makes the Dictionary cast throw, and
                    // the catch turns that into an empty result.
                    ICollection htJSONData = dcrJSON.DeserializeObject(result) as ICollection;
                    object hProgramLst = new object();
                    if (((Dictionary<string, object>)htJSONData).TryGetValue("remoteIp", out hProgramLst))
                    {
                        userIpAddress = hProgramLst.ToString();
                    }
                }
            }
            catch (Exception)
            {
                // Every failure returns an empty string, which makes MessageTo fall back to its
                // second lookup.
                userIpAddress = "";
            }
            return userIpAddress;
        }

        /**
        *@brief  Invokes the RPCCoreViewer process this is the
        * main function call.
        */
        public void InitializeRPCOpener(bool isSwitchToClassicWithAuth = false)
        {

            try
            {

                // Stops the previous codec timer and socket before a new launch starts.
                this.CloseCodecTImerAndWebscoket();

                #region check for duplicate connection
                try
                {

                    // The check runs on the UI dispatcher because it may hide the animation window
                    // and show a modal dialog.
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        System.Diagnostics.Process[] processlist = System.Diagnostics.Process.GetProcessesByName("RPCCoreViewer");
                        string[] titlelist = Array.ConvertAll(processlist, p => p.MainWindowTitle);

                        foreach (string title in titlelist)
                        {
                            try
                            {
                                if (title != null)
                                {
                                    // Drops the last 11 characters of each viewer window title and
                                    // compares the rest with the host description. Titles shorter
                                    // than 11 characters throw, and the empty catch skips them.
                                    string sTempHostDesc = title.Substring(0, (title.Length - 11));
                                    Log.WriteErrorLog("Hostdescription: " + App.HostDescription.ToString());
                                    if (sTempHostDesc == App.HostDescription.ToString())
                                    {
                                        // This call is already running on the dispatcher thread,
                                        // so the nested Invoke runs at once, before the dialog
                                        // opens.
                                        System.Windows.Application.Current.Dispatcher.Invoke(() => { objAnimationWindow.Hide(); });

                                        RPCMessageBox objMsgBox = new RPCMessageBox(this, true, MessageBoxOperationType.None);
                                        objMsgBox.txtMessage.Text = strings.Strings_ConnAlreadyRun;
                                        objMsgBox.ShowDialog();
                                        // Only the first matching window produces a warning. After
                                        // the dialog closes, the launch carries on as usual.
                                        break;
                                    }

                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    });
                }
                catch (Exception ex)
                {
                    Log.WriteErrorLog("Exception @ launch/check coreviewer:" + ex.ToString());
                }
                #endregion

                // Shows the animation window again after a warning may have hidden it.
                this.Dispatcher.Invoke(() => { objAnimationWindow.Show(); });

                Log.WriteErrorLog("RPC - before CreateCustomProtocol");

                // Keeps the executable's folder with its trailing backslash, so "dir\app.exe"
                // becomes "dir\".
                appPath = System.Reflection.Assembly.GetExecutingAssembly().Location.Substring(0,
                             System.Reflection.Assembly.GetExecutingAssembly().Location.LastIndexOf("\\") + 1);

                Log.WriteErrorLog(appPath);

                string strInstallPath = System.Reflection.Assembly.GetExecutingAssembly().Location.ToString();

                App.RPCInstallationPath = strInstallPath.Substring(0, strInstallPath.LastIndexOf('\\') + 1);

                IniFile iniPath = new IniFile("Path.INI");
                // The program data folder comes from the "path" key in Path.INI.
                App.ProgramDataPath = iniPath.Read("path", "Path");

                Log.WriteErrorLog("RPCInstallationPath : " + App.RPCInstallationPath);
                Log.WriteErrorLog("ProgramDataPath : " + App.ProgramDataPath);

                IniFile rpcSettings = new IniFile("RPCSettings.ini");
                // RPCType "hybrid" chooses one setup executable name; any other value, including
                // an empty one, chooses the other.
                if (rpcSettings.Read("RPCType", RPC_INI_SEC_GEN) == "hybrid")
                {
                    Setupname = "CalvaBex.exe";
                }
                else
                {
                    Setupname = "CalvaBexViewer.exe";
                }

                //Reset this value to "1", everytime we start new process
                rpcSettings.Write("app_launch", "1", RPC_INI_SEC_GEN);

                //Writing Proxies.
                if (!string.IsNullOrEmpty(App.FirstBestproxy))
                {
                    // The five best proxies go into the RPCAppLauncher section, but only when the
                    // first proxy is set.
                    rpcSettings.Write("WebLauncherFirstBestProxy", App.FirstBestproxy, "RPCAppLauncher");
                    rpcSettings.Write("WebLauncherSecondBestProxy", App.Secondbestproxy, "RPCAppLauncher");
                    rpcSettings.Write("WebLauncherThirdBestProxy", App.Thirdbestproxy, "RPCAppLauncher");
                    rpcSettings.Write("WebLauncherFourthBestProxy", App.Fourthbestproxy, "RPCAppLauncher");
                    rpcSettings.Write("WebLauncherFifthBestProxy", App.Fifthbestproxy, "RPCAppLauncher");
                }
                bool w = false;
                // In both branches, the five proxies are written to a section named by
                // Utilities.ConvertToBase64 of the host description.
                if (App.isHostDescUnicode)
                {
                    rpcSettings.Write("HostBestProxy1", App.FirstBestproxy,
                                                        Utilities.ConvertToBase64(App.HostDescription, ref w));
                    rpcSettings.Write("HostBestProxy2", App.Secondbestproxy,
                                                        Utilities.ConvertToBase64(App.HostDescription, ref w));
                    rpcSettings.Write("HostBestProxy3", App.Thirdbestproxy,
                                                        Utilities.ConvertToBase64(App.HostDescription, ref w));
                    rpcSettings.Write("HostBestProxy4", App.Fourthbestproxy,
                                                        Utilities.ConvertToBase64(App.HostDescription, ref w));
                    rpcSettings.Write("HostBestProxy5", App.Fifthbestproxy,
                                                        Utilities.ConvertToBase64(App.HostDescription, ref w));
                }
                else
                {
                    rpcSettings.Write("HostBestProxy1", App.FirstBestproxy,
                                                        Utilities.ConvertToBase64(App.HostDescription, ref w));
                    rpcSettings.Write("HostBestProxy2", App.Secondbestproxy,
                                                        Utilities.ConvertToBase64(App.HostDescription, ref w));
                    rpcSettings.Write("HostBestProxy3", App.Thirdbestproxy,
                                                        Utilities.ConvertToBase64(App.HostDescription, ref w));
                    rpcSettings.Write("HostBestProxy4", App.Fourthbestproxy,
                                                        Utilities.ConvertToBase64(App.HostDescription, ref w));
                    rpcSettings.Write("HostBestProxy5", App.Fifthbestproxy,
                                                        Utilities.ConvertToBase64(App.HostDescription, ref w));
                }

                //Writing Proxies with unique computer identifier
                rpcSettings.Write("HostBestProxy1", App.FirstBestproxy, Base64Decode(App.MachineId));
                // With the HostBestProxy1 write just above, this repeats all five proxies in the
                // section named by the decoded machine id.
                rpcSettings.Write("HostBestProxy2", App.Secondbestproxy, Base64Decode(App.MachineId));
                rpcSettings.Write("HostBestProxy3", App.Thirdbestproxy, Base64Decode(App.MachineId));
                rpcSettings.Write("HostBestProxy4", App.Fourthbestproxy, Base64Decode(App.MachineId));
                rpcSettings.Write("HostBestProxy5", App.Fifthbestproxy, Base64Decode(App.MachineId));

                // TokenOwner and HostOS go into the Base64 host-description section in both
                // branches. HostVersion goes there only for unicode descriptions; otherwise it
                // goes into a section named by the raw description.
                if (App.isHostDescUnicode)
                {
                    bool isUnicode = false;
                    rpcSettings.Write("TokenOwner", Base64Decode(App.username),
                                                    Utilities.ConvertToBase64(App.HostDescription, ref isUnicode));
                    rpcSettings.Write("HostOS", App.IsHostOSSet.ToString(),
                                                    Utilities.ConvertToBase64(App.HostDescription, ref isUnicode));
                    rpcSettings.Write("HostVersion", App.HostVersion,
                                                    Utilities.ConvertToBase64(App.HostDescription, ref isUnicode));
                }
                else
                {
                    bool isUnicode = false;
                    rpcSettings.Write("TokenOwner", Base64Decode(App.username),
                                                    Utilities.ConvertToBase64(App.HostDescription, ref isUnicode));
                    rpcSettings.Write("HostOS", App.IsHostOSSet.ToString(),
                                                    Utilities.ConvertToBase64(App.HostDescription, ref isUnicode));
                    rpcSettings.Write("TokenOwner", Base64Decode(App.username),
                                                    Utilities.ConvertToBase64(App.HostDescription, ref isUnicode));
                    rpcSettings.Write("HostOS", App.IsHostOSSet.ToString(),
                                                    Utilities.ConvertToBase64(App.HostDescription, ref isUnicode));
                    rpcSettings.Write("HostVersion", App.HostVersion, (App.HostDescription));
                }

                //Write the global timeout settings
                rpcSettings.Write("Inactivity", App._InactivityTimeOut, "RPCAppLauncher");

                //Set EnableLAN information
                rpcSettings.Write("EnableLan", "1", "Network Settings");
                //Set User TopicId to Identify Connected User. 
                rpcSettings.Write("userTopicID", App.username, "WebLauncher");


                // Runs the user-type lookup on this thread if it has not run yet. Setting the flag
                // lets MessageTo skip its wait on the lookup thread.
                if (!App.bGetUserTypeCalled)
                {
                    GetUserTypeJson();
                    App.bGetUserTypeCalled = true;
                }

                // Sets App._result to true before any authentication step runs.
                App._result = true;

                // Host authentication is needed when a host key or Windows authentication is
                // required. The animation window is hidden so the prompt dialogs stay visible.
                if (App.IsHostKeySet.Equals("1") || App.IsWinAuthSet.Equals("1"))
                {
                    Log.WriteErrorLog("Enter Classic Host Authentication process");
                    System.Windows.Application.Current.Dispatcher.Invoke(() => { objAnimationWindow.Hide(); });

                    //enter into host personal key or/and os key entering process
                    bool hkEntered = false;

                    //We need to prompt and get the key.
                    //First get the key, os username and os password stored in the registry.
                    //If we fail to get information from registry, infor the user, and get
                    //the new information.
                    string[] temp = new string[4];
                    string newKey = string.Empty;
                    string newUser = string.Empty;
                    string newPass = string.Empty;

                    if (isSwitchToClassicWithAuth)
                    {
                        temp[0] = hostAuthenticationCredentials.HostPersonalKeyEntered;
                        temp[1] = hostAuthenticationCredentials.HostProfileUsernameEntered;
                        temp[2] = hostAuthenticationCredentials.HostProfilePasswordEntered;
                        temp[3] = hostAuthenticationCredentials.IsHostAuthenticationRemembered ? "true" : "false";
                    }
                    else
                    {
                        // Both sources fill the same layout: index 0 is the host key, 1 the OS
                        // user name, 2 the OS password, and 3 "true" or "false".
                        temp = VerifyStoredCred(App.HostDescription, App.IsHostKeySet, App.IsWinAuthSet);
                    }

                    // Any single stored value counts as credentials already entered, so partial
                    // credentials skip the prompts below.
                    if (!string.IsNullOrEmpty(temp[0]) || !string.IsNullOrEmpty(temp[1]) || !string.IsNullOrEmpty(temp[2]))
                    {
                        hkEntered = true;
                    }
                    newKey = temp[0];
                    newUser = temp[1];
                    newPass = temp[2];
                    string authType = string.Empty;

                    // Prompt types are chosen this way: both requirements with nothing stored use
                    // authType "2"; host key only with no key stored uses "1"; Windows
                    // authentication only with no user name or password uses "0". If stored values
                    // cover the requirement only in part, no dialog is shown and those values are
                    // used as they are.
                    if (App.IsHostKeySet.Equals("1") && App.IsWinAuthSet.Equals("1") &&
                        string.IsNullOrEmpty(newKey) && string.IsNullOrEmpty(newUser) && string.IsNullOrEmpty(newPass))
                    {
                        authType = "2";
                        HostKeyPopUp hostkeypopup = new HostKeyPopUp(App.HostDescription, string.Empty, authType, App.IsHostOSSet);
                        hostkeypopup.ShowDialog();
                        // Cancelling leaves hkEntered as it was, so with nothing stored,
                        // cancelling leads to the process exit below.
                        if (hostkeypopup.DialogResult.Value)
                        {
                            hkEntered = true;
                            temp[0] = hostkeypopup.NewHostKey;
                            temp[1] = hostkeypopup.NewWinUser;
                            temp[2] = hostkeypopup.NewWinPass;
                            if (hostkeypopup.isKeySet)
                            {
                                temp[3] = "true";
                            }
                            else
                            {
                                temp[3] = "false";
                            }
                        }
                    }
                    else if (App.IsHostKeySet.Equals("1") && string.IsNullOrEmpty(newKey) && App.IsWinAuthSet.Equals("0"))
                    {
                        authType = "1";
                        HostKeyPopUp hostkeypopup = new HostKeyPopUp(App.HostDescription, string.Empty, authType, App.IsHostOSSet);
                        hostkeypopup.ShowDialog();
                        if (hostkeypopup.DialogResult.Value)
                        {
                            hkEntered = true;
                            temp[0] = hostkeypopup.NewHostKey;
                            temp[1] = hostkeypopup.NewWinUser;
                            temp[2] = hostkeypopup.NewWinPass;
                            if (hostkeypopup.isKeySet)
                            {
                                temp[3] = "true";
                            }
                            else
                            {
                                temp[3] = "false";
                            }
                        }
                    }
                    else if (App.IsWinAuthSet.Equals("1") && string.IsNullOrEmpty(newUser) && string.IsNullOrEmpty(newPass) && App.IsHostKeySet.Equals("0"))
                    {
                        authType = "0";
                        HostKeyPopUp hostkeypopup = new HostKeyPopUp(App.HostDescription, string.Empty, authType, App.IsHostOSSet);
                        hostkeypopup.ShowDialog();
                        if (hostkeypopup.DialogResult.Value)
                        {
                            hkEntered = true;
                            temp[0] = hostkeypopup.NewHostKey;
                            temp[1] = hostkeypopup.NewWinUser;
                            temp[2] = hostkeypopup.NewWinPass;
                            if (hostkeypopup.isKeySet)
                            {
                                temp[3] = "true";
                            }
                            else
                            {
                                temp[3] = "false";
                            }
                        }
                    }

                    // Credentials are applied to the command line only when some were stored or
                    // entered.
                    if (hkEntered)
                    {
                        // "true" means a host key is used: the third space-separated token of
                        // App.strCmdLine is replaced with the key, encrypted or Base64-encoded.
                        if (temp[3].ToLower() == "true")
                        {
                            // App.strCmdLine must have at least three space-separated tokens,
                            // because index 2 is overwritten.
                            string[] strCmdlineSplit = App.strCmdLine.Split(' ');
                            int iHostVersion = Convert.ToInt32(App.HostVersion.Replace(".", ""));
                            // Dots are removed before the version is compared. For example,
                            // "7.6.49" becomes 7649 and uses EncryptHostKey when IsHostOSSet is
                            // "1", while "7.6.5" becomes 765 and falls back to plain Base64.
                            if ((App.IsHostOSSet == "1" && iHostVersion >= 7649) || (App.IsHostOSSet == "2" && iHostVersion >= 7634))
                            {
                                Utilities.EncryptHostKey(temp[0], ref strCmdlineSplit[2]);
                            }
                            else
                            {
                                //Personal authentication
                                byte[] plaintextBytes = System.Text.Encoding.UTF8.GetBytes(temp[0]);
                                strCmdlineSplit[2] = System.Convert.ToBase64String(plaintextBytes);
                            }
                            App.strCmdLine = string.Join(" ", strCmdlineSplit);
                        }
                        else
                        {
                            // Without a host key, token 2 becomes the Base64 of "0000", which is
                            // "MDAwMA==". The OS credentials are then passed on in the fields set
                            // below.
                            string[] strCmdlineSplit = App.strCmdLine.Split(' ');
                            byte[] plaintextBytes = System.Text.Encoding.UTF8.GetBytes("0000");
                            strCmdlineSplit[2] = System.Convert.ToBase64String(plaintextBytes);
                            App.strCmdLine = string.Join(" ", strCmdlineSplit);

                            PKUsername = System.Convert.ToBase64String(
                                                            System.Text.Encoding.UTF8.GetBytes(temp[1]));
                            PKPassword = System.Convert.ToBase64String(
                                                            System.Text.Encoding.UTF8.GetBytes(temp[2]));
                            // These plain values are the ones MessageTo later sends as hostOsname
                            // and hostOspass.
                            App.hostOSUser = temp[1];
                            App.hostOSPass = temp[2];
                        }
                    }
                    else
                    {
                        // With no credentials stored or entered, the process ends with exit code
                        // 0.
                        Log.WriteErrorLog("Else Block durin host key");
                        Environment.Exit(0);
                    }

                    // ispkdefault is written to the machine-id section: "false" after the
                    // authentication path runs, "true" when no authentication is required.
                    rpcSettings.Write("ispkdefault", "false", Base64Decode(App.MachineId));
                }
                else
                {
                    rpcSettings.Write("ispkdefault", "true", Base64Decode(App.MachineId));
                }

                System.Windows.Application.Current.Dispatcher.Invoke(() => { objAnimationWindow.Show(); });


                // WorkThreadFunction runs on a new thread, and this method returns without waiting
                // for it.
                Thread thd = new Thread(WorkThreadFunction);
                thd.Start();

                    Log.WriteErrorLog("Started wait for event ");

                    Log.WriteErrorLog("RPC application exist - launched RPCCoreViewer.exe, and exit the RPCAppLauncher.exe ");

            }
            catch (Exception ex) 
            {
                // Any exception in the launch sequence is logged and ends the process.
                Log.WriteErrorLog("Exception in InitializeRPCOpener" + ex.ToString());
                Environment.Exit(0);
            }
        }
       
        /// <summary>
        /// Releases the codec response timer and the codec WebSocket. Each step has its own try
        /// block, so a failure in the first still lets the second run.
        /// </summary>
        private void CloseCodecTImerAndWebscoket()
        {
            try
            {
                // The null-conditional call skips Stop when no timer exists.
                this.CodecEngineResponseWaitTimer?.Stop();
                this.CodecEngineResponseWaitTimer = null;
            }
            catch(Exception ex) 
            {
                // Just Catch Exception 
            }          

            try
            {
                // Only a connected client is closed. The reference is cleared in both cases, so a
                // new client is created on the next use.
                if (this.objRPCWebSocketClientCodec != null)
                {
                    if (this.objRPCWebSocketClientCodec.isConnected)
                    {
                        this.objRPCWebSocketClientCodec.CloseConnection();
                    }
                    this.objRPCWebSocketClientCodec = null;
                }
            }
            catch (Exception ex)
            {
                // Just Catch Exception 
            }
        }

        /// <summary>
        /// Returns stored host credentials as [host key, OS user name, OS password, "true" when a
        /// key was found]. Entries that are not found stay null. If an exception occurs, the array
        /// is returned as far as it was filled, with a null index 3 if the failure came before it
        /// was set.
        /// </summary>
        public string[] VerifyStoredCred(string HostDesc, string isHostKeySet, string isWinAuthSet)
        {
            string[] arr = new string[4];
            try
            {


                var HostKeyValue = string.Empty;
                // Lookup keys use the lowercased description. For example, "Office-PC" looks up
                // "office-pc", "office-pcosuser" and "office-pcospass".
                var userName = HostDesc.ToLower() + "osuser";
                var passWord = HostDesc.ToLower() + "ospass";
                string username = null;
                string password = null;
                bool rmvalue_ok = false;
                IniFile rpcSettings = new IniFile("RPCSettings.ini");
                // When RMValue in the host's ini section is "0", AddToHostDescriptionXML is called
                // with an empty key, user name and password before the XML is read.
                if (rpcSettings.Read("RMValue", HostDesc) == "0")
                {
                    ZaldaRio.ReadWriteHostDetails.AddToHostDescriptionXML(HostDesc, "", "", "");
                }
                Dictionary<string, string> hostDescSettings = new Dictionary<string, string>();
                // The out parameter replaces the dictionary created on the line above.
                ZaldaRio.ReadWriteHostDetails.ReadHostDescriptionsXML(out hostDescSettings);
                if (hostDescSettings.Count > 0)
                {
                    // TryGetValue sets the variable to null when the key is missing, and the
                    // IsNullOrEmpty checks then leave that slot unset.
                    hostDescSettings.TryGetValue(HostDesc.ToLower(), out HostKeyValue);
                    if (!string.IsNullOrEmpty(HostKeyValue))
                    {
                        arr[0] = HostKeyValue;
                        rmvalue_ok = true;
                    }
                    hostDescSettings.TryGetValue(userName, out username);
                    if (!string.IsNullOrEmpty(username))
                    {
                        arr[1] = username;
                    }
                    hostDescSettings.TryGetValue(passWord, out password);
                    if (!string.IsNullOrEmpty(password))
                    {
                        arr[2] = password;

                    }
                }
                // Only a stored host key sets "true"; a stored user name and password alone still
                // give "false".
                if (rmvalue_ok)
                { arr[3] = "true"; }
                else
                {
                    arr[3] = "false";

                }
                return arr;
            }
            catch (Exception ex)
            {
                // A null HostDesc fails at ToLower and ends here, and the method returns an array
                // that is entirely null.
                Log.WriteErrorLog("Verify cred exception: " + ex.ToString());
            }
            return arr;
        }

    }
}
