/*
 * Declares the Win32 token and process functions and the structures they marshal. A caller
 * duplicates an existing token with DuplicateTokenEx, then passes the new token handle to
 * CreateProcessAsUser together with filled SECURITY_ATTRIBUTES and STARTUPINFO. The created
 * process's handles come back in PROCESS_INFORMATION, and the duplicated token and both returned
 * handles are then released with CloseHandle.
 */
using System;
using System.Runtime.InteropServices;

namespace AdminStudio.Public.Data
{
    /// <summary>
    /// Win32 process and token functions (advapi32/kernel32) used to start a process
    /// with a duplicate of the caller's access token.
    /// </summary>
    internal static class ProcessUtility
    {
        /// <summary>
        /// Length must hold the marshalled size of this structure (Marshal.SizeOf) before it is
        /// passed by reference to either function.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct SECURITY_ATTRIBUTES
        {
            public int Length;
            public IntPtr lpSecurityDescriptor;
            /// <summary>
            /// A .NET bool marshals here as a four-byte Win32 BOOL, which keeps the field layout
            /// the native side expects.
            /// </summary>
            public bool bInheritHandle;
        }

        /// <summary>
        /// CharSet.Unicode marshals the string fields as UTF-16 to match the wide
        /// CreateProcessAsUserW entry point, and cb must be set to the marshalled size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct STARTUPINFO
        {
            public int cb;
            public string lpReserved;
            public string lpDesktop;
            public string lpTitle;
            public uint dwX;
            public uint dwY;
            public uint dwXSize;
            public uint dwYSize;
            public uint dwXCountChars;
            public uint dwYCountChars;
            public uint dwFillAttribute;
            public uint dwFlags;
            public short wShowWindow;
            public short cbReserved2;
            public IntPtr lpReserved2;
            public IntPtr hStdInput;
            public IntPtr hStdOutput;
            public IntPtr hStdError;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct PROCESS_INFORMATION
        {
            /// <summary>
            /// A successful CreateProcessAsUser fills these in, and both handles stay open until
            /// they are passed to CloseHandle.
            /// </summary>
            public IntPtr hProcess;
            public IntPtr hThread;
            public uint dwProcessId;
            public uint dwThreadId;
        }

        /// <summary>Creates a new access token that duplicates an existing one.</summary>
        [DllImport("advapi32.dll", EntryPoint = "DuplicateTokenEx", SetLastError = true)]
        internal static extern bool DuplicateTokenEx(IntPtr ExistingTokenHandle, uint dwDesiredAccess,
            ref SECURITY_ATTRIBUTES lpThreadAttributes, int ImpersonationLevel, int TokenType, ref IntPtr DuplicateTokenHandle);

        /// <summary>Starts a process in the security context of the given token.</summary>
        [DllImport("advapi32.dll", EntryPoint = "CreateProcessAsUserW", SetLastError = true, CharSet = CharSet.Unicode)]
        internal static extern bool CreateProcessAsUser(IntPtr hToken, string lpApplicationName, string lpCommandLine,
            ref SECURITY_ATTRIBUTES lpProcessAttributes, ref SECURITY_ATTRIBUTES lpThreadAttributes, bool bInheritHandle,
            int dwCreationFlags, IntPtr lpEnvironment, string lpCurrentDirectory,
            ref STARTUPINFO lpStartupInfo, ref PROCESS_INFORMATION lpProcessInformation);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool CloseHandle(IntPtr handle);
    }
}
