/*
 * Runs a named-pipe listener that accepts CoreViewer clients, reads each one on its own thread and
 * hands every chunk of received text to CoreViewerPipeMessageQue. It also keeps launcher settings
 * in a JSON file shared between threads and encrypts stored credentials. Pipe data flows Start →
 * ListenForClients, a loop that opens one pipe instance per client → ReadDataFromCoreViewer per
 * client, and ConnectedCoreViewerClients is guarded by a static lock. PerformanceCodecJson needs
 * its path set first through JsonForPerformanceCodecSettings, which repairs or creates the file.
 * The Update, Remove and Get methods that touch the file then read it whole under lockFunction,
 * change the object and rewrite the whole file, with credential fields encrypted using a key read
 * from RPCSettings.ini.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Diagnostics;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Management;
using System.Diagnostics.Eventing.Reader;
using System.Runtime.Versioning;
using System.Windows;
using Newtonsoft.Json;

namespace AlmeVio
{
    /// <summary>
    /// PipeName must be set before Start, because each pipe instance the listener opens is created
    /// with its current value.
    /// </summary>
    public class CoreViewerPipeServer
    {
        /// <summary>
        /// Open mode value for CreateNamedPipe meaning duplex access, so the server can both read
        /// from and write to each client on the same handle.
        /// </summary>
        public const uint DUPLEX = (0x00000003);
        /// <summary>
        /// Combined with DUPLEX so each handle is opened for overlapped I/O; this is why
        /// ReadDataFromCoreViewer wraps the handle in a FileStream with isAsync set to true,
        /// matching the handle's mode.
        /// </summary>
        public const uint FILE_FLAG_OVERLAPPED = (0x40000000);
        public const uint GENERIC_WRITE = (0x40000000);
        /// <summary>
        /// Used both as the pipe's in and out buffer size hint and as the size of the per-client
        /// read buffer, so a single Read returns at most 100000 bytes.
        /// </summary>
        public const int BUFFER_SIZE = 100000;
        /// <summary>
        /// Win32 error ConnectNamedPipe reports when a client opened the pipe between
        /// CreateNamedPipe and ConnectNamedPipe; the client is already connected, so the listener
        /// counts this as success.
        /// </summary>
        public const int ERROR_PIPE_CONNECTED = 535;

        public string PipeName;
        private Thread ListenForClientsThread;
        /// <summary>
        /// Every client still being read; the listener thread adds entries and each client's reader
        /// thread removes its own, so all access goes through _clientlockObject.
        /// </summary>
        private List<CoreViewerPipeClient> ConnectedCoreViewerClients = new List<CoreViewerPipeClient>();
        /// <summary>
        /// Static, so this one lock serializes list access across every server object in the
        /// process.
        /// </summary>
        private static Object _clientlockObject = new Object();
        #region Esatblish Named Pipe Communication for CoreViewer  Implementation


        #region Import From Kernel32.dll
        /// <summary>
        /// Returns an invalid handle on failure; SetLastError lets Marshal.GetLastWin32Error report
        /// the reason.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern SafeFileHandle CreateNamedPipe(
        String pipeName,
        uint dwOpenMode,
        uint dwPipeMode,
        uint nMaxInstances,
        uint nOutBufferSize,
        uint nInBufferSize,
        uint nDefaultTimeOut,
        IntPtr lpSecurityAttributes);

        /// <summary>
        /// Returns 0 on failure, with the reason available from Marshal.GetLastWin32Error because
        /// SetLastError is true.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern int ConnectNamedPipe(
           SafeFileHandle hNamedPipe,
           IntPtr lpOverlapped);
        #endregion


        /// <summary>
        /// Start listening for clients
        /// </summary>
        public void Start()
        {
           // The listener needs its own thread because it loops forever and blocks in
           // ConnectNamedPipe while waiting for each client.
           ListenForClientsThread = new Thread(() => { ListenForClients(); });
           ListenForClientsThread.SetApartmentState(ApartmentState.STA);
           ListenForClientsThread.Start();
        }


        /// <summary>
        /// Main Thread Function
        /// </summary>
        private void ListenForClients()
        {
            try
            {
                // Each pass opens one new instance of the same pipe name and waits for one client.
                // Arguments: pipe mode 0 gives a byte-type pipe read in byte mode with blocking
                // waits, 255 is the unlimited-instances value, and timeout 0 takes the system
                // default.
                while (true)
                {
                    //Create a new Named Pipe
                    SafeFileHandle clientHandle = CreateNamedPipe(
                        PipeName,
                        DUPLEX | FILE_FLAG_OVERLAPPED,
                        0,
                        255,
                        BUFFER_SIZE,
                        BUFFER_SIZE,
                        0,
                        IntPtr.Zero);

                    //Verify that the Pipe has been successfully created
                    if (clientHandle.IsInvalid)
                    {
                        // A creation failure ends the listener thread, so no further client can
                        // connect until Start runs again.
                        Log.WriteErrorLog("CoreViewerPipeServer : Could not create named pipe");
                        return;
                    }

                    //Wait for the client to connect to the create Named Pipe

                    if (ConnectNamedPipe(clientHandle, IntPtr.Zero) == 0 && Marshal.GetLastWin32Error() != ERROR_PIPE_CONNECTED)
                    {
                        // A failed connect drops only this instance; the loop goes on and opens a
                        // new one for the next client.
                        Log.WriteErrorLog("CoreViewerPipeServer : Could not connect client");
                        clientHandle.Close();
                        continue;
                    }

                    //Pipe Connected Start Accepting Message
                    CoreViewerPipeClient connectedClient = new CoreViewerPipeClient();
                    // The handle passes to the client object; ReadDataFromCoreViewer wraps it in a
                    // FileStream, and closing that stream closes the handle.
                    connectedClient.handle = clientHandle;


                    lock (_clientlockObject)
                    {
                        ConnectedCoreViewerClients.Add(connectedClient);
                    }

                    //Read For Incoming Message
                    Thread clientThread = new Thread(() => { ReadDataFromCoreViewer(connectedClient); });
                    clientThread.SetApartmentState(ApartmentState.STA);
                    // Each client gets a dedicated thread that blocks in Read, which lets the
                    // listener go straight back to waiting for the next client.
                    clientThread.Start();

                }
            }
            catch (Exception ex)
            {
                // Any unexpected exception also ends the listener loop, and only the log records
                // it.
                Log.WriteErrorLog("E @ ListenForClients : " + ex.ToString());
            }
        }

        /// <summary>
        /// Read Message From CoreViewer
        /// </summary>
        /// <param name="coreviewerClient"></param>
        private void ReadDataFromCoreViewer(CoreViewerPipeClient coreviewerClient)
        {
            try
            {
                // isAsync true matches the FILE_FLAG_OVERLAPPED the pipe was created with; the
                // stream is stored on the client object so later code can reach the same pipe.
                coreviewerClient.stream = new FileStream(coreviewerClient.handle, FileAccess.ReadWrite, BUFFER_SIZE, true);

                // One buffer reused for every Read from this client; only the first readCount
                // bytes of each read are decoded.
                byte[] readByteBuffer = new byte[BUFFER_SIZE];
                // ASCII decoding turns any byte above 127 into '?', so only 7-bit text arrives
                // unchanged.
                ASCIIEncoding encoder = new ASCIIEncoding();

                while (true)
                {
                    int readCount = 0;
                    try
                    {
                        // Returns whatever bytes are available, up to BUFFER_SIZE. The text from
                        // each call is queued as one unit, since a byte-mode pipe keeps no
                        // boundaries between the client's separate writes.
                        readCount = coreviewerClient.stream.Read(readByteBuffer, 0, BUFFER_SIZE);
                    }
                    catch (Exception ex)
                    {
                        // A read failure, such as a broken pipe, ends this client's loop just as a
                        // clean disconnect does.
                        break;
                    }

                    // Zero bytes means the client closed its end of the pipe.
                    if (readCount == 0)
                    {
                        break;
                    }

                    string dataReadFromServer = encoder.GetString(readByteBuffer, 0, readCount);
                    // The full text of every received message goes to the log.
                    Log.WriteErrorLog("CoreViewerPipeServer : Received Pipe Message from CoreViewer : " + dataReadFromServer);

                    if (!String.IsNullOrEmpty(dataReadFromServer))
                    {
                        //Queue Pipe Message - Let The Shared Messages Handler will Process
                        CoreViewerPipeMessageQue.GetInstance.EnqueMessage(dataReadFromServer);
                    }

                }

                // Cleanup runs once the read loop ends; the client leaves the shared list before
                // its stream is closed.
                lock (_clientlockObject)
                {
                    ConnectedCoreViewerClients.Remove(coreviewerClient);
                }
                // Closing the FileStream also releases the pipe handle it wraps, which ends this
                // pipe instance.
                coreviewerClient.stream.Close();
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ ReadDataFromCoreViewer : " + ex.ToString());
            }
        }
        #endregion
    }

    /// <summary>
    /// Property names are the JSON keys Newtonsoft.Json writes and reads, so renaming a property
    /// changes the wire format.
    /// </summary>
    public class ChatMessageTO
    {
        public string message_type { get; set; } = string.Empty;
        public string to_machine_id { get; set; } = string.Empty;
        public string to_username { get; set; } = string.Empty;
        /// <summary>
        /// Starts as null, unlike the string members, so it has to be assigned before its fields
        /// are used.
        /// </summary>
        public ChatDataMessageToDetails message_details { get; set; }
    }

    public class ChatDataMessageToDetails
    {
        public string type { get; set; } = string.Empty;
        /// <summary>
        /// Held as a string rather than an object, so any structured data placed here travels as
        /// one serialized string value.
        /// </summary>
        public string chat_details { get; set; } = string.Empty;
    }

    /// <summary>
    /// String members start empty rather than null, so a new instance serializes every key with an
    /// empty value.
    /// </summary>
    public class ChatDetails
    {
        public string best_proxy { get; set; } = string.Empty;
        public string machine_id { get; set; } = string.Empty;
        public string connection_id { get; set; } = string.Empty;
        public string remote_machine_name { get; set; } = string.Empty;
        public string remote_os { get; set; } = string.Empty;
    }
    /// <summary>
    /// Unlike the chat classes, these members have no initializers and start as null; hostInitiated
    /// is text, not a bool.
    /// </summary>
    public class PerformanceStartChatClientMsgDetails
    {
        public string machineId { get; set; }
        public string serverUrl { get; set; }
        public string connectionId { get; set; }
        public string hostVersion { get; set; }
        public string hostInitiated { get; set; }
    }

    /// <summary>
    /// Process-wide singleton reached through Instance. encryptV2 and decryptV2 share
    /// PKencryptDecryptV2, which builds a fresh AES object on each call, so a result depends only
    /// on the input and the key held in RPCSettings.ini.
    /// </summary>
    public class PerformanceV2
    {
        private enum EncryptMode { ENCRYPT, DECRYPT };


        private PerformanceV2()
        {
            _enc = new UTF8Encoding();
            _rcipher = new System.Security.Cryptography.AesCryptoServiceProvider();
            _rcipher.Mode = System.Security.Cryptography.CipherMode.CBC;
            _rcipher.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
            _rcipher.KeySize = 256;
            _rcipher.BlockSize = 128;
            _key = new byte[32];
            _iv = new byte[_rcipher.BlockSize / 8];
            _ivBytes = new byte[16];
        }
        /// <summary>
        /// Singleton instance
        /// </summary>
        private static PerformanceV2 _singletonInstance = null;

        /// <summary>
        /// Locking Object which is used while creating the Singleton Instance
        /// </summary>
        private static Object _lockObject = new Object();

        /// <summary>
        /// Class Object Creation and Get Instance 
        /// </summary>
        public static PerformanceV2 Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test keeps two threads that both saw null from each creating one.
                if (_singletonInstance == null)
                {
                    lock (_lockObject)
                    {
                        if (_singletonInstance == null)
                        {
                            _singletonInstance = new PerformanceV2();
                        }
                    }
                }
                return _singletonInstance;
            }
        }

        byte[] _key;
        byte[] _ivBytes;
        byte[] _iv;

        System.Security.Cryptography.AesCryptoServiceProvider _rcipher;
        UTF8Encoding _enc;

        /// <summary>
        /// Null or empty input returns an empty string without reading the key file or running AES.
        /// </summary>
        public string encryptV2(string secret)
        {
            if (!string.IsNullOrEmpty(secret))
                return PKencryptDecryptV2(secret, EncryptMode.ENCRYPT);
            else
                return string.Empty;
        }

        /// <summary>
        /// Decrypts the Encrypted Secret
        /// </summary>
        /// <param name="encryptedSecret"></param>
        /// <returns></returns>
        public string decrypt(string encryptedSecret)
        {
            // Forwards unchanged to decryptV2.
            return decryptV2(encryptedSecret);
        }
        public string decryptV2(string encryptedSecret)
        {
            // Unlike encryptV2 there is no empty check: null or non-Base64 input throws inside
            // PKencryptDecryptV2 and comes back as an empty string.
            return PKencryptDecryptV2(encryptedSecret, EncryptMode.DECRYPT);
        }

        /// <summary>
        /// Returns string.Empty on any failure, including a missing key, a key of the wrong length
        /// or bad ciphertext, because every exception is logged and swallowed; callers cannot tell
        /// a failure from an empty result.
        /// </summary>
        private string PKencryptDecryptV2(string _inputText, EncryptMode _mode)
        {
            string result = string.Empty;
            try
            {
                using (System.Security.Cryptography.Aes aes = System.Security.Cryptography.Aes.Create())
                {
                    // The key is looked up on every call rather than cached in a field.
                    var iniFile = new IniFile("RPCSettings.ini");
                    var keyByteAry = Convert.FromBase64String(iniFile.Read("SeaPerformance", "General Settings"));
                    // The stored value is Base64; it is decoded to bytes, then to an ASCII string,
                    // then back to UTF-8 bytes. For ASCII content the bytes come out unchanged,
                    // and AES accepts only 16, 24 or 32 of them, so any other length throws and
                    // the call returns empty.
                    var _key = System.Text.Encoding.ASCII.GetString(keyByteAry);
                    aes.Key = Encoding.UTF8.GetBytes(_key);
                    // A fixed IV lets the decrypt branch rebuild the same transform without any IV
                    // stored beside the ciphertext; the same text and key therefore give the same
                    // output each time.
                    aes.IV = new byte[16] { 0x11, 0x22, 0x33, 0x44, 0x55, 0x66, 0x77, 0x88, 0x11, 0x22, 0x33, 0x44, 0x55, 0x66, 0x77, 0x88 };

                    if (_mode.Equals(EncryptMode.ENCRYPT))
                    {
                        System.Security.Cryptography.ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

                        using (MemoryStream ms = new MemoryStream())
                        {
                            using (System.Security.Cryptography.CryptoStream cs = new System.Security.Cryptography.CryptoStream(ms, encryptor, System.Security.Cryptography.CryptoStreamMode.Write))
                            {
                                // ms.ToArray is read only after the StreamWriter is disposed,
                                // because disposing it closes the CryptoStream, which writes the
                                // final PKCS7-padded block. MemoryStream.ToArray still works after
                                // the stream has been closed.
                                using (StreamWriter sw = new StreamWriter(cs))
                                {
                                    sw.Write(_inputText);
                                }
                               // Example: an ASCII secret shorter than 16 bytes pads to one
                               // 16-byte block, which Base64 turns into 24 characters; a secret of
                               // exactly 16 bytes gains a full padding block and becomes 44
                               // characters.
                               result =  Convert.ToBase64String(ms.ToArray());
                            }
                        }
                    }
                    else
                    {
                        // Invalid Base64 throws FormatException here; a wrong key or damaged data
                        // fails at padding removal during the read. Both end in the catch below.
                        var cipher = System.Convert.FromBase64String(_inputText);
                        System.Security.Cryptography.ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);
                        using (MemoryStream ms = new MemoryStream(cipher))
                        {
                            using (System.Security.Cryptography.CryptoStream cs = new System.Security.Cryptography.CryptoStream(ms, decryptor, System.Security.Cryptography.CryptoStreamMode.Read))
                            {
                                using (StreamReader sr = new StreamReader(cs))
                                {
                                    // StreamReader decodes the plaintext as UTF-8, matching the
                                    // default encoding StreamWriter used when encrypting.
                                    result = sr.ReadToEnd();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ PKencryptDecryptV2 : " + ex.Message);
            }
            return result;
        }


        /// <summary>
        /// No key is involved: the text becomes UTF-16LE bytes, then Base64. Example: "ab" gives
        /// bytes 61 00 62 00 and then "YQBiAA==".
        /// </summary>
        public string encode(string secret)
        {
            return Convert.ToBase64String(System.Text.Encoding.Unicode.GetBytes(secret));
        }

        /// <summary>
        /// Exceptions are not caught here, so input that is not valid Base64 throws FormatException
        /// to the caller.
        /// </summary>
        public string decode(string encodedSecret)
        {
            byte[] convertedBytes = Convert.FromBase64String(encodedSecret);
            return System.Text.Encoding.Unicode.GetString(convertedBytes);
        }

    }

    /// <summary>
    /// 1. Writes the performance settings file with launching parameters - called while reading command line parameter.
    /// 2. Creates the performance settings file with blank data when there is no file 
    /// 3. This file is accessed as a shared resource by multiple instances of launcher concurrently.
    /// 4. Handles file corruption when multiple instance tries to access the file concurrently
    /// </summary>
    public class PerformanceCodecJson
    {
        /// <summary>
        /// Counts non-IO write failures so that only the first of each run of ten is logged.
        /// </summary>
        int writeLogCount = 0;

        /// <summary>
        /// Empty until JsonForPerformanceCodecSettings sets it. With the empty path File.Exists is
        /// false, so ReadJsonSettingsFile returns null, and writes fail inside
        /// CreateJsonPerformanceSettingFiles.
        /// </summary>
        public string Settings_PVCodecpath = string.Empty;
        //For lock
        private static Object _lockSingletonObject = new Object();
        /// <summary>
        /// Static lock held by each read-modify-write method and by CheckFileCorruption, so within
        /// the process one complete read, change and rewrite finishes before the next begins.
        /// </summary>
        private static Object lockFunction = new Object();
        private static PerformanceCodecJson instance = null;

        private PerformanceCodecJson()
        {

        }

        public static PerformanceCodecJson Instance
        {
            get
            {
                // The catch only logs; the getter still returns whatever instance holds at that
                // point.
                try
                {
                    if (instance == null)
                    {
                        lock (_lockSingletonObject)
                        {
                            if (instance == null)
                                instance = new PerformanceCodecJson();
                        }
                    }
                    return instance;
                }
                catch (Exception ex)
                {
                    Log.WriteErrorLog("Exception @ Performance Codec-Instance [" + ex.ToString() + "]");
                    return instance;
                }
            }
        }

        public void JsonForPerformanceCodecSettings(string settingsfilepath)
        {
            try
            {
                // Sets the path and then makes sure the file holds parseable settings. A file that
                // reads as corrupt is deleted and the method calls itself again; that call finds
                // no file and writes a blank settings object.
                Settings_PVCodecpath = settingsfilepath;
                if (File.Exists(Settings_PVCodecpath))
                {
                    Log.WriteErrorLog("JsonForPerformanceSettings File Already Exits");
                    // CheckFileCorruption returns false on an IOException, so a file another
                    // process has open is left in place rather than deleted.
                    if (CheckFileCorruption())
                    {
                        Log.WriteErrorLog("Performance File C");
                        File.Delete(Settings_PVCodecpath);
                        // The recursion stops after one level because the file no longer exists;
                        // if the delete throws, the catch below runs and the file stays as it was.
                        JsonForPerformanceCodecSettings(Settings_PVCodecpath);
                    }
                }
                else
                {
                    // Blank object with empty child objects, so later updates can set registration
                    // fields directly; features and accesscontrolsettings stay null.
                    PerformanceSettingsJsonData PerformanceSettingsJsonDataObject = new PerformanceSettingsJsonData();
                    PerformanceSettingsJsonDataObject.sessionSettings = new List<SessionSettings>();
                    PerformanceSettingsJsonDataObject.registration = new PerformanceRegistration();
                    PerformanceSettingsJsonDataObject.userTypeInfo = new userTypeInfo();
                    PerformanceSettingsJsonDataObject.userComputerSettings = new userComputerSettings();
                    CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonDataObject);
                    Log.WriteErrorLog("Performance Codec - JsonForCodecSettings");
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Performance Codec- - JsonForCodecSettings  retries");
            }
        }

        /// <summary>
        /// Static lock, so writes from different threads in this process do not interleave on the
        /// file.
        /// </summary>
        private static object lockMethodCreateJsonPerformanceSettingFiles1 = new object();

        private void CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData PerformanceSettingsJsonData)
        {
            try
            {
                lock (lockMethodCreateJsonPerformanceSettingFiles1)
                {
                    // StreamWriter given a path creates the file or truncates an existing one, so
                    // each call replaces the whole file with the serialized object.
                    using (StreamWriter file = new StreamWriter(Settings_PVCodecpath))
                    {
                        JsonSerializer serializer = new JsonSerializer();
                        // Default serializer settings: no indentation, and null members are
                        // written as JSON null.
                        serializer.Serialize(file, PerformanceSettingsJsonData);
                        file.Flush();
                        file.Close();
                    }
                }
            }
            catch (IOException ie)
            {
                // IO failures, such as another process holding the file, are logged every time;
                // the write is not repeated.
                Log.WriteErrorLog("Performance Codec - CreateJsonPerformanceSettingFiles not written : " + ie.Message);
            }
            catch (Exception ex)
            {
                // Example: failures 1, 11 and 21 are logged. After the tenth the counter returns
                // to 0, so the eleventh logs again.
                if (writeLogCount == 0)
                {
                    Log.WriteErrorLog("Performance Codec - CreateJsonPerformanceSettingFiles retries");
                }
                writeLogCount += 1;
                if (writeLogCount == 10)
                {
                    writeLogCount = 0;
                }
            }
            try
            {
                GC.Collect();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Returns true when the file is missing, empty, holds the literal null or fails to parse,
        /// since each of these leaves the object null. Returns false when it parses, or when an
        /// IOException stops the read.
        /// </summary>
        private bool CheckFileCorruption()
        {
            try
            {
                lock (lockFunction)
                {
                    PerformanceSettingsJsonData pPerformanceSettingsJsonData = null;

                    try
                    {
                        if (File.Exists(Settings_PVCodecpath))
                        {
                            using (StreamReader reader = new StreamReader(Settings_PVCodecpath))
                            {
                                pPerformanceSettingsJsonData = Newtonsoft.Json.JsonConvert.DeserializeObject<PerformanceSettingsJsonData>(reader.ReadToEnd());
                                reader.Close();
                            }
                        }
                    }
                    catch (IOException)
                    {
                        // An IOException counts as not corrupt, so JsonForPerformanceCodecSettings
                        // does not delete a file that is merely locked.
                        return false;
                    }
                    catch (Exception ex)
                    {
                    }

                    if (pPerformanceSettingsJsonData == null)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                return true;
            }
        }


        /// <summary>
        /// Separate lock for reads. Callers already inside lockFunction take this one second, and
        /// the write lock is taken only after it is released, so the locks are always taken in the
        /// same order.
        /// </summary>
        private static object lockMethodReadJsonSettingsFile = new object();
        /// <summary>
        /// 
        /// </summary>
        /// <param name="b_Read"></param>
        /// <returns></returns>
        public PerformanceSettingsJsonData ReadJsonSettingsFile(out bool b_Read)
        {
            // Outcomes: file parsed gives the object with b_Read true; file missing gives null
            // with b_Read true; IOException gives null with b_Read false; other exceptions are
            // retried.
            PerformanceSettingsJsonData PerformanceSettingsJsonDataobj = null;
            lock (lockMethodReadJsonSettingsFile)
            {
                int IretryCount = 0;
                while (true)
                {
                    try
                    {
                        if (File.Exists(Settings_PVCodecpath))
                        {
                            using (StreamReader reader = new StreamReader(Settings_PVCodecpath))
                            {
                                PerformanceSettingsJsonDataobj = Newtonsoft.Json.JsonConvert.DeserializeObject<PerformanceSettingsJsonData>(reader.ReadToEnd());
                                reader.Close();
                            }
                        }
                        else
                        {
                            Log.WriteErrorLog("Performance Codec-ReadJsonSettingsFile File Doesn't Exits to Read");
                        }
                        b_Read = true;
                        try
                        {
                            GC.Collect();
                        }
                        catch (Exception ex)
                        {
                        }
                        break;
                    }
                    catch (IOException ie)
                    {
                        // A locked or unreadable file returns at once without retrying; with
                        // b_Read false, callers do not create a fresh file either.
                        b_Read = false;
                        break;
                    }
                    catch (Exception ex)
                    {
                        // Other errors, such as malformed JSON, are retried. Example: failures 1
                        // to 4 each sleep 500 ms and try again, and the fifth gives up. That makes
                        // five attempts and about two seconds of waiting while the read lock is
                        // held.
                        IretryCount++;
                        if (IretryCount < 5)
                        {
                            System.Threading.Thread.Sleep(500);
                            continue;
                        }
                        Log.WriteErrorLog("Codec - ReadJsonSettingsFile  retries");
                        b_Read = false;
                        PerformanceSettingsJsonDataobj = null;
                        break;
                    }
                }
            }
            return PerformanceSettingsJsonDataobj;
        }

        /// <summary>
        /// Same blank shape that JsonForPerformanceCodecSettings writes for a new file.
        /// </summary>
        private PerformanceSettingsJsonData CreateNewPerfJsonObject()
        {
            PerformanceSettingsJsonData obj = new PerformanceSettingsJsonData();
            obj.registration = new PerformanceRegistration();
            obj.sessionSettings = new List<SessionSettings>();
            obj.userTypeInfo = new userTypeInfo();
            obj.userComputerSettings = new userComputerSettings();
            return obj;
        }

        public void UpdateJsonSettingCommandLineParameters(string emailAddress, string brokerServer, string userName, string machineID, string token, string inactivityTimeout)
        {
            try
            {
                lock (lockFunction)
                {
                    // Null with b_Read true means the file was missing, so a fresh object is
                    // built; null with b_Read false means the read failed, and nothing is written.
                    bool bRead = false;
                    PerformanceSettingsJsonData PerformanceSettingsJsonDataObject = ReadJsonSettingsFile(out bRead);

                    if (PerformanceSettingsJsonDataObject == null)
                    {
                        if (bRead)
                        {
                            PerformanceSettingsJsonDataObject = CreateNewPerfJsonObject();
                        }
                    }

                    if (PerformanceSettingsJsonDataObject != null)
                    {
                        if (brokerServer != null)
                        {
                            brokerServer = "wss://" + brokerServer;
                        }


                        PerformanceSettingsJsonDataObject.registration.emailAddress = emailAddress;
                        PerformanceSettingsJsonDataObject.registration.brokerServer = brokerServer;
                        PerformanceSettingsJsonDataObject.registration.userName = userName;
                        PerformanceSettingsJsonDataObject.registration.machineID = machineID;
                        PerformanceSettingsJsonDataObject.registration.token = token;
                        // Marks the stored registration as valid every time this update is
                        // written.
                        PerformanceSettingsJsonDataObject.isRegistrationValid = true;
                        int inactTimeout = 0;
                        // A missing or non-numeric value leaves inactTimeout at 0. Example: "30"
                        // stores 30, while "abc" or null store 0.
                        int.TryParse(inactivityTimeout, out inactTimeout);
                        PerformanceSettingsJsonDataObject.inactivityTimeout = inactTimeout;
                        CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonDataObject);
                    }

                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception @ Performance Codec - UpdateJsonSettingCommandLineParameters [" + ex.ToString() + "]");
            }
        }

        public void UpdateJsonSettinguserTypeInfo(userTypeInfo userTypeInfo, userComputerSettings userComputerSettings)
        {
            try
            {
                lock (lockFunction)
                {
                    // userTypeInfo is dereferenced for this log line before any read, so a null
                    // argument throws and is logged by the catch without touching the file.
                    Log.WriteErrorLog("Codec Plan Desc: " + userTypeInfo.plan_desc);
                    bool bRead = false;
                    PerformanceSettingsJsonData PerformanceSettingsJsonDataObject = ReadJsonSettingsFile(out bRead);
                    // A parsed file gets both sections replaced; a missing file gets a fresh
                    // object holding them; a failed read writes nothing.
                    if (PerformanceSettingsJsonDataObject != null)
                    {
                        PerformanceSettingsJsonDataObject.userTypeInfo = userTypeInfo;
                        PerformanceSettingsJsonDataObject.userComputerSettings = userComputerSettings;
                        CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonDataObject);
                    }
                    else if (bRead)
                    {
                        //this code will execute when the file is not there and file will be created fresh
                        PerformanceSettingsJsonData perfJsonObj = CreateNewPerfJsonObject();
                        perfJsonObj.userTypeInfo = userTypeInfo;
                        perfJsonObj.userComputerSettings = userComputerSettings;
                        CreateJsonPerformanceSettingFiles(perfJsonObj);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception @ Performance Codec - UpdateJsonSettinguserTypeInfo [" + ex.ToString() + "]");
            }
        }

        public void UpdateJsonSettingAuthentication(SessionSettings SessionSettingsDetails)
        {
            try
            {
                lock (lockFunction)
                {

                    bool bRead = false;
                    PerformanceSettingsJsonData PerformanceSettingsJsonDataObject = ReadJsonSettingsFile(out bRead);

                    // When the read fails or the file is missing nothing is written, since this
                    // method, unlike the other updates, builds no new object.
                    if (PerformanceSettingsJsonDataObject != null)
                    {
                        // A null argument means clearing every saved session, then saving.
                        if (SessionSettingsDetails == null)
                        {
                            if (PerformanceSettingsJsonDataObject.sessionSettings != null)
                            {
                                PerformanceSettingsJsonDataObject.sessionSettings.Clear();
                            }
                            CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonDataObject);
                            return;
                        }
                        // Entries with the same machineID are removed first, so this machine ends
                        // with the new entry only, appended at the end of the list.
                        RemoveJsonSettingAuthenticationOverride(SessionSettingsDetails.machineID, ref PerformanceSettingsJsonDataObject);
                        // The caller's object is changed in place: its credential fields are
                        // replaced before it is stored.
                        if (SessionSettingsDetails.authentication.remember)
                        {
                            string PersonalKey = SessionSettingsDetails.authentication.personalKey;
                            SessionSettingsDetails.authentication.personalKey = AESEncrypted(PersonalKey);
                            // The personal key is stored twice, once through CryptLib in
                            // personalKey and once through PerformanceV2 in personalKeyV2, both
                            // from the plaintext saved before the first call overwrote the field.
                            SessionSettingsDetails.authentication.personalKeyV2 = PerformanceV2.Instance.encryptV2(PersonalKey);
                            SessionSettingsDetails.authentication.userName = AESEncrypted(SessionSettingsDetails.authentication.userName);
                            SessionSettingsDetails.authentication.password = AESEncrypted(SessionSettingsDetails.authentication.password);
                            //Now Add the Session settings to Perforance Settings
                            PerformanceSettingsJsonDataObject.sessionSettings.Add(SessionSettingsDetails);
                        }
                        else
                        {
                            // With remember off the machine still gets an entry, but all four
                            // credential fields are null.
                            SessionSettingsDetails.authentication.personalKey = null;
                            SessionSettingsDetails.authentication.personalKeyV2 = null;
                            SessionSettingsDetails.authentication.userName = null;
                            SessionSettingsDetails.authentication.password = null;
                            PerformanceSettingsJsonDataObject.sessionSettings.Add(SessionSettingsDetails);
                        }
                        CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonDataObject);
                    }

                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception @ Performance Codec-UpdateJsonSettingsAuthentication [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Changes only the in-memory object and saves nothing; the caller writes the file
        /// afterwards. The ref parameter is never pointed at a new object, so the change is visible
        /// through either reference.
        /// </summary>
        public void RemoveJsonSettingAuthenticationOverride(string MachineID, ref PerformanceSettingsJsonData jsonObject1)
        {
            try
            {
                PerformanceSettingsJsonData jsonObject = jsonObject1;

                if (jsonObject != null)
                {
                    List<SessionSettings> sessionList = new List<SessionSettings>();
                    // Matches are copied into a separate list first, because removing from
                    // sessionSettings while enumerating it through Where would throw.
                    sessionList = jsonObject.sessionSettings.Where(a => a.machineID == MachineID).ToList();
                    sessionList.ForEach(x => { jsonObject.sessionSettings.Remove(x); });
                }

                jsonObject1 = jsonObject;
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception @ Performance Codec-UpdateJsonSettingsAuthentication [" + ex.ToString() + "]");
            }
        }

        public void RemoveJsonSettingAuthentication(string MachineID)
        {
            try
            {
                lock (lockFunction)
                {
                    bool bRead = false;
                  
                    PerformanceSettingsJsonData jsonObject = ReadJsonSettingsFile(out bRead);

                    // Removes every entry for MachineID and rewrites the file even when nothing
                    // matched.
                    if (jsonObject != null)
                    {
                        List<SessionSettings> sessionList = new List<SessionSettings>();
                        sessionList = jsonObject.sessionSettings.Where(a => a.machineID == MachineID).ToList();
                        sessionList.ForEach(x => { jsonObject.sessionSettings.Remove(x); });
                        CreateJsonPerformanceSettingFiles(jsonObject);
                        Log.WriteErrorLog("RemoveJsonSettingAuthentication called for [" + MachineID.ToString() + "]");
                    }

                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception @ Performance Codec - RemoveJsonSettingAuthentication [" + ex.ToString() + "]");
            }
        }

        public SessionSettings GetJsonSettingAuthentication(string MachineId)
        {
            try
            {
                lock (lockFunction)
                {
                    bool bRead = false;

                    PerformanceSettingsJsonData jsonObject = ReadJsonSettingsFile(out bRead);

                    // Returns the first entry for MachineId as stored, with credential fields
                    // still in their encrypted form; returns null when nothing matches or the read
                    // fails.
                    if (jsonObject != null && jsonObject.sessionSettings != null)
                    {
                        List<SessionSettings> sessionList = new List<SessionSettings>();
                        sessionList = jsonObject.sessionSettings.Where(x => x.machineID == MachineId).ToList();
                        if (sessionList.Count > 0)
                        {
                            return sessionList[0];
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception @ Performance Codec - GetJsonSettingAuthentication [" + ex.ToString() + "]");
            }
            return null;
        }

        public string AESEncrypted(string personalKey)
        {
            string strPersonalKey = string.Empty;
            try
            {
                // Null or empty input returns an empty string, as does any exception. The key is
                // derived from the ini value the same way as in PerformanceV2, but it is passed as
                // a string to CryptLib.PKencrypt.
                if (!String.IsNullOrEmpty(personalKey))
                {
                    var iniFile = new IniFile("RPCSettings.ini");
                    var keyByteAry = Convert.FromBase64String(iniFile.Read("SeaPerformance", "General Settings"));
                    var _key = System.Text.Encoding.ASCII.GetString(keyByteAry);
                    CryptLib cryptLib = new CryptLib();
                    strPersonalKey = cryptLib.PKencrypt(personalKey, _key, string.Empty);
                    return strPersonalKey;
                }
                else
                {
                    return strPersonalKey;
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception @ Performance Codec - AESEncrypted [" + ex.Message + "]");
            }
            return strPersonalKey;
        }

        public string AESDecrypted(string personalKey)
        {
            string strPersonalKey = string.Empty;
            try
            {
                // Counterpart of AESEncrypted, using the same ini-derived key with
                // CryptLib.PKdecrypt; empty input or any exception returns an empty string.
                if (!String.IsNullOrEmpty(personalKey))
                {
                    var iniFile = new IniFile("RPCSettings.ini");
                    var keyByteAry = Convert.FromBase64String(iniFile.Read("SeaPerformance", "General Settings"));
                    var _key = System.Text.Encoding.ASCII.GetString(keyByteAry);
                    CryptLib cryptLib = new CryptLib();
                    strPersonalKey = cryptLib.PKdecrypt(personalKey, _key, string.Empty);
                    return strPersonalKey;

                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception @ Performance Codec - AESDecrypted [" + ex.Message + "]");
            }
            return strPersonalKey;
        }

        public void UpdateJsonSettingAccessControlAndFaeture(Features features, Accesscontrolsettings accesscontrol)
        {
            try
            {
                lock (lockFunction)
                {
                    bool bRead = false;
                    PerformanceSettingsJsonData PerformanceSettingsJsonDataObject = ReadJsonSettingsFile(out bRead);
                    // Same pattern as UpdateJsonSettinguserTypeInfo: a parsed file gets both
                    // sections replaced, a missing file gets a fresh object, and a failed read
                    // writes nothing.
                    if (PerformanceSettingsJsonDataObject != null)
                    {
                        PerformanceSettingsJsonDataObject.features = features;
                        PerformanceSettingsJsonDataObject.accesscontrolsettings = accesscontrol;
                        CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonDataObject);
                    }
                    else if (bRead)
                    {
                        //this code will execute when the file is not there and file will be created fresh
                        PerformanceSettingsJsonData perfJsonObj = CreateNewPerfJsonObject();
                        perfJsonObj.features = features;
                        perfJsonObj.accesscontrolsettings = accesscontrol;
                        CreateJsonPerformanceSettingFiles(perfJsonObj);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception @ Performance Codec - UpdateJsonSettinguserTypeInfo [" + ex.ToString() + "]");
            }
        }

    }

    #region Json Class
    public class PerformanceSettingsJsonData
    {
        public bool isRegistrationValid { get; set; }
        /// <summary>
        /// A public field rather than a property; Newtonsoft.Json serializes public fields as well,
        /// so it is saved under the key registration.
        /// </summary>
        public PerformanceRegistration registration;
        public int inactivityTimeout { get; set; }
        public string recordingFilePath { get; set; }
        /// <summary>
        /// UpdateJsonSettingAuthentication replaces any existing entry for the same machineID
        /// before adding its own.
        /// </summary>
        public List<SessionSettings> sessionSettings { get; set; }
        public userTypeInfo userTypeInfo { get; set; }
        public userComputerSettings userComputerSettings { get; set; }
        public Features features { get; set; }
        public Accesscontrolsettings accesscontrolsettings { get; set; }
    }

    public class PerformanceRegistration
    {
        public string emailAddress { get; set; }
        public string brokerServer { get; set; }
        public string userName { get; set; }
        public string machineID { get; set; }
        public string token { get; set; }
    }

    public class SessionSettings
    {
        public string machineID { get; set; }
        public authentication authentication { get; set; }
    }

    /// <summary>
    /// When saved with remember true, personalKey, userName and password hold CryptLib output and
    /// personalKeyV2 holds PerformanceV2 output; with remember false all four are null.
    /// </summary>
    public class authentication
    {
        public bool remember { get; set; }
        public string personalKey { get; set; }
        public string personalKeyV2 { get; set; }
        public string userName { get; set; }
        public string password { get; set; }
    }

    /// <summary>
    /// String members start empty, so a fresh settings file writes empty values instead of null.
    /// </summary>
    public class userTypeInfo
    {
        public string topic { get; set; } = string.Empty;
        public string first_name { get; set; } = string.Empty;
        public string plan_desc { get; set; } = string.Empty;
        public string userType { get; set; } = string.Empty;
    }

    /// <summary>
    /// used for storing user computer settings
    /// </summary>
    public class userComputerSettings
    {
        public string enable_concurrent_remote_sessions { get; set; }
        public string session_recording { get; set; }
        public string video_chat_presession { get; set; }
        /// <summary>
        /// These two default to "1" while the rest start empty or null, so a newly created settings
        /// file records both as "1".
        /// </summary>
        public string block_remote_input { get; set; } = "1";
        public string blank_host_screen { get; set; } = "1";
        public string remote_sound { get; set; }
        public string file_transfer { get; set; } = string.Empty;
        public string hide_tray { get; set; } = string.Empty;
        public string remote_print { get; set; } = string.Empty;
        public string remote_reboot { get; set; } = string.Empty;
        public string sys_auth { get; set; } = string.Empty;
    }
    public class Features
    {
        public bool enableFileTransfer { get; set; }
        /// <summary>
        /// Several flags default to true, so a Features object built without values has
        /// enableRecording, enableBHS, enableChat, enableBlockInput, enableWhiteboard and
        /// showAccessDetails set.
        /// </summary>
        public bool enableRecording { get; set; } = true;
        public bool enableBHS { get; set; } = true;
        public bool enableChat { get; set; } = true;
        public bool enableUDP { get; set; }
        public bool enableBlockInput { get; set; } = true;
        public bool enableHideWallPaper { get; set; }
        public bool enableTakeScreenshot { get; set; }
        public bool enableClipboard { get; set; }
        public bool enableRestart { get; set; }
        public bool enableWindowsAuthentication { get; set; }
        public bool enableWhiteboard { get; set; } = true;
        public bool showAccessDetails { get; set; } = true;
    }

    public class Accesscontrolsettings
    {
        public bool enablePersonalKeyAuthentication { get; set; }
        public bool enableWindowsAuthentication { get; set; }
        /// <summary>
        /// Typed as object, so it holds whatever JSON value is deserialized into it, not only text.
        /// </summary>
        public object personalKey { get; set; }
        public bool requestPermission { get; set; }
        public int requestExpiryMode { get; set; }
    }

    /// <summary>
    /// Every member is a string, so values such as isNewUser or sessionIdleTimeout are kept as text
    /// and need converting before numeric or boolean use.
    /// </summary>
    public class CommadLineArgs
    {
        public string status { get; set; }
        public string username { get; set; }
        public string ownerTopicId { get; set; }
        public string macId { get; set; }
        public string hostDesc { get; set; }
        public string isNewUser { get; set; }
        public string isProxyEnabeld { get; set; }
        public string brokerServer { get; set; }
        public string hostIp { get; set; }
        public string isSoundEnabled { get; set; }
        public string hostVersion { get; set; }
        public string hostOSVersion { get; set; }
        public string viewerAccessToken { get; set; }
        public string proxy { get; set; }
        public string host_os { get; set; }
        public string show_key_prompt { get; set; }
        public string sys_auth { get; set; }
        public string host_publicip { get; set; }
        public string sessionIdleTimeout { get; set; }
        public string connectmsg_timestamp { get; set; }
        public string flag5 { get; set; }
        public string flag9 { get; set; }
        public string webLoginUser { get; set; }
        public string remotedata_status { get; set; }
        public string host_status { get; set; }
        public string flag12 { get; set; }
        public string flag8 { get; set; }
        public string ruid { get; set; }
        public string suid { get; set; }
        public string sch_pool { get; set; }
    }

    public class Flag12Class
    {
        public string bhs { get; set; }
        public string ls { get; set; }
        public string bri { get; set; }
        public string rs { get; set; }
        public string ft { get; set; }
    }
    #endregion
}
