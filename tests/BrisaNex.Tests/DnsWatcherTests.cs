using System;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows.Forms;
using teldavik.dns.Config;
using teldavik.dns.DnsWatcher;
using teldavik.dns.Profile;
using Microsoft.Win32;
using Xunit;
using static BrisaNex.Tests.TestEnv;
using Resources = teldavik.dns.Properties.Resources;

namespace BrisaNex.Tests
{
    /// <summary>
    /// The DNS watcher undoes outside changes while a child is logged in, and the
    /// start-up check; a trusted network pauses filtering. The watcher raises its event on the
    /// client's UI thread, this test's, whose message loop TestEnv.WaitFor runs. The DNS changes the
    /// client asks the service for are made in the client's process: the DnsConfigManager is created in
    /// the service's run mode before the client starts, so it sets the servers itself (WMI and netsh
    /// stand-ins) with the code the service runs.
    /// </summary>
    public class DnsWatcherTests : IDisposable
    {
        private const string OwnServer = "203.0.113.53";
        private const string OutsideServer = "203.0.113.99";
        private const string SecondOutsideServer = "203.0.113.98";
        // a network none of the machines here is in
        private const string OtherNetwork = "198.51.100.0/24";
        private static readonly string[] ChildServers = { "198.51.100.16", "198.51.100.17" };
        private AppController _app;

        public void Dispose()
        {
            TestEnv.Stop(_app);
        }

        [Fact]
        public void OutsideChange_WhileChildLoggedIn_ChildServersComeBack()
        {
            Start(asChild: true);
            Assert.Equal(ChildServers, Servers());
            // the watcher first lets the login's own change settle (a second without writes)
            WaitFor(() => false, 3);

            SetOutside(OutsideServer);
            Assert.Equal(new[] { OutsideServer }, Servers());
            Assert.True(WaitFor(() => Servers().SequenceEqual(ChildServers), 30));
        }

        [Fact]
        public void OutsideChange_AfterParentLogin_Stays()
        {
            Start(asChild: true);
            Assert.True(ProfileManager.getInstance().parentLogin("Eltern123"));
            Assert.Equal(new[] { OwnServer }, Servers());

            SetOutside(OutsideServer);
            WaitFor(() => false, 5);
            Assert.Equal(new[] { OutsideServer }, Servers());
        }

        [Fact]
        public void TrustedNetwork_WhileChildLoggedIn_PausesFilteringUntilTheNetworkNoLongerMatches()
        {
            // FromYear99 leaves the interfaces to DHCP: the machine's own servers
            SetOutside();
            string[] machineOwn = Servers();
            Start(asChild: true);
            ProfileManager pm = ProfileManager.getInstance();
            NotifyIcon icon = Field<NotifyIcon>(_app, "_trayIcon");
            pm.hasDomainDeactivationFeature = true;
            pm.ipNetworkToDeactivate = OtherNetwork;
            WaitFor(() => false, 3);
            SetOutside(OutsideServer);
            Assert.True(WaitFor(() => Servers().SequenceEqual(ChildServers), 30));
            Assert.True(icon.Visible);

            // the parent sets this machine's network as trusted, then the child logs in again
            Assert.True(pm.parentLogin("Eltern123"));
            string address = ((string[])Interface()["IPAddress"]).First(a => !a.Contains(":"));
            pm.ipNetworkToDeactivate = System.Net.IPNetwork.Parse(address).ToString();
            Assert.True(pm.login("Kind", ""));
            Assert.Equal(ChildServers, Servers());
            WaitFor(() => false, 3);
            SetOutside(OutsideServer);
            Assert.True(WaitFor(() => !icon.Visible && Servers().SequenceEqual(machineOwn), 30));
            Assert.True(pm.silentMode);

            SetOutside(SecondOutsideServer);
            WaitFor(() => false, 5);
            Assert.Equal(new[] { SecondOutsideServer }, Servers());
            Assert.False(icon.Visible);

            // leaving the trusted network: the next change brings the child's servers and the icon back
            pm.ipNetworkToDeactivate = OtherNetwork;
            SetOutside(OutsideServer);
            Assert.True(WaitFor(() => icon.Visible && Servers().SequenceEqual(ChildServers), 30));
        }

