using System;
using System.Runtime.InteropServices;

namespace Io.Prilavo.Windows.Agent.Background.Service.Util
{
    /// <summary>
    /// Starts programs in the session of the user at the console. The service runs as LocalSystem
    /// in session 0, where nothing it starts could be seen, so the process is created with that
    /// user's token on the interactive desktop.
    /// </summary>
    internal class ApplicationLoader
    {
        /// <summary>
        /// What WTSGetActiveConsoleSessionId returns while no session is attached to the physical
        /// console.
        /// </summary>
        private const uint INVALID_SESSION_ID = 0xFFFFFFFF;
        private const uint MAXIMUM_ALLOWED = 0x02000000;
        private const int SECURITY_IMPERSONATION = 2;
        /// <summary>
        /// CreateProcessAsUser takes a primary token, so DuplicateTokenEx is asked for one.
        /// </summary>
        private const int TOKEN_PRIMARY = 1;
        private const uint CREATE_NEW_CONSOLE = 0x00000010;
        private const uint CREATE_UNICODE_ENVIRONMENT = 0x00000400;
        private const uint CREATE_NO_WINDOW = 0x08000000;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct STARTUPINFO
        {
            public int cb;
            public string lpReserved;
            public string lpDesktop;
            public string lpTitle;
            public int dwX;
            public int dwY;
            public int dwXSize;
            public int dwYSize;
            public int dwXCountChars;
            public int dwYCountChars;
            public int dwFillAttribute;
            public int dwFlags;
            public short wShowWindow;
            public short cbReserved2;
            public IntPtr lpReserved2;
            public IntPtr hStdInput;
            public IntPtr hStdOutput;
            public IntPtr hStdError;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PROCESS_INFORMATION
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public uint dwProcessId;
            public uint dwThreadId;
        }

        [DllImport("kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSQueryUserToken(uint sessionId, out IntPtr token);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool DuplicateTokenEx(IntPtr existingToken, uint desiredAccess, IntPtr tokenAttributes,
            int impersonationLevel, int tokenType, out IntPtr newToken);

        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool CreateEnvironmentBlock(out IntPtr environment, IntPtr token, bool inherit);

        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool DestroyEnvironmentBlock(IntPtr environment);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CreateProcessAsUser(IntPtr token, string applicationName, string commandLine,
            IntPtr processAttributes, IntPtr threadAttributes, bool inheritHandles, uint creationFlags,
            IntPtr environment, string currentDirectory, ref STARTUPINFO startupInfo,
            out PROCESS_INFORMATION processInformation);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// Returns false, and logs the Win32 error, when there is no console user or a call fails.
        /// The started process is not waited for. visible gives it a console window of its own;
        /// otherwise it runs without one.
        /// </summary>
        public static bool CreateProcessInConsoleSession(string commandLine, bool visible)
        {
            IntPtr userToken = IntPtr.Zero;
            IntPtr primaryToken = IntPtr.Zero;
            IntPtr environment = IntPtr.Zero;
            try
            {
                // This is the session at the physical console; a user signed in only over Remote
                // Desktop is not in it.
                uint sessionId = WTSGetActiveConsoleSessionId();
                if (sessionId == INVALID_SESSION_ID)
                {
                    LogUtil.WriteLog("No user is at the console, nothing started.");
                    return false;
                }
                // Only a caller holding SeTcbPrivilege, as LocalSystem does, gets the token;
                // otherwise this fails and the error is logged.
                if (!WTSQueryUserToken(sessionId, out userToken))
                {
                    return LogFailure("WTSQueryUserToken");
                }
                if (!DuplicateTokenEx(userToken, MAXIMUM_ALLOWED, IntPtr.Zero, SECURITY_IMPERSONATION, TOKEN_PRIMARY, out primaryToken))
                {
                    return LogFailure("DuplicateTokenEx");
                }
                // The block comes from the user's profile, with nothing taken from the service's
                // environment. It is Unicode, hence CREATE_UNICODE_ENVIRONMENT below.
                if (!CreateEnvironmentBlock(out environment, primaryToken, false))
                {
                    return LogFailure("CreateEnvironmentBlock");
                }

                STARTUPINFO startupInfo = new STARTUPINFO();
                startupInfo.cb = Marshal.SizeOf(typeof(STARTUPINFO));
                // Without this the process would get the service's window station, where nothing
                // is shown to the user.
                startupInfo.lpDesktop = @"winsta0\default";
                uint creationFlags = CREATE_UNICODE_ENVIRONMENT | (visible ? CREATE_NEW_CONSOLE : CREATE_NO_WINDOW);
                PROCESS_INFORMATION processInformation;
                // With no application name, the first token of commandLine names the program, so a
                // path with spaces must be quoted. No service handles are inherited.
                if (!CreateProcessAsUser(primaryToken, null, commandLine, IntPtr.Zero, IntPtr.Zero, false, creationFlags,
                        environment, null, ref startupInfo, out processInformation))
                {
                    return LogFailure("CreateProcessAsUser");
                }
                // Closing these handles does not end the process; it keeps running on its own.
                CloseHandle(processInformation.hThread);
                CloseHandle(processInformation.hProcess);
                return true;
            }
            finally
            {
                // Freed whichever step failed, each only if it was obtained.
                if (environment != IntPtr.Zero)
                {
                    DestroyEnvironmentBlock(environment);
                }
                if (primaryToken != IntPtr.Zero)
                {
                    CloseHandle(primaryToken);
                }
                if (userToken != IntPtr.Zero)
                {
                    CloseHandle(userToken);
                }
            }
        }

        /// <summary>
        /// Call straight after the failing call, before any other, so GetLastWin32Error still holds
        /// that call's error.
        /// </summary>
        private static bool LogFailure(string call)
        {
            LogUtil.WriteLog(call + " failed with Win32 error " + Marshal.GetLastWin32Error());
            return false;
        }
    }
}
