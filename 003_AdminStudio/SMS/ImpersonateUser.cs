/*
 * Runs the caller under another Windows account: impersonateValidUser logs on with the given
 * credentials, duplicates the resulting token and impersonates it on the current thread. The
 * context it returns is kept in static fields, so undoImpersonation can restore the original
 * identity later. Calls must alternate: a second impersonation while one is active returns false
 * until undo is called.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace AdminStudio.SMS
{
    public class ImpersonateUser
    {
        const int LOGON32_LOGON_INTERACTIVE = 2;
        const int LOGON32_PROVIDER_DEFAULT = 0;

        static WindowsImpersonationContext impersonationContext;
        /// <summary>
        /// Shared by all callers; while true, further impersonation requests are refused.
        /// </summary>
        static bool IsImpersonated = false;

        [DllImport("advapi32.dll")]
        static extern int LogonUserA(string lpszUserName, string lpszDomain, string lpszPassword, int dwLogonType, int dwLogonProvider, ref IntPtr phToken);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern int DuplicateToken(IntPtr hToken, int impersonationLevel, ref IntPtr hNewToken);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool RevertToSelf();

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        static extern bool CloseHandle(IntPtr handle);

        private ImpersonateUser()
        {
        }

        /// <summary>
        /// Returns true only when every step succeeds and a context was obtained; on any failure,
        /// the tokens that were opened are closed and it returns false.
        /// </summary>
        public static bool impersonateValidUser(String userName, String domain, String password)
        {
            IntPtr logonToken = IntPtr.Zero;
            IntPtr newToken = IntPtr.Zero;

            if (!IsImpersonated)
            {
                // Drops any impersonation already on the thread, so the logon runs as the process
                // identity.
                if (RevertToSelf())
                {
                    // A nonzero return means the credentials were accepted and logonToken holds a
                    // handle.
                    if (LogonUserA(userName, domain, password, LOGON32_LOGON_INTERACTIVE, LOGON32_PROVIDER_DEFAULT, ref logonToken) != 0)
                    {
                        if (DuplicateToken(logonToken, 2, ref newToken) != 0)
                        {
                            WindowsIdentity tempWindowsIdentity = new WindowsIdentity(newToken);
                            impersonationContext = tempWindowsIdentity.Impersonate();
                            IsImpersonated = true;

                            if (impersonationContext != null)
                            {
                                // The identity keeps its own token, so both raw handles can be
                                // released now.
                                CloseHandle(logonToken);
                                CloseHandle(newToken);
                                return true;
                            }
                        }
                    }
                }
            }

            // Reached on every failure path; only handles that were actually opened are closed.
            if (logonToken != IntPtr.Zero)
                CloseHandle(logonToken);

            if (newToken != IntPtr.Zero)
                CloseHandle(newToken);

            return false;
        }

        /// <summary>
        /// Does nothing when no impersonation is active, so calling it twice is harmless.
        /// </summary>
        public static void undoImpersonation()
        {
            if (impersonationContext != null)
            {
                if (IsImpersonated)
                {
                    impersonationContext.Undo();
                    IsImpersonated = false;
                }
            }
        }
    }
}