        [Fact]
        public void StartupCheck_FilterServersLeft_YesRestoresBackup_NoLeavesThem()
        {
            Start(asChild: false);
            Assert.Equal(new[] { OwnServer }, Servers());

            SetOutside(ChildServers);
            string[] atProfileStart = Restart("Yes");
            Assert.Equal(new[] { OwnServer }, atProfileStart);

            SetOutside(ChildServers);
            atProfileStart = Restart("No");
            Assert.Equal(ChildServers, atProfileStart);
        }

        /// <summary>
        /// A configured client: the machine's own server on the interfaces, config.dat with their backup
        /// and one child "Kind" (6 years), then started afresh as child or parent.
        /// </summary>
        private void Start(bool asChild)
        {
            TestEnv.Reset();
            SetOutside(OwnServer);
            Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run").Dispose();
            ProfileManager pm = ProfileManager.getInstance();
            pm.RessourceStrings = new i18nStrings { default_new_child = "Kind" };
            pm.createInitialProfilFromSetup(DnsConfigManagerWin.getInstance(DnsConfigManager.RunMode.Service), "Eltern123",
                Profile.AgeDefinition.FromYear6, true, asChild, "public", 1, "", "Bello", Application.ExecutablePath);
            Restart(null);
        }

        /// <summary>
        /// Starts the client afresh on the same config file and DNS state, as a new process would, and
        /// answers the start-up check's question with the named button (null: the question must not come).
        /// Returns the servers in place when the start profile begins, before its own DNS change.
        /// </summary>
        private string[] Restart(string answer)
        {
            TestEnv.Stop(_app);
            TestEnv.Reload();
            DnsConfigManagerWin.getInstance(DnsConfigManager.RunMode.Service);
            string[] atProfileStart = null;
            ProfileManager.getInstance().OnProfileChangedEvent += (s, e) => atProfileStart = atProfileStart ?? Servers();
            string caption = null;
            bool[] started = { false };
            WhenMessageBox(started, box =>
            {
                caption = box.Text;
                box.Controls.OfType<Button>().First(b => b.Text == (answer ?? "No")).PerformClick();
            });
            _app = new AppController();
            started[0] = true;
            Assert.Equal(answer == null ? null : Resources.config_has_changed_title, caption);
            return atProfileStart;
        }

        /// <summary>
        /// The first active interface's IPv4 servers, as WMI shows them.
        /// </summary>
        private static string[] Servers()
        {
            return (string[])Interface()["DNSServerSearchOrder"] ?? new string[0];
        }

        private static ManagementBaseObject Interface()
        {
            using (ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration"))
            {
                return mc.GetInstances().Cast<ManagementBaseObject>().First(o => (bool)o["IPEnabled"]);
            }
        }

        /// <summary>
        /// Sets the first active interface's IPv4 servers from outside the client, with netsh.
        /// </summary>
        private static void SetOutside(params string[] servers)
        {
            string description = (string)Interface()["Description"];
            string name = NetworkInterface.GetAllNetworkInterfaces().First(n => n.Description == description).Name;
            Netsh("interface ipv4 set dnsservers \"" + name + "\" validate=no dhcp");
            foreach (string server in servers)
            {
                Netsh("interface ipv4 add dnsservers \"" + name + "\" validate=no " + server);
            }
        }

        private static void Netsh(string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo("netsh", arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process p = Process.Start(info))
            {
                p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
            }
        }

        /// <summary>
        /// Runs the action on the UI thread once a message box is open (Mono's message box is a Form of its
        /// own), unless the client's start has ended first.
        /// </summary>
        private static void WhenMessageBox(bool[] started, Action<Form> action)
        {
            new Thread(() =>
            {
                while (!Volatile.Read(ref started[0]))
                {
                    Form box = null;
                    try
                    {
                        box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm" && f.Visible && f.IsHandleCreated);
                    }
                    catch (InvalidOperationException)
                    {
                        // the list changed while it was read
                    }
                    if (box != null)
                    {
                        box.Invoke(new Action(() => action(box)));
                        return;
                    }
                    Thread.Sleep(100);
                }
            }) { IsBackground = true }.Start();
        }
    }
}
