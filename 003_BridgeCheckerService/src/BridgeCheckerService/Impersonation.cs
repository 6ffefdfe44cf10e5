using System;
using System.ComponentModel;
using System.Security.Principal;

namespace BridgeCheckerService
{
    /// <summary>
    /// Logs the user on ("DOMAIN\user" or "user") and impersonates them until disposed, so that
    /// a network share can be read with their rights.
    /// </summary>
    public partial class Impersonation : IDisposable
    {
        private const int LOGON32_LOGON_NEW_CREDENTIALS = 9;
        private const int LOGON32_PROVIDER_WINNT50 = 3;

        private readonly IntPtr token;
        private readonly WindowsImpersonationContext context;

        public Impersonation(string user, string password)
        {
            string domain = ".";
            int separator = user.IndexOf('\\');
            if (separator >= 0)
            {
                domain = user.Substring(0, separator);
                user = user.Substring(separator + 1);
            }
            if (!LogonUser(user, domain, password, LOGON32_LOGON_NEW_CREDENTIALS, LOGON32_PROVIDER_WINNT50, out token))
            {
                throw new Win32Exception();
            }
            context = WindowsIdentity.Impersonate(token);
        }

        public void Dispose()
        {
            context.Undo();
            CloseHandle(token);
        }
    }
}
