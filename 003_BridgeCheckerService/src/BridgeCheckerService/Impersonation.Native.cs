/*
 * Win32 imports for Impersonation: LogonUser yields the token it impersonates, CloseHandle
 * releases that token on Dispose; both set the last error that Win32Exception reads.
 */
using System;
using System.Runtime.InteropServices;

namespace BridgeCheckerService
{
    public partial class Impersonation
    {
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LogonUser(string user, string domain, string password, int logonType, int logonProvider, out IntPtr token);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);
    }
}
