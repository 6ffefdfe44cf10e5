// Stand-in for the Windows logon (advapi32 LogonUser) that Impersonation uses, which exists only
// on Windows. It accepts any credentials and gives the current user's token, so the impersonated
// code runs as the current user.
using System;
using System.Security.Principal;

namespace BridgeCheckerService
{
    public partial class Impersonation
    {
        private static bool LogonUser(string user, string domain, string password, int logonType, int logonProvider, out IntPtr token)
        {
            token = WindowsIdentity.GetCurrent().Token;
            return true;
        }

        private static bool CloseHandle(IntPtr handle)
        {
            return true;
        }
    }
}
