using System.ComponentModel;
using System.ServiceProcess;

namespace BridgeCheckerService
{
    /// <summary>
    /// The process installer that InstallUtil finds beside ServInstaller: the framework's
    /// ServiceInstaller needs one among its peers, and the service runs as LocalSystem.
    /// </summary>
    [RunInstaller(true)]
    public class ServProcessInstaller : ServiceProcessInstaller
    {
        public ServProcessInstaller()
        {
            Account = ServiceAccount.LocalSystem;
        }
    }
}
