/*
 * Starts the jpds service from its build folder under Mono and sets up a child profile. It checks
 * through WMI that a child login puts the age group's servers on every active interface, and that
 * a parent login brings back the servers read before the service started. StartService,
 * StopService and Servers are internal so AdminInstallTests can reuse them. Dispose stops the
 * client first and then the service, which also uninstalls it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;
using teldavik.dns.Config;
using teldavik.dns.Profile;
using Xunit;

namespace BrisaNex.Tests
{
    /// <summary>
    /// The client in its own run mode changes the DNS servers through the service jpds,
    /// which runs as its own process, installed and started as its README says.
    /// </summary>
    public class ClientServiceTests : IDisposable
    {
        // the service's build folder, beside this project's (bin or bin-TAG)
        static readonly string ServiceBin = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../002_teldavik",
            Path.GetFileName(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/'))), "Debug"));
        /// <summary>
        /// Null until StartService has run. StopService then only uninstalls.
        /// </summary>
        Process _service;
        AppController _app;

        public void Dispose()
        {
            TestEnv.Stop(_app);
            StopService(_service);
        }

        /// <summary>
        /// Runs mono in the service's build folder, so installutil.exe and AldaLor.exe resolve
        /// there.
        /// </summary>
        static Process Mono(string arguments)
        {
            return Process.Start(new ProcessStartInfo("mono", arguments) { WorkingDirectory = ServiceBin, UseShellExecute = false, RedirectStandardOutput = true });
        }

        internal static Process StartService()
        {
            // Registers the service and waits for installutil to finish before the service process
            // itself starts.
            Mono("installutil.exe AldaLor.exe").WaitForExit();
            Process service = Mono("AldaLor.exe");
            ServiceController sc = new ServiceController("jpds");
            // Waits up to 120 × 250 ms = 30 s for Running. The process is returned whether or not
            // that state was reached.
            for (int i = 0; i < 120 && sc.Status != ServiceControllerStatus.Running; i++)
            {
                Thread.Sleep(250);
            }
            return service;
        }

        internal static void StopService(Process service)
        {
            if (service != null && !service.HasExited)
            {
                new ServiceController("jpds").Stop();
                // Gives the process at most 10 s to exit after the stop request.
                service.WaitForExit(10000);
            }
            // Runs even when no service process was passed, so a failed start is still
            // uninstalled.
            Mono("installutil.exe /u AldaLor.exe").WaitForExit();
        }

        // the IPv4 servers of every active interface, as WMI shows them
        internal static string[] Servers()
        {
            using (ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration"))
            {
                // An interface with no DNS list yields an empty string, so there is still one
                // entry per active interface.
                return mc.GetInstances().Cast<ManagementBaseObject>().Where(o => (bool)o["IPEnabled"])
                    .Select(o => string.Join(",", (string[])o["DNSServerSearchOrder"] ?? new string[0])).ToArray();
            }
        }

        [Fact]
        public void Child_login_sets_the_age_servers_through_the_service_and_parent_login_restores_them()
        {
            TestEnv.Reset();
            // Read before the service starts, as the reference the parent login must restore.
            string[] original = Servers();
            _service = StartService();

            ProfileManager pm = ProfileManager.getInstance();
            pm.RessourceStrings = new i18nStrings { default_new_child = "Kind" };
            // Created in Client run mode, so the DNS change has to go through the service.
            pm.createInitialProfilFromSetup(DnsConfigManagerWin.getInstance(DnsConfigManager.RunMode.Client), "Eltern123",
                Profile.AgeDefinition.FromYear12, false, true, "public", 1, "", "Bello", Application.ExecutablePath);

            // the next start logs the child in
            TestEnv.Reload();
            _app = new AppController();
            Assert.All(Servers(), s => Assert.Equal("198.51.100.22,198.51.100.23", s));

            Assert.True(ProfileManager.getInstance().parentLogin("Eltern123"));
            // Compares element by element: the same interfaces with the same server lists, in
            // WMI's order.
            Assert.Equal(original, Servers());
        }
    }
}
