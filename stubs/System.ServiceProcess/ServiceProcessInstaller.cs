// Stand-in for the Windows Service Control Manager (System.ServiceProcess) on machines without Windows:
// the account the service runs under; ServiceInstaller writes it into the service's record.
using System.ComponentModel;
using System.Configuration.Install;

namespace System.ServiceProcess
{
    public class ServiceProcessInstaller : ComponentInstaller
    {
        public ServiceAccount Account { get; set; } = ServiceAccount.User;
        public string Username { get; set; }
        public string Password { get; set; }

        public override void CopyFromComponent(IComponent component)
        {
        }
    }

    public enum ServiceAccount
    {
        LocalSystem = 2,
        User = 3
    }
}
