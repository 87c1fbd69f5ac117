using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;

namespace AlmeVio
{
    /// <summary>
    /// Starts a program beside this one as the user of the desktop (the owner of the shell), not as
    /// the elevated account that an installer runs this program under.
    /// </summary>
    internal static class DesktopUser
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct STARTUPINFO
        {
            public int cb;
            public string lpReserved, lpDesktop, lpTitle;
            public int dwX, dwY, dwXSize, dwYSize, dwXCountChars, dwYCountChars, dwFillAttribute, dwFlags;
            public short wShowWindow, cbReserved2;
            public IntPtr lpReserved2, hStdInput, hStdOutput, hStdError;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PROCESS_INFORMATION
        {
            public IntPtr hProcess, hThread;
            public int dwProcessId, dwThreadId;
        }

        [DllImport("user32.dll")]
        private static extern IntPtr GetShellWindow();

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr OpenProcess(uint access, bool inherit, uint processId);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr process, uint access, out IntPtr token);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool DuplicateTokenEx(IntPtr token, uint access, IntPtr attributes, int impersonationLevel, int tokenType, out IntPtr newToken);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CreateProcessWithTokenW(IntPtr token, int logonFlags, string applicationName, string commandLine, int creationFlags, IntPtr environment, string currentDirectory, ref STARTUPINFO startupInfo, out PROCESS_INFORMATION processInformation);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr handle);

        private const uint PROCESS_QUERY_INFORMATION = 0x0400;
        private const uint TOKEN_DUPLICATE = 0x0002;
        private const uint TOKEN_PRIMARY_ACCESS = 0x018B;
        private const int SecurityImpersonation = 2;
        private const int TokenPrimary = 1;

        /// <summary>
        /// Starts exeName, from this program's folder, with args in the desktop user's session.
        /// </summary>
        public static void RunAsDesktopUser(string exeName, string args)
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            string exePath = Path.Combine(folder, exeName);
            IntPtr process = IntPtr.Zero, shellToken = IntPtr.Zero, primaryToken = IntPtr.Zero;
            try
            {
                GetWindowThreadProcessId(GetShellWindow(), out uint shellProcessId);
                process = OpenProcess(PROCESS_QUERY_INFORMATION, false, shellProcessId);
                if (process == IntPtr.Zero || !OpenProcessToken(process, TOKEN_DUPLICATE, out shellToken)
                    || !DuplicateTokenEx(shellToken, TOKEN_PRIMARY_ACCESS, IntPtr.Zero, SecurityImpersonation, TokenPrimary, out primaryToken))
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                var startupInfo = new STARTUPINFO { cb = Marshal.SizeOf(typeof(STARTUPINFO)) };
                if (!CreateProcessWithTokenW(primaryToken, 0, exePath, "\"" + exePath + "\" " + args, 0, IntPtr.Zero, folder, ref startupInfo, out PROCESS_INFORMATION processInfo))
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                CloseHandle(processInfo.hProcess);
                CloseHandle(processInfo.hThread);
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("RunAsDesktopUser failed for " + exePath + ": " + ex.Message);
            }
            finally
            {
                if (primaryToken != IntPtr.Zero) CloseHandle(primaryToken);
                if (shellToken != IntPtr.Zero) CloseHandle(shellToken);
                if (process != IntPtr.Zero) CloseHandle(process);
            }
        }
    }
}
