/*
 * Keeps per-user connection credentials for remote hosts in XML files, in the folder given by the
 * path entry of Path.INI. HostDescriptions.xml holds host keys plus Windows user and password
 * values, HostDescRM.xml holds a RememberKey per host, and CmdHostDescriptions.xml is read but not
 * written here. Each file has a CalvaBex root with one element per user, named by the Base64 of
 * the signed-in user passed through XmlConvert.EncodeName, and that element holds HostDesc
 * elements. The Add and Delete methods rebuild pipe-joined entries such as "host|key" or
 * "host|user|pass" and pass them to a Write method, which removes the matching HostDesc and,
 * unless deleting, appends a new one whose attributes depend on how many fields the entry has.
 * ReadHostDescriptionsXML decrypts entries into a dictionary, re-saves entries that lack IsEnabled
 * in the AES form, and may take Windows credentials from the command-line file; the Add, Delete
 * and Read methods for the two main files serialize on _lockObject.
 */
using AlmeVio;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Linq;
using System.IO;
using System.Text.RegularExpressions;
using System.Text;
namespace ZaldaRio
{
    /// <summary>
    /// Only static members and no instance state; besides the two lock objects, the state shared
    /// between calls is the XML files on disk, which every method reloads rather than caching.
    /// </summary>
    public class ReadWriteHostDetails
    {
        /// <summary>
        /// Guards read-modify-write cycles on HostDescriptions.xml and HostDescRM.xml. Monitor
        /// locks are re-entrant for the owning thread, which lets ReadHostDescriptionsXML call
        /// AddToHostDescriptionXML and CheckCredentialsFromCommandLineXML while it already holds
        /// this lock. The field is public, so code outside this class can take the same lock.
        /// </summary>
        public static readonly object _lockObject = new object();
        /// <summary>
        /// Taken only by ReadCmdHostDescFromXml. When that method is reached through
        /// CheckCredentialsFromCommandLineXML, _lockObject is already held, so the acquisition
        /// order there is _lockObject first, then this one.
        /// </summary>
        private static object _lockCMDXMLObject = new object();
        /// <summary>
        /// Adds or replaces the stored credentials for HostDes under the current user. A non-empty
        /// Password wins over WinUser and WinPass; the Windows pair is used only when both parts
        /// are non-empty; with neither, an entry with empty credential fields is built. Exceptions
        /// while building the list are swallowed, and the write step still runs with whatever
        /// entries were collected before the failure.
        /// </summary>
        public static void AddToHostDescriptionXML(string HostDes, string Password,string WinUser,string WinPass)
        {
            lock(_lockObject)
            {
            IniFile Inifile = new IniFile("RPCSettings.ini");
            List<string> hostDetails = new List<string>();
            try
            {
                XmlDocument xmlDocument = new XmlDocument();
                bool isConnectAsEnabled = false;
                IniFile pathIni = new IniFile("Path.INI");
                string dataPath = pathIni.Read("path", "Path");
                Log.WriteErrorLog("data path: " + dataPath);
                // When the file is missing, the branches at the end build the single entry
                // directly, and WriteHostDescriptionsXML then creates the file with the root and
                // user element.
                if (File.Exists(dataPath + @"HostDescriptions.xml"))
                {
                    xmlDocument.Load(dataPath + @"HostDescriptions.xml");
                    XmlNodeList mainNodes = xmlDocument.SelectNodes("/CalvaBex");
					string loggedIn = string.Empty;
                    // Item(0) is null when the document root is not CalvaBex; the SelectSingleNode
                    // call below then throws into the catch, leaving the list empty, so the write
                    // step adds nothing.
                    XmlNode xmlNode = mainNodes.Item(0);
                    // The signed-in web user is preferred and the userTopicID value read from
                    // RPCSettings.ini is the fallback. Every method repeats this lookup so they
                    // all derive the same user element name.
                    loggedIn = App.WebLoggedinUser;
                    if (string.IsNullOrEmpty(loggedIn))
                    {
                        loggedIn = Inifile.Read("userTopicID", "WebLauncher");
                    }
                    string convertedUsername = Convert.ToBase64String(Encoding.UTF8.GetBytes(loggedIn));
                    // Base64 output can contain '+', '/' and '=', which are not legal in XML
                    // names, so EncodeName escapes them. Example: "al" encodes to "YWw=" and then
                    // to "YWw_x003D_".
                    convertedUsername = XmlConvert.EncodeName(convertedUsername);
                    // The encoded name is used as a relative XPath step, so only a user element
                    // directly under the root is found; null means this user has no hosts yet.
                    XmlNode subNode = xmlNode.SelectSingleNode(convertedUsername);
                    bool hostDescExists = false;
                    if (subNode != null && subNode.HasChildNodes)
                    {
                        foreach (XmlNode childNode in subNode.ChildNodes)
                        {
                            // Elements with fewer than two attributes are skipped and are not
                            // carried into the rebuilt list.
                            if (childNode.Attributes.Count >= 2)
                            {
                                string connAsHost = string.Empty;
                                // The host match is exact after trimming both sides, so a Hostname
                                // that differs only in case counts as another host at this step.
                                if (HostDes.Trim() == childNode.Attributes.GetNamedItem("Hostname").Value.Trim())
                                {
                                    if (!string.IsNullOrEmpty(Password))
                                    {
                                        // The password is first passed through
                                        // Utilities.ConvertToBase64ForPK and the result is
                                        // AES-encrypted, giving a two-field entry "host|cipher"
                                        // that is written as Hostname, Hostkey and IsEnabled.
                                        string encryptedPassword = AesHostKeyEncrypt(Utilities.ConvertToBase64ForPK(Password, ref isConnectAsEnabled));
                                        connAsHost = HostDes.Trim() + "|" + encryptedPassword;
                                    }
                                    else if (!string.IsNullOrEmpty(WinUser) && !string.IsNullOrEmpty(WinPass))
                                    {
                                        string encryptedWinUser = AesHostKeyEncrypt(WinUser);
                                        string encryptedWinPass = AesHostKeyEncrypt(WinPass);
                                        // The double pipe leaves an empty Hostkey field, so this
                                        // entry splits into four parts and is written with
                                        // Hostname, an empty Hostkey, Hostwinuser, Hostwinpass and
                                        // IsEnabled.
                                        connAsHost = HostDes.Trim() + "||" + encryptedWinUser + "|" + encryptedWinPass;
                                    }
                                    else
                                    {
                                        string encryptedPassword = string.Empty;
                                        // With no credentials the entry is "host|", which splits
                                        // into two parts and is written with an empty Hostkey.
                                        connAsHost = HostDes.Trim() + "|" + encryptedPassword;
                                    }
                                    // Records that an existing element was replaced, so the append
                                    // step after the loop is skipped.
                                    hostDescExists = true;
                                }
                                else if (childNode.Attributes.Count == 3 && !string.IsNullOrEmpty(childNode.Attributes.GetNamedItem("Hostkey")?.Value.Trim()))
                                {
                                    // APC STORED KEY FORMAT
                                    connAsHost = childNode.Attributes.GetNamedItem("Hostname").Value.Trim() + "|" +
                                        childNode.Attributes.GetNamedItem("Hostkey").Value.Trim();
                                }
                                else if (childNode.Attributes.Count > 3)
                                {
                                    // AWL STORED KEY FORMAT
                                    if (!string.IsNullOrEmpty(childNode.Attributes.GetNamedItem("Hostwinuser").Value.Trim()) ||
                                        !string.IsNullOrEmpty(childNode.Attributes.GetNamedItem("Hostwinpass").Value.Trim()))
                                    {
                                        // Non-matching elements in the Windows-credential layout
                                        // are copied as "host|user|pass" with the values already
                                        // encrypted in the file; they are not encrypted a second
                                        // time.
                                        connAsHost = childNode.Attributes.GetNamedItem("Hostname").Value.Trim() + "|" +
                                                     childNode.Attributes.GetNamedItem("Hostwinuser").Value.Trim() + "|" +
                                                     childNode.Attributes.GetNamedItem("Hostwinpass").Value.Trim();
                                    }
                                }
                                // Non-matching elements that fit neither stored layout leave
                                // connAsHost empty and drop out of the list.
                                if (!string.IsNullOrEmpty(connAsHost))
                                {
                                    hostDetails.Add(connAsHost);
                                }
                            }
                        }
                    }
                    // New host for an existing file. Here the Windows pair uses a single pipe,
                    // giving three parts that are written as Hostname, Hostwinuser, Hostwinpass
                    // and IsEnabled with no Hostkey attribute.
                    if (!hostDescExists)
                    {
                        if (!string.IsNullOrEmpty(Password))
                        {
                            string password = AesHostKeyEncrypt(Utilities.ConvertToBase64ForPK(Password, ref isConnectAsEnabled));
                            hostDetails.Add(HostDes.Trim() + "|" + password);
                        }
                        else if (!string.IsNullOrEmpty(WinUser) && !string.IsNullOrEmpty(WinPass))
                        {
                            string encryptedWinUser = AesHostKeyEncrypt(WinUser);
                            string encryptedWinPass = AesHostKeyEncrypt(WinPass);
                            hostDetails.Add(HostDes.Trim() + "|" + encryptedWinUser + "|" + encryptedWinPass);
                        }
                        else
                        {
                            string hostkey = string.Empty;
                            string winPass = string.Empty;
                            // With no credentials a new host gets "host||", three parts with empty
                            // user and password.
                            hostDetails.Add(HostDes.Trim() + "|" + hostkey + "|" + winPass);
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(Password))
                {
                    string password = AesHostKeyEncrypt(Utilities.ConvertToBase64ForPK(Password, ref isConnectAsEnabled));
                    hostDetails.Add(HostDes.Trim() + "|" + password);
                }
                else if (!string.IsNullOrEmpty(WinUser) && !string.IsNullOrEmpty(WinPass))
                {
                    string encryptedWinUser = AesHostKeyEncrypt(WinUser);
                    string encryptedWinPass = AesHostKeyEncrypt(WinPass);
                    hostDetails.Add(HostDes.Trim() + "|" + encryptedWinUser + "|" + encryptedWinPass);
                }
                else
                {
                    string hostkey = string.Empty;
                    string winPass = string.Empty;
                    hostDetails.Add(HostDes.Trim() + "|" + hostkey + "|" + winPass);
                }
            }
            catch (Exception) { }
            try
            {
                // Runs outside the first try so a partly built list is still written. The write
                // step picks only the entry whose first field matches HostDes; the other entries
                // in the list do not change the file.
                WriteHostDescriptionsXML(hostDetails, "modifyUser", HostDes, false);
            }
            catch (Exception) { }
            }
        }
        /// <summary>
        /// Writes one HostDesc into the current user's element of HostDescriptions.xml. With
        /// modifyValue "modifyUser" the entry whose first field equals hostDesc ignoring case is
        /// chosen, and its field count (2, 3 or 4) picks the attribute layout; "deleteUser" removes
        /// the user's whole element instead. deleteEntry true removes the matching HostDesc without
        /// adding a replacement. The method takes no lock; both callers in this class already hold
        /// _lockObject.
        /// </summary>
        public static void WriteHostDescriptionsXML(List<String> hostDetailsList, string modifyValue, string hostDesc, bool deleteEntry = false)
        {
            IniFile Inifile = new IniFile("RPCSettings.ini");
            IniFile pathIni = new IniFile("Path.INI");
            string dataPath = pathIni.Read("path", "Path");
            string configFilePath = dataPath + @"HostDescriptions.xml";
            Log.WriteErrorLog("data path: " + dataPath);
            string loggedInUserId = string.Empty;
            loggedInUserId = App.WebLoggedinUser;
            if (string.IsNullOrEmpty(loggedInUserId))
            {
                loggedInUserId = Inifile.Read("userTopicID", "WebLauncher");
            }
            string convertedUsername = Convert.ToBase64String(Encoding.UTF8.GetBytes(loggedInUserId));
            convertedUsername = XmlConvert.EncodeName(convertedUsername);
            Log.WriteErrorLog("User : " + loggedInUserId);
            Log.WriteErrorLog("ConvertedUsername : " + convertedUsername);
            string[] hostDetails = null;
            // set stays 0 unless an entry is chosen, and 0 matches no case in the switches below,
            // so then nothing is appended.
            int set = 0;
            if (modifyValue == "modifyUser")
            {
                // When hostDesc is empty the loop never resets hostDetails, so it ends holding the
                // last entry's fields; otherwise it ends null unless a match breaks out. Example:
                // list ["a|k", "B|u|p"] with hostDesc "b" gives ["B", "u", "p"] and set 3.
                foreach (string hostEntry in hostDetailsList)
                {
                    hostDetails = hostEntry.Split('|');
                    if (!string.IsNullOrEmpty(hostDesc))
                    {
                        if (hostDetails[0].ToLower() == hostDesc.ToLower())
                        {
                            break;
                        }
                        hostDetails = null;
                    }
                }
                if (hostDetails != null)
                {
                    set = hostDetails.Length;
                }
            }
            // objDoc only serves to create a missing file with the root and the user element. All
            // changes below are made on an XDocument loaded again from disk, which is why the new
            // file is saved at once.
            XmlDocument objDoc = new XmlDocument();
            try
            {
                if (File.Exists(configFilePath))
                {
                    objDoc.Load(configFilePath);
                }
                else
                {
                    XmlElement rootElm = objDoc.CreateElement(string.Empty, "CalvaBex", string.Empty);
                    objDoc.AppendChild(rootElm);
                    XmlElement child = objDoc.CreateElement(string.Empty, convertedUsername, string.Empty);
                    rootElm.AppendChild(child);
                    objDoc.Save(configFilePath);
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception @ writehostdesc: " + ex.ToString());
            }
            try
            {
                XmlNode rootNode = objDoc.DocumentElement;
                // If neither loading nor creating succeeded, DocumentElement is null and reading
                // its Name throws into the outer catch, so nothing is written.
                if (objDoc.SelectNodes(rootNode.Name) != null)
                {
                    XDocument document = XDocument.Load(configFilePath);
                    // Descendants searches at any depth under CalvaBex, and the first element with
                    // the user's name is used.
                    XElement xE = document.Descendants("CalvaBex").Descendants(convertedUsername).FirstOrDefault();
                    if (xE != null)
                    {
                        // deleteUser drops the user's element with all of its hosts and returns
                        // before anything is added.
                        if (modifyValue == "deleteUser")
                        {
                            xE.Remove();
                            document.Save(configFilePath);
                            return;
                        }
                        // Only the first element whose Hostname exactly equals the chosen first
                        // field is removed; with hostDetails null no element matches.
                        var xE1 = document.Descendants("CalvaBex").Descendants(convertedUsername).Descendants("HostDesc").Where(m => hostDetails != null && (string)m.Attribute("Hostname") == hostDetails[0]);
                        XElement realDescNode = xE1.FirstOrDefault();
                        if (realDescNode != null)
                        {
                            realDescNode.Remove();
                            // The removal is saved before the add, so an exception while adding
                            // leaves the host removed from the file.
                            document.Save(configFilePath);
                        }
                    }
                    if (xE != null)
                    {
                        try
                        {
                            // With deleteEntry true the method stops after the removal, so the
                            // element is not replaced.
                            if (!deleteEntry)
                            {
                                switch (set)
                                {
                                    case 4:
                                        // Four fields come from the "host||user|pass" form and
                                        // give five attributes, which the reader handles in its
                                        // branch for four or more attributes.
                                        document.Descendants("CalvaBex").Descendants(convertedUsername).FirstOrDefault().Add(new XElement("HostDesc", new XAttribute("Hostname", hostDetails[0]), new XAttribute("Hostkey", hostDetails[1]), new XAttribute("Hostwinuser", hostDetails[2]), new XAttribute("Hostwinpass", hostDetails[3]), new XAttribute("IsEnabled", "1")));
                                        document.Save(configFilePath);
                                        break;
                                    case 3:
                                        // Three fields carry no Hostkey and give four attributes:
                                        // Hostname, Hostwinuser, Hostwinpass and IsEnabled.
                                        document.Descendants("CalvaBex").Descendants(convertedUsername).FirstOrDefault().Add(new XElement("HostDesc", new XAttribute("Hostname", hostDetails[0]), new XAttribute("Hostwinuser", hostDetails[1]), new XAttribute("Hostwinpass", hostDetails[2]), new XAttribute("IsEnabled", "1")));
                                        document.Save(configFilePath);
                                        break;
                                    case 2:
                                        // Two fields give Hostname, Hostkey and IsEnabled, the
                                        // three-attribute layout the reader decrypts as a host
                                        // key.
                                        document.Descendants("CalvaBex").Descendants(convertedUsername).FirstOrDefault().Add(new XElement("HostDesc", new XAttribute("Hostname", hostDetails[0]), new XAttribute("Hostkey", hostDetails[1]), new XAttribute("IsEnabled", "1")));
                                        document.Save(configFilePath);
                                        break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.WriteErrorLog("Inner exception @ WriteHost if:" + ex.ToString());
                        }
                    }
                    else
                    {
                        try
                        {
                            // No element exists for this user yet, so the HostDesc is wrapped in a
                            // new user element added under the first CalvaBex. Any set other than
                            // 2, 3 or 4 writes nothing.
                            switch (set)
                            {
                                case 4:
                                    document.Descendants("CalvaBex").FirstOrDefault().Add(new XElement(convertedUsername, new XElement("HostDesc", new XAttribute("Hostname", hostDetails[0]), new XAttribute("Hostkey", hostDetails[1]), new XAttribute("Hostwinuser", hostDetails[2]), new XAttribute("Hostwinpass", hostDetails[3]), new XAttribute("IsEnabled", "1"))));
                                    document.Save(configFilePath);
                                    break;
                                case 3:
                                    document.Descendants("CalvaBex").FirstOrDefault().Add(new XElement(convertedUsername, new XElement("HostDesc", new XAttribute("Hostname", hostDetails[0]), new XAttribute("Hostwinuser", hostDetails[1]), new XAttribute("Hostwinpass", hostDetails[2]), new XAttribute("IsEnabled", "1"))));
                                    document.Save(configFilePath);
                                    break;
                                case 2:
                                    document.Descendants("CalvaBex").FirstOrDefault().Add(new XElement(convertedUsername, new XElement("HostDesc", new XAttribute("Hostname", hostDetails[0]), new XAttribute("Hostkey", hostDetails[1]), new XAttribute("IsEnabled", "1"))));
                                    document.Save(configFilePath);
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.WriteErrorLog("Inner exception @ WriteHost else:" + ex.ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception @ WriteHostDescriptionsXML: " + ex.Message);
            }
        }
        /// <summary>
        /// Fills HostDic for the current user: host name maps to the decrypted key, and host name
        /// plus "OSUser" or "OSPass" maps to the Windows user or password. Elements without
        /// IsEnabled, or with "0", are read from plain Base64 and re-saved in the encrypted form.
        /// Keys are then lower-cased, and when App.IsWinAuthSet is "1" but no Windows values exist
        /// for App.HostDescription, the command-line file may supply them. Errors are logged, and
        /// HostDic keeps what was gathered before the failure.
        /// </summary>
        public static void ReadHostDescriptionsXML(out Dictionary<string, string> HostDic)
        {
            lock(_lockObject)
            {
                // Assigned first so the out parameter is always set, even when reading fails.
                HostDic = new Dictionary<string, string>();
                IniFile Inifile = new IniFile("RPCSettings.ini");
                string loggedIn = string.Empty;
                loggedIn = App.WebLoggedinUser;
                if (string.IsNullOrEmpty(loggedIn))
                {
                    loggedIn = Inifile.Read("userTopicID", "WebLauncher");
                }
                string loggedInUserId = Convert.ToBase64String(Encoding.UTF8.GetBytes(loggedIn));
                loggedInUserId = XmlConvert.EncodeName(loggedInUserId);
                try
                {
                    XmlDocument xmlDocument = new XmlDocument();
                    IniFile pathIni = new IniFile("Path.INI");
                    string dataPath = pathIni.Read("path", "Path");
                    if (File.Exists(dataPath + @"HostDescriptions.xml"))
                    {
                        xmlDocument.Load(dataPath + @"HostDescriptions.xml");
                        XmlNodeList mainNodes = xmlDocument.SelectNodes("/CalvaBex");
                        string selHostName = string.Empty;
                        string selHostKey = string.Empty;
                        string selHostUser = string.Empty;
                        string selHostPass = string.Empty;
                        string isEnabled = string.Empty;

                        XmlNode xmlNode = mainNodes.Item(0);

                        // Null when the user has no element, which leaves HostDic empty before the
                        // lookups below.
                        XmlNode subNode = xmlNode.SelectSingleNode(loggedInUserId);
                        if (subNode != null && subNode.HasChildNodes)
                        {
                            foreach (XmlNode childNode in subNode.ChildNodes)
                            {
                                if (childNode.Attributes.Count >= 2)
                                {
                                    // Cleared for each element so values from the previous host do
                                    // not carry into this one.
                                    selHostKey = selHostUser = selHostPass = isEnabled = string.Empty;
                                    selHostName = childNode.Attributes.GetNamedItem("Hostname").Value.Trim();
                                    if (childNode.Attributes.GetNamedItem("IsEnabled")!=null)
                                    {
                                        isEnabled = childNode.Attributes.GetNamedItem("IsEnabled").Value.Trim();
                                    }
                                    // A missing or "0" IsEnabled marks the older layout, whose
                                    // values are Base64 rather than AES-encrypted.
                                    if (string.IsNullOrEmpty(isEnabled) || isEnabled=="0")
                                    {
                                        if (childNode.Attributes.Count == 2)
                                        {
                                            // Two attributes mean Hostname and Hostkey. The key
                                            // goes through
                                            // UnicodeConversionUtility.ConvertFromBase64 with "0",
                                            // then a standard Base64 decode to UTF-8 text.
                                            selHostKey = childNode.Attributes.GetNamedItem("Hostkey").Value.Trim();
                                            if (!string.IsNullOrEmpty(selHostKey))
                                            {
                                                byte[] data = Convert.FromBase64String(UnicodeConversionUtility.GetInstance.ConvertFromBase64(selHostKey,"0"));
                                                selHostKey = Encoding.UTF8.GetString(data);
                                                // Dictionary.Add throws on a duplicate host name;
                                                // that ends the whole scan, and the catch at the end
                                                // logs it.
                                                HostDic.Add(selHostName, selHostKey);
                                            }
                                        }
                                        else if (childNode.Attributes.Count == 3)
                                        {
                                            // Windows values share the dictionary with host keys
                                            // by adding a suffix to the host name; for example
                                            // host "srv1" gives the keys "srv1OSUser" and
                                            // "srv1OSPass".
                                            string winUser = selHostName + "OSUser";
                                            string winPass =  selHostName + "OSPass";
                                            if (childNode.Attributes.GetNamedItem("Hostwinuser") != null)
                                            {
                                                selHostUser = childNode.Attributes.GetNamedItem("Hostwinuser").Value.Trim();
                                            }
                                            // A missing Hostwinuser leaves selHostUser empty, and
                                            // an empty string decodes to an empty value here.
                                            byte[] data = Convert.FromBase64String(selHostUser);
                                            selHostUser = Encoding.UTF8.GetString(data);
                                            HostDic.Add(winUser, selHostUser);
											if (childNode.Attributes.GetNamedItem("Hostwinpass") != null)
                                            {
                                                selHostPass = childNode.Attributes.GetNamedItem("Hostwinpass").Value.Trim();
                                            }
                                            byte[] data1 = Convert.FromBase64String(selHostPass);
                                            selHostPass = Encoding.UTF8.GetString(data1);
											HostDic.Add(winPass, selHostPass);
                                        }
                                        // Re-saves this host through AddToHostDescriptionXML,
                                        // which replaces the element with the AES form and
                                        // IsEnabled "1". The lock is re-entered on the same
                                        // thread, and the loop keeps walking the document already
                                        // loaded into memory, so rewriting the file does not
                                        // change what is iterated.
                                        ReadWriteHostDetails.AddToHostDescriptionXML(selHostName, selHostKey, selHostUser, selHostPass);
                                    }
                                    else if (isEnabled == "1")
                                    {
                                        // Encrypted layout with three attributes: Hostname,
                                        // Hostkey and IsEnabled. The key is AES-decrypted and then
                                        // passed through ConvertFromBase64 with "0".
                                        if (childNode.Attributes.Count == 3)
                                        {
                                            XmlNode xmlHostKeyAttribute = childNode.Attributes.GetNamedItem("Hostkey");
                                            if (xmlHostKeyAttribute != null)
                                            {
                                                selHostKey = xmlHostKeyAttribute.Value;
                                                if (!string.IsNullOrEmpty(selHostKey))
                                                {
                                                    selHostKey = selHostKey.Trim();
                                                    string decryptHostKey = AesHostKeyDecrypt(selHostKey);
                                                    decryptHostKey = UnicodeConversionUtility.GetInstance.ConvertFromBase64(decryptHostKey, "0");
                                                    HostDic.Add(selHostName, decryptHostKey);
                                                }
                                            }
                                        }
                                        else if (childNode.Attributes.Count >=4)
                                        {
                                            XmlNode xmlHostKeyAttribute = childNode.Attributes.GetNamedItem("Hostkey");
                                            if (xmlHostKeyAttribute != null)
                                            {
                                                selHostKey = xmlHostKeyAttribute.Value;
                                                if (!string.IsNullOrEmpty(selHostKey))
                                                {
                                                    selHostKey = selHostKey.Trim();
                                                    string decryptHostKey = AesHostKeyDecrypt(selHostKey);
                                                    decryptHostKey = UnicodeConversionUtility.GetInstance.ConvertFromBase64(decryptHostKey, "0");
                                                    HostDic.Add(selHostName, decryptHostKey);
                                                }
                                            }
                                            XmlNode xmlHostWinUserAttribute = childNode.Attributes.GetNamedItem("Hostwinuser");
                                            XmlNode xmlHostWinPassAttribute = childNode.Attributes.GetNamedItem("Hostwinpass");
                                            // The Windows values are added only as a pair, and are
                                            // only AES-decrypted, with no further Base64 step.
                                            if (xmlHostWinUserAttribute != null && xmlHostWinPassAttribute != null)
                                            {
                                                selHostUser = xmlHostWinUserAttribute.Value;
                                                selHostPass = xmlHostWinPassAttribute.Value;
                                                if (!string.IsNullOrEmpty(selHostUser) && !string.IsNullOrEmpty(selHostPass))
                                                {
                                                    selHostUser = selHostUser.Trim();
                                                    selHostPass = selHostPass.Trim();
                                                    string decryptWinUser = AesHostKeyDecrypt(selHostUser);
                                                    string decryptWinPass = AesHostKeyDecrypt(selHostPass);
                                                    string winUser = selHostName + "OSUser";
                                                    string winPass = selHostName + "OSPass";
                                                    HostDic.Add(winUser, decryptWinUser);
                                                    HostDic.Add(winPass, decryptWinPass);
                                                }
                                            }
                                        }
                                    }
                                    
                                }
                            }
                        }
                    }
                    // The lookups below target the host named by App.HostDescription; the three
                    // results stay empty when HostDic is empty.
                    string hostDescription = App.HostDescription;
                    string isWinAuthSet = App.IsWinAuthSet;
                    string hostKeyFromDictionary = string.Empty;
                    string userFromDirectionary = string.Empty;
                    string passwordFromDirectionary = string.Empty;
                    if ((HostDic?.Count) > 0)
                    {
                        // Keys are lower-cased so the lookups ignore case. Two host names that
                        // differ only in case make ToDictionary throw, which is logged and leaves
                        // HostDic as built above.
                        HostDic = HostDic.Where(entry => entry.Key != null).ToDictionary(entry => entry.Key.ToLower(), entry => entry.Value);
                        HostDic.TryGetValue(hostDescription.ToLower(), out hostKeyFromDictionary);
                        // The suffixes are lower-cased to match, so "Srv1OSUser" is now found as
                        // "srv1osuser".
                        string winUser = hostDescription.ToLower() + "osuser";
                        string winPass = hostDescription.ToLower() + "ospass";
                        HostDic.TryGetValue(winUser, out userFromDirectionary);
                        HostDic.TryGetValue(winPass, out passwordFromDirectionary);
                    }
                    // Asked only when Windows authentication is set and neither Windows value was
                    // found; the returned dictionary replaces HostDic.
                    if (isWinAuthSet == "1" && string.IsNullOrEmpty(userFromDirectionary) && string.IsNullOrEmpty(passwordFromDirectionary))
                    {
                        HostDic = CheckCredentialsFromCommandLineXML(HostDic, hostKeyFromDictionary);
                    }
                }
                catch (System.Exception ex)
                {
                    Log.WriteErrorLog("3");
                    Log.WriteErrorLog("Exception @ ReadHostDescriptionsXML: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Looks up Windows credentials for the machine id held Base64-encoded in App.MachineId in
        /// CmdHostDescriptions.xml. When both user and password are found they are saved for
        /// App.HostDescription through AddToHostDescriptionXML and AddToHostDescriptionRMXML with
        /// "1", and a new dictionary holding only the two lower-cased OS keys is returned.
        /// Otherwise HostDic is returned unchanged.
        /// </summary>
        private static Dictionary<string, string> CheckCredentialsFromCommandLineXML(Dictionary<string, string> HostDic, string personalKey)
        {
            // If an exception is thrown before either branch assigns, this empty dictionary is
            // what the caller receives.
            Dictionary<string, string> winHostDic = new Dictionary<string, string>();
            lock(_lockObject)
            {
            try
            {
                string hostDescription = App.HostDescription;
                Log.WriteErrorLog("ReadCmdHostDescFromXml started.");
                // Base64Decode yields an empty string for invalid input, which then selects the
                // element named "Host_".
                string machineIDFromCommandLine = ReadWriteHostDetails.Base64Decode(App.MachineId);
                string adminUser = string.Empty;
                string password = string.Empty;
                // Check in XML Hosts
                ReadCmdHostDescFromXml(machineIDFromCommandLine, ref adminUser, ref password);
                if (!string.IsNullOrEmpty(adminUser) && !string.IsNullOrEmpty(password))
                {
                    Log.WriteErrorLog("Credentials from Command Line XML hostWinUserName " + adminUser);
                    // personalKey is passed as the Password argument, so when it is non-empty
                    // AddToHostDescriptionXML stores the key and not these Windows values; they
                    // still reach the returned dictionary.
                    ReadWriteHostDetails.AddToHostDescriptionXML(hostDescription, personalKey, adminUser, password);
                    ReadWriteHostDetails.AddToHostDescriptionRMXML(hostDescription, "1");
                    string winUser = hostDescription.ToLower() + "osuser";
                    string winPass = hostDescription.ToLower() + "ospass";
                    winHostDic.Add(winUser, adminUser);
                    winHostDic.Add(winPass, password);
                }
                else
                {
                    // The same instance is returned, so the caller keeps its host key entries.
                    winHostDic = HostDic;
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception @ CheckCredentialsFromCommandLineXML: " + ex.Message);
            }
            }

            return winHostDic;
        }
        /// <summary>
        /// Follows the rebuild pattern of AddToHostDescriptionXML for HostDescRM.xml, where each
        /// HostDesc holds a Hostname and a RememberKey. An empty RememberKey adds nothing for
        /// HostDes. The list goes to WriteHostDescriptionsRMXML with App.HostDescription, not
        /// HostDes, so that value decides which entry is written.
        /// </summary>
        public static void AddToHostDescriptionRMXML(string HostDes, string RememberKey)
        {
            lock(_lockObject)
            {
            IniFile Inifile = new IniFile("RPCSettings.ini");
            List<string> hostDetails = new List<string>();
            try
            {
                XmlDocument xmlDocument = new XmlDocument();
                IniFile pathIni = new IniFile("Path.INI");
                string dataPath = pathIni.Read("path", "Path");
                Log.WriteErrorLog("data path: " + dataPath);
                if (File.Exists(dataPath + @"HostDescRM.xml"))
                {
                    xmlDocument.Load(dataPath + @"HostDescRM.xml");
                    XmlNodeList mainNodes = xmlDocument.SelectNodes("/CalvaBex");
                    XmlNode xmlNode = mainNodes.Item(0);
					string loggedIn = string.Empty;
                    loggedIn = App.WebLoggedinUser;
                    if (string.IsNullOrEmpty(loggedIn))
                    {
                        loggedIn = Inifile.Read("userTopicID", "WebLauncher");
                    }
                    string convertedUsername = Convert.ToBase64String(Encoding.UTF8.GetBytes(loggedIn));
                    convertedUsername = XmlConvert.EncodeName(convertedUsername);
                    XmlNode subNode = xmlNode.SelectSingleNode(convertedUsername);
                    bool hostDescExists = false;
                    if (subNode != null && subNode.HasChildNodes)
                    {
                        foreach (XmlNode childNode in subNode.ChildNodes)
                        {
                            if (childNode.Attributes.Count >= 2)
                            {
                                string connAsHost = string.Empty;

                                // Exact match after trimming; with an empty RememberKey the match
                                // is still recorded but no entry is built for it.
                                if (HostDes.Trim() == childNode.Attributes.GetNamedItem("Hostname").Value.Trim())
                                {   
                                    if (!string.IsNullOrEmpty(RememberKey))
                                    {
                                        connAsHost = HostDes.Trim() + "|" + RememberKey;
                                    }
                                    hostDescExists = true;
                                }
                                else if (childNode.Attributes.Count == 2 && !string.IsNullOrEmpty(childNode.Attributes.GetNamedItem("RememberKey").Value.Trim()))
                                {
                                    // APC STORED KEY FORMAT
                                    connAsHost = childNode.Attributes.GetNamedItem("Hostname").Value.Trim() + "|" +
                                        childNode.Attributes.GetNamedItem("RememberKey").Value.Trim();
                                }
                                if (!string.IsNullOrEmpty(connAsHost))
                                {
                                    hostDetails.Add(connAsHost);
                                }
                            }
                        }
                        // Appended only when no existing element matched HostDes.
                        if (!hostDescExists)
                        {
                            if (!string.IsNullOrEmpty(RememberKey))
                            {
                                string pass = HostDes.Trim() + "|" + RememberKey;
                                hostDetails.Add(pass);
                            }
                        }
                    }
                    else
                    {
                        // The user has no element or no hosts yet, so the new entry is the only
                        // one.
                        if (!string.IsNullOrEmpty(RememberKey))
                        {
                            string pass = HostDes.Trim() + "|" + RememberKey;
                            hostDetails.Add(pass);
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(RememberKey))
                {
                    string pass = HostDes.Trim() + "|" + RememberKey;
                    hostDetails.Add(pass);
                }
            }
            catch (Exception) { }
            try
            {
                // Runs even after a failure above; App.HostDescription selects which entry of the
                // list is written.
                WriteHostDescriptionsRMXML(hostDetails, App.HostDescription);
            }
            catch (Exception) { }
            }
        }
        /// <summary>
        /// Replaces the current user's HostDesc for the selected entry in HostDescRM.xml with
        /// Hostname and RememberKey attributes, creating the file and the user element when
        /// missing. Every failure is logged rather than thrown.
        /// </summary>
        private static void WriteHostDescriptionsRMXML(List<String> hostDetailsList, string hostDesc)
        {
            try
            {
                IniFile Inifile = new IniFile("RPCSettings.ini");
                IniFile pathIni = new IniFile("Path.INI");
                string dataPath = pathIni.Read("path", "Path");
                string configFilePath = dataPath + @"HostDescRM.xml";
                Log.WriteErrorLog("data path: " + dataPath);
                string loggedInUserId = string.Empty;
                loggedInUserId = App.WebLoggedinUser;
                if (string.IsNullOrEmpty(loggedInUserId))
                {
                    loggedInUserId = Inifile.Read("userTopicID", "WebLauncher");
                }
                string convertedUsername = Convert.ToBase64String(Encoding.UTF8.GetBytes(loggedInUserId));
                convertedUsername = XmlConvert.EncodeName(convertedUsername);
                Log.WriteErrorLog("User : " + loggedInUserId);
                Log.WriteErrorLog("ConvertedUsername : " + convertedUsername);
                string[] hostDetails = null;
                // hostDetails is not reset on a mismatch, so with no match it ends as the last
                // entry's fields and that entry is written. With an empty list it stays null, the
                // indexing below throws, the catch logs it, and nothing is written.
                foreach (string hostEntry in hostDetailsList)
                {
                    hostDetails = hostEntry.Split('|');
                    if (!string.IsNullOrEmpty(hostDesc))
                    {
                        if (hostDetails[0].ToLower() == hostDesc.ToLower())
                        {
                            break;
                        }
                    }
                }

                // objDoc only creates a missing file with its root and user element; the edits
                // below use an XDocument read back from disk.
                XmlDocument objDoc = new XmlDocument();
                try
                {
                    if (File.Exists(configFilePath))
                    {
                        objDoc.Load(configFilePath);
                    }
                    else
                    {
                        XmlElement rootElm = objDoc.CreateElement(string.Empty, "CalvaBex", string.Empty);
                        objDoc.AppendChild(rootElm);
                        XmlElement child = objDoc.CreateElement(string.Empty, convertedUsername, string.Empty);
                        rootElm.AppendChild(child);
                        objDoc.Save(configFilePath);
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteErrorLog("Exception @ writehostdesc: " + ex.ToString());
                }
                try
                {
                    XmlNode rootNode = objDoc.DocumentElement;
                    if (objDoc.SelectNodes(rootNode.Name) != null)
                    {
                        XDocument document = XDocument.Load(configFilePath);
                        XElement xE = document.Descendants("CalvaBex").Descendants(convertedUsername).FirstOrDefault();
                        if (xE != null)
                        {
                            // Only the first element whose Hostname exactly equals the selected
                            // name is removed.
                            var xE1 = document.Descendants("CalvaBex").Descendants(convertedUsername).Descendants("HostDesc").Where(m => (string)m.Attribute("Hostname") == hostDetails[0]);
                            XElement realDescNode = xE1.FirstOrDefault();
                            if (realDescNode != null)
                            {
                                realDescNode.Remove();
                                document.Save(configFilePath);
                            }
                        }
                        if (xE != null)
                        {
                            try
                            {
                                // The entry needs at least two fields; a one-field entry throws on
                                // hostDetails[1] and is logged by the catch.
                                document.Descendants("CalvaBex").Descendants(convertedUsername).FirstOrDefault().Add(new XElement("HostDesc", new XAttribute("Hostname", hostDetails[0]), new XAttribute("RememberKey", hostDetails[1])));
                                document.Save(configFilePath);
                            }
                            catch (Exception ex)
                            {
                                Log.WriteErrorLog("Inner exception @ WriteRMHost if:" + ex.ToString());
                            }
                        }
                        else
                        {
                            try
                            {
                                // No element for this user yet, so one is created under the first
                                // CalvaBex with the HostDesc inside.
                                document.Descendants("CalvaBex").FirstOrDefault().Add(new XElement(convertedUsername, new XElement("HostDesc", new XAttribute("Hostname", hostDetails[0]), new XAttribute("RememberKey", hostDetails[1]))));
                                document.Save(configFilePath);
                            }
                            catch (Exception ex)
                            {
                                Log.WriteErrorLog("Inner exception @ WriteRMHost else:" + ex.ToString());
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteErrorLog("E @ WriteHostDescriptionsRMXML inner : " + ex.ToString());
                }
            }
            catch(Exception ex)
            {
                Log.WriteErrorLog("E @ WriteHostDescriptionsRMXML : "+ex.ToString());
            }
        }
        /// <summary>
        /// Returns Hostname mapped to RememberKey for the current user from HostDescRM.xml, with
        /// keys keeping their case. A duplicate Hostname or an element without RememberKey throws;
        /// the catch is empty, so HostDic keeps the entries read before that point.
        /// </summary>
        public static void ReadHostDescRMXML(out Dictionary<string, string> HostDic)
        {
            lock(_lockObject)
            {
            HostDic = new Dictionary<string, string>();
            IniFile Inifile = new IniFile("RPCSettings.ini");
            string loggedInUserId = string.Empty;
            loggedInUserId = App.WebLoggedinUser;
            if (string.IsNullOrEmpty(loggedInUserId))
            {
                loggedInUserId = Inifile.Read("userTopicID", "WebLauncher");
            }
            string convertedUsername = Convert.ToBase64String(Encoding.UTF8.GetBytes(loggedInUserId));
            convertedUsername = XmlConvert.EncodeName(convertedUsername);
                try
                {
                    XmlDocument xmlDocument = new XmlDocument();
                    IniFile pathIni = new IniFile("Path.INI");
                    string dataPath = pathIni.Read("path", "Path");
                    Log.WriteErrorLog("data path: " + dataPath);
                    if (File.Exists(dataPath + @"HostDescRM.xml"))
                    {
                        xmlDocument.Load(dataPath + @"HostDescRM.xml");
                        XmlNodeList mainNodes = xmlDocument.SelectNodes("/CalvaBex");
                        string selHostName = string.Empty;
                        string selHostKey = string.Empty;
                        XmlNode xmlNode = mainNodes.Item(0);
                        XmlNode subNode = xmlNode.SelectSingleNode(convertedUsername);
                        if (subNode != null && subNode.HasChildNodes)
                        {
                            foreach (XmlNode childNode in subNode.ChildNodes)
                            {
                                if (childNode.Attributes.Count >= 2) 
                                {
                                    selHostName = childNode.Attributes.GetNamedItem("Hostname").Value.Trim();
                                    selHostKey = childNode.Attributes.GetNamedItem("RememberKey").Value.Trim();
									HostDic.Add(selHostName, selHostKey);
                                }
                            }
                        }
                    }
                }
                catch(Exception)
                {

                }
            }
        }
       
        /// <summary>
        /// AES-encrypts the text, written as UTF-8, with the key and IV built from the ASCII
        /// literals below, and returns the ciphertext as Base64. AesCryptoServiceProvider uses CBC
        /// mode and PKCS7 padding by default, so output is whole 16-byte blocks: 5 ASCII characters
        /// give 16 bytes and 24 Base64 characters, while 16 characters give 32 bytes. Null or empty
        /// input, or any exception, returns an empty string.
        /// </summary>
        public static string AesHostKeyEncrypt(string plainText)
        {
            string keyString = string.Empty;
            if(!string.IsNullOrEmpty(plainText))
            {
            try
            {
                var key = Encoding.ASCII.GetBytes("PLACEHOLDER_AES_KEY_32_BYTES_XXX");
                var ivArray = Encoding.ASCII.GetBytes("PLACEHOLDER_IV16");
                byte[] encrypted;
                using (AesCryptoServiceProvider aesAlg = new AesCryptoServiceProvider())
                {
                    ICryptoTransform encryptor = aesAlg.CreateEncryptor(key, ivArray);
                    using (MemoryStream msEncrypt = new MemoryStream())
                    {
                        using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                        {
                            using (StreamWriter swEncryptor = new StreamWriter(csEncrypt))
                            {
                                swEncryptor.Write(plainText);
                            }
                            // Read only after the writer's using block ends: disposing the writer
                            // flushes it and disposes the CryptoStream, which writes the final
                            // padded block. ToArray still works on the closed MemoryStream.
                            encrypted = msEncrypt.ToArray();
                        }
                    }
                }
                keyString = Convert.ToBase64String(encrypted);
            }
            catch (Exception ex)
            {
                    Log.WriteErrorLog("Exception @ AesHostKeyEncrypt [" + ex.ToString() + "]");
                }
            }
            return keyString;
        }

        /// <summary>
        /// Reverses AesHostKeyEncrypt with the same key and IV: Base64 text in, UTF-8 text out.
        /// Null or empty input, bad Base64 or a padding error during the read returns an empty
        /// string after logging.
        /// </summary>
        public static string AesHostKeyDecrypt(string encryptedHostkey)
        {
            string decryptHostkey = string.Empty;            
            if(!string.IsNullOrEmpty(encryptedHostkey))
            {
            try
            {
                byte[] cipher = Convert.FromBase64String(encryptedHostkey);                
                var key = Encoding.ASCII.GetBytes("PLACEHOLDER_AES_KEY_32_BYTES_XXX");
                var ivArray = Encoding.ASCII.GetBytes("PLACEHOLDER_IV16");
                byte[] fromEncrypt;
                //Set up
                using (AesCryptoServiceProvider aesAlg = new AesCryptoServiceProvider())
                {
                    //Create a decrytor to perform the stream transform.
                    ICryptoTransform decryptor = aesAlg.CreateDecryptor(key, ivArray);
                    using (MemoryStream msDecrypt = new System.IO.MemoryStream(cipher))
                    {
                        using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                        {
                            // The buffer matches the ciphertext length, which PKCS7 padding keeps
                            // longer than the plaintext; the read fills the front and the unused
                            // tail stays zero. Example: the 16 cipher bytes for "abcde" leave 11
                            // zero bytes, which TrimEnd removes below.
                            fromEncrypt = new byte[cipher.Length];
                            csDecrypt.Read(fromEncrypt, 0, fromEncrypt.Length);
                        }
                    }
                }
                //Convert the byte array back into a string.
                decryptHostkey = Encoding.UTF8.GetString(fromEncrypt, 0, fromEncrypt.Length).TrimEnd('\0');
            }
            catch (Exception ex)
            {
                    Log.WriteErrorLog("Exception @ AesHostKeyDecrypt [" + ex.ToString() + "]");
                }
            }
            return decryptHostkey;
        }

        /// <summary>
        /// Removes the current user's HostDesc for HostDes from HostDescriptions.xml. PKAWL gives
        /// the connection type, "APC" for a stored Hostkey or "AWL" for Windows credentials, and
        /// decides whether the emptied form or the stored values are used for the matching entry;
        /// the list is rebuilt much as in AddToHostDescriptionXML. Errors are logged or swallowed.
        /// </summary>
        public static void DeleteHostDesc(string HostDes, string PKAWL)
        {
            lock(_lockObject)
            {
            IniFile Inifile = new IniFile("RPCSettings.ini");
            List<string> hostDetails = new List<string>();
            try
            {
                XmlDocument xmlDocument = new XmlDocument();
                IniFile pathIni = new IniFile("Path.INI");
                string dataPath = pathIni.Read("path", "Path");
                Log.WriteErrorLog("data path: " + dataPath);
                if (File.Exists(dataPath + @"HostDescriptions.xml"))
                {
                    xmlDocument.Load(dataPath + @"HostDescriptions.xml");
                    XmlNodeList mainNodes = xmlDocument.SelectNodes("/CalvaBex");
                    string lockedCheck = PKAWL;
                    bool entryToRemove = false;
                    XmlNode xmlNode = mainNodes.Item(0);

                    string loggedIn = string.Empty;
                    loggedIn = App.WebLoggedinUser;
                    if (string.IsNullOrEmpty(loggedIn))
                    {
                        loggedIn = Inifile.Read("userTopicID", "WebLauncher");
                    }
                    string convertedUsername = Convert.ToBase64String(Encoding.UTF8.GetBytes(loggedIn));
                    convertedUsername = XmlConvert.EncodeName(convertedUsername);
                    XmlNode subNode = xmlNode.SelectSingleNode(convertedUsername);
                    if (subNode != null && subNode.HasChildNodes)
                    {
                        foreach (XmlNode childNode in subNode.ChildNodes)
                        {
                            // Elements with fewer than three attributes are not collected and stay
                            // in the file untouched.
                            if (childNode.Attributes.Count >= 3)
                            {
                                entryToRemove = false;
                                string newEntry = string.Empty;
                                if (HostDes.Trim() == childNode.Attributes.GetNamedItem("Hostname").Value.Trim())
                                {
                                    // Check whether it is APC or AWL locked connection
                                    if (childNode.Attributes.Count == 3 &&
                                        !string.IsNullOrEmpty(childNode.Attributes.GetNamedItem("Hostkey")?.Value.Trim()) &&
                                        lockedCheck == "APC")
                                    {
                                        // APC case: the entry becomes "host|" with the key
                                        // emptied.
                                        entryToRemove = true;
                                        newEntry = childNode.Attributes.GetNamedItem("Hostname").Value.Trim() + "|" + string.Empty;
                                    }
                                    else if (childNode.Attributes.Count > 3)
                                    {
                                        if (!string.IsNullOrEmpty(childNode.Attributes.GetNamedItem("Hostwinuser").Value.Trim()) ||
                                        !string.IsNullOrEmpty(childNode.Attributes.GetNamedItem("Hostwinpass").Value.Trim()))
                                        {
                                            if (lockedCheck == "AWL")
                                            {
                                                // AWL case: the entry becomes "host||" with both
                                                // Windows values emptied.
                                                entryToRemove = true;
                                                newEntry = childNode.Attributes.GetNamedItem("Hostname").Value.Trim() + "|" +
                                                    string.Empty + "|" + string.Empty;
                                            }
                                        }
                                    }
                                    // When the connection type does not fit the element, the entry
                                    // is rebuilt from the stored values instead.
                                    if (!entryToRemove)
                                    {
                                        if (childNode.Attributes.Count == 3 && !string.IsNullOrEmpty(childNode.Attributes.GetNamedItem("Hostkey")?.Value.Trim()))
                                        {
                                            // APC STORED KEY FORMAT
                                            newEntry = childNode.Attributes.GetNamedItem("Hostname").Value.Trim() + "|" + childNode.Attributes.GetNamedItem("Hostkey").Value.Trim();
                                        }
                                        else if (childNode.Attributes.Count > 3 && (!string.IsNullOrEmpty(childNode.Attributes.GetNamedItem("Hostwinuser").Value.Trim()) || !string.IsNullOrEmpty(childNode.Attributes.GetNamedItem("Hostwinpass").Value.Trim())))
                                        {
                                            // AWL STORED KEY FORMAT
                                            newEntry = childNode.Attributes.GetNamedItem("Hostname").Value.Trim() + "|" + childNode.Attributes.GetNamedItem("Hostwinuser").Value.Trim() + "|" +
                                                childNode.Attributes.GetNamedItem("Hostwinpass").Value.Trim();
                                        }
                                    }
                                }
                                else if (childNode.Attributes.Count == 3 && !string.IsNullOrEmpty(childNode.Attributes.GetNamedItem("Hostkey")?.Value.Trim()))
                                {
                                    // APC STORED KEY FORMAT
                                    newEntry = childNode.Attributes.GetNamedItem("Hostname").Value.Trim() + "|" +
                                        childNode.Attributes.GetNamedItem("Hostkey").Value.Trim();
                                }
                                else if (childNode.Attributes.Count > 3)
                                {
                                    // AWL STORED KEY FORMAT
                                    if (!string.IsNullOrEmpty(childNode.Attributes.GetNamedItem("Hostwinuser").Value.Trim()) ||
                                        !string.IsNullOrEmpty(childNode.Attributes.GetNamedItem("Hostwinpass").Value.Trim()))
                                    {
                                        newEntry = childNode.Attributes.GetNamedItem("Hostname").Value.Trim() + "|" +
                                                     childNode.Attributes.GetNamedItem("Hostwinuser").Value.Trim() + "|" +
                                                     childNode.Attributes.GetNamedItem("Hostwinpass").Value.Trim();
                                    }
                                }
                                // Elements that fit neither stored layout add nothing to the list.
                                if (!string.IsNullOrEmpty(newEntry))
                                {
                                    hostDetails.Add(newEntry);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex) 
            { 
                Log.WriteErrorLog("Exception @ Delete: " + ex.Message); 
            }
            try
            {
                // Skipped when nothing was collected, which includes a missing file or a missing
                // user element.
                if(hostDetails!=null && hostDetails.Count >0)
                {
                    // With deleteEntry true the element matching HostDes is removed and nothing is
                    // appended, so the emptied entries built above are never written back.
                    WriteHostDescriptionsXML(hostDetails, "modifyUser", HostDes, true);
                }
            }
            catch (Exception) { }
            }
        }

        // Decoding base64
        public static string Base64Decode(string base64EncodedData)
        {
            try
            {
                var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
                return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
            }
            catch (Exception) { }
            // Reached for null or invalid Base64, where the decode throws and the catch drops the
            // exception.
            return string.Empty;
        }

        /// <summary>
        /// Reads Windows credentials for hostMachineID from CmdHostDescriptions.xml along root,
        /// CommandLine, the user element and Host_ plus the sanitized id. Domain, HostWinUser and
        /// HostWinPass are each AES-decrypted. Returns true once the host element exists, even if
        /// its values are empty; a ref argument is set only when its stored value is non-empty and
        /// otherwise keeps what the caller passed.
        /// </summary>
        public static bool ReadCmdHostDescFromXml(string hostMachineID, ref string adminUser, ref string password)
        {
            lock(_lockCMDXMLObject)
            {
                bool found = false;
                IniFile Inifile = new IniFile("RPCSettings.ini");
                string loggedInUserId = string.Empty;
                loggedInUserId = App.WebLoggedinUser;
                if (string.IsNullOrEmpty(loggedInUserId))
                {
                    loggedInUserId = Inifile.Read("userTopicID", "WebLauncher");
                }
                string convertedUsername = Convert.ToBase64String(Encoding.UTF8.GetBytes(loggedInUserId));
                convertedUsername = XmlConvert.EncodeName(convertedUsername);
                string hostWinPass;
                string hostWinUser;
                string isRemember;
                string hostWinUserFinal = string.Empty;
                IniFile pathIni = new IniFile("Path.INI");
                string configFilePath = pathIni.Read("path", "Path") + @"CmdHostDescriptions.xml";
                if (File.Exists(configFilePath))
                {
                    var document = XDocument.Load(configFilePath);
                    var rootNode = document.Root;
                    var node = rootNode.Element("CommandLine");
                    if (node != null)
                    {
                        var subNode = node.Element(convertedUsername);
                        if (subNode != null)
                        {
                            string childNodeName = SanitizeXmlElementName("Host_" + hostMachineID);
                            var childNode = subNode.Element(childNodeName);
                            if (childNode != null)
                            {
                                found = true;
                                // Element returns null when a child is missing, and reading Value
                                // then throws; nothing here catches it, so the exception goes to
                                // the caller while the lock statement releases the lock.
                                string hostDomain = childNode.Element("Domain").Value;
                                if (!string.IsNullOrEmpty(hostDomain))
                                {
                                    hostWinUserFinal = AesHostKeyDecrypt(hostDomain);
                                }
                                hostWinUser = childNode.Element("HostWinUser").Value;
                                if (!string.IsNullOrEmpty(hostWinUser))
                                {
                                    if (!string.IsNullOrEmpty(hostWinUserFinal))
                                    {
                                        // A non-empty domain is joined with a backslash; for
                                        // example domain "CORP" and user "admin" give
                                        // "CORP\admin".
                                        adminUser = hostWinUserFinal + @"\" + AesHostKeyDecrypt(hostWinUser);
                                    }
                                    else
                                    {
                                        adminUser = AesHostKeyDecrypt(hostWinUser);
                                    }
                                }
                                hostWinPass = childNode.Element("HostWinPass").Value;
                                if (!string.IsNullOrEmpty(hostWinPass))
                                {
                                    password = AesHostKeyDecrypt(hostWinPass);
                                }
                                isRemember = childNode.Element("Remember").Value;
                            }
                        }
                    }
                }
                return found;
            }
        }
        /// <summary>
        /// Maps arbitrary text to an XML element name so it can be looked up with XElement.Element;
        /// the same input always gives the same name.
        /// </summary>
        private static string SanitizeXmlElementName(string elementName)
        {
            StringBuilder sanitizedName = new StringBuilder();

            foreach (char c in elementName)
            {
                // Allow letters, digits, and underscores, hyphens and dots in the element name
                if (char.IsLetterOrDigit(c) || c == '_' || c == '-' || c == '.')
                {
                    sanitizedName.Append(c);
                }
                else
                {
                    // Replace invalid characters with '_' followed by their hex code
                    sanitizedName.Append('_');
                    // X2 pads to at least two uppercase hex digits, and characters above 0xFF give
                    // more: ':' becomes "_3A" and the euro sign (U+20AC) becomes "_20AC".
                    sanitizedName.Append(((int)c).ToString("X2"));
                }
            }

            // Ensure the element name starts with a letter or underscore
            if (Regex.IsMatch(sanitizedName.ToString(), @"^[\d\-.]"))
            {
                // A leading digit, hyphen or dot gets an underscore prefix, so "9a" becomes "_9a".
                // Names built with the "Host_" prefix start with a letter and do not reach this
                // step.
                sanitizedName.Insert(0, "_");
            }

            return sanitizedName.ToString();
        }
		}
}
