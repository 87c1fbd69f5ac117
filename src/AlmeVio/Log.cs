using System;
using System.Diagnostics;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace AlmeVio
{
    /// <summary>
    /// This class writes log messages to the log file. 
    /// </summary>
    public static class Log
    {
        private static string ProccessID = Process.GetCurrentProcess().Id.ToString();

        /// <summary>
        /// Method to log Exceptions
        /// </summary>
        /// <param name="ex">Exceptions</param>
        public static void WriteErrorLog(Exception ex)
        {
            StreamWriter objStreamWriter = null;
            try
            {
                objStreamWriter = new StreamWriter(App.dataPath + "\\CalvaBex\\RPCAppLauncherLogFile.txt", true);
                objStreamWriter.WriteLine(DateTime.Now.ToString() + ": " + ex.Source.ToString().Trim() + "; " + ex.Message.Trim());
                objStreamWriter.Flush();
                objStreamWriter.Close();
            }
            catch (Exception)
            {
                // Exceptions need to ignore since created to avoid main thread block in any kind of issue
            }

        }

        public static void WriteErrorLog(string sExceptionName)
        {
            try
            {
                StreamWriter objStreamWriter = null;
                try
                {
                    if (Directory.Exists(App.dataPath) && !Directory.Exists(App.dataPath + "\\CalvaBex"))
                    {
                        Directory.CreateDirectory(App.dataPath + "\\CalvaBex");
                        DirectoryInfo dInfo = new DirectoryInfo(App.dataPath + "\\CalvaBex");
                        DirectorySecurity dSecurity = Directory.GetAccessControl(App.dataPath + "\\CalvaBex");
                        dSecurity.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), FileSystemRights.ReadAndExecute | FileSystemRights.Write, AccessControlType.Allow));
                        Directory.SetAccessControl(App.dataPath + "\\CalvaBex", dSecurity);
                    }

                    // Create + Write Exception in the logFile 
                    if (!File.Exists(App.dataPath + "\\CalvaBex\\RPCAppLauncherLogFile.txt"))
                        objStreamWriter = new StreamWriter(App.dataPath + "\\CalvaBex\\RPCAppLauncherLogFile.txt");
                    else
                    {
                        try
                        {
                            using (FileStream fsStreamLength = new FileStream(App.dataPath + "\\CalvaBex\\RPCAppLauncherLogFile.txt", FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                            {
                                if (fsStreamLength != null && fsStreamLength.Length > 1048576)
                                {
                                    int iLastMoveSize = 1024 * 512;
                                    using (MemoryStream msClearText = new MemoryStream(iLastMoveSize))
                                    {
                                        fsStreamLength.Seek(-iLastMoveSize, SeekOrigin.End);
                                        byte[] buf = new byte[iLastMoveSize];
                                        fsStreamLength.Read(buf, 0, iLastMoveSize);
                                        msClearText.Write(buf, 0, iLastMoveSize);
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                        objStreamWriter = File.AppendText(App.dataPath + "\\CalvaBex\\RPCAppLauncherLogFile.txt");
                    }
                    objStreamWriter.WriteLine("Data Time: " + DateTime.Now.ToString() + " (" + ProccessID + ") --> " + sExceptionName);
                }
                catch (Exception)
                {
                }
                if (objStreamWriter != null)
                {
                    objStreamWriter.Close();
                }

            }
            catch (Exception)
            {
            }
        }
    }
}
