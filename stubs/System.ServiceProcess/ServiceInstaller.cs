// Stand-in for the Windows Service Control Manager (System.ServiceProcess) on machines without Windows:
// ServiceInstaller records the service (see ServiceRecords.cs) on install and removes it on uninstall.
// Mono's installutil neither passes Install/Uninstall on to the child installers (Mono's Installer.Install
// is empty) nor calls Uninstall for /u (it calls Install), so inside installutil the installer does its
// part when installutil ends, judging install or uninstall by installutil's command line.
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Reflection;

namespace System.ServiceProcess
{
    public class ServiceInstaller : ComponentInstaller
    {
        private bool _done;

        public string ServiceName { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string[] ServicesDependedOn { get; set; } = new string[0];
        public ServiceStartMode StartType { get; set; } = ServiceStartMode.Manual;

        public ServiceInstaller()
        {
            Assembly entry = Assembly.GetEntryAssembly();
            if (entry != null && entry.GetName().Name == "installutil")
            {
                AppDomain.CurrentDomain.ProcessExit += (sender, e) =>
                {
                    if (_done || Parent == null)
                    {
                        return;
                    }
                    string[] uninstall = { "/u", "-u", "/uninstall", "-uninstall" };
                    if (Environment.GetCommandLineArgs().Any(a => uninstall.Contains(a)))
                    {
                        Uninstall(new Hashtable());
                    }
                    else
                    {
                        Install(new Hashtable());
                    }
                };
            }
        }

        public override void CopyFromComponent(IComponent component)
        {
            ServiceName = ((ServiceBase)component).ServiceName;
        }

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
            _done = true;
            ServiceProcessInstaller process = Parent.Installers.OfType<ServiceProcessInstaller>().FirstOrDefault();
            string path = Context?.Parameters["assemblypath"] ?? Parent.GetType().Assembly.Location;
            Directory.CreateDirectory(ServiceRecords.Folder);
            File.WriteAllLines(Path.Combine(ServiceRecords.Folder, ServiceName), new string[] {
                "name=" + ServiceName,
                "displayname=" + DisplayName,
                "description=" + Description,
                "starttype=" + StartType,
                "account=" + process?.Account,
                "username=" + process?.Username,
                "dependson=" + string.Join(",", ServicesDependedOn ?? new string[0]),
                "path=" + Path.GetFullPath(path) });
            Console.WriteLine("Service " + ServiceName + " has been successfully installed.");
        }

        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);
            _done = true;
            ServiceController sc = new ServiceController(ServiceName);
            if (ServiceRecords.Read(ServiceName) != null && sc.Status == ServiceControllerStatus.Running)
            {
                sc.Stop();
                sc.WaitForStatus(ServiceControllerStatus.Stopped);
            }
            File.Delete(Path.Combine(ServiceRecords.Folder, ServiceName));
            Console.WriteLine("Service " + ServiceName + " was successfully removed from the system.");
        }
    }

    /// <summary>
    /// The real System.ServiceProcess.ServiceStartMode also has Boot, System and Disabled. This
    /// stub has only Automatic and Manual, with the library's numbers, so code that names the
    /// others does not compile against it.
    /// </summary>
    public enum ServiceStartMode
    {
        Automatic = 2,
        Manual = 3
    }
}
