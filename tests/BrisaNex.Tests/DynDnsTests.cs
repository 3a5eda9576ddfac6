/*
 * Checks the DynDNS traffic a logged-in child causes, against a Python script that listens on a
 * fixed local port and logs each request as one line. StartClient saves a configuration with the
 * given DynDNS settings. It then resets, puts back only the saved config file and starts an
 * AppController. StartService launches the script and waits for its port line. The tests count and
 * compare log lines to see the address requests and updates. They shorten DynDnsTeldavik's private
 * timer by reflection to force further rounds. Dispose stops that timer, then the client, then
 * kills the script and deletes the log.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using teldavik.dns;
using teldavik.dns.Config;
using teldavik.dns.Profile;
using Microsoft.Win32;
using Xunit;

namespace BrisaNex.Tests
{
    /// <summary>
    /// The logged-in child's DynDNS domain is kept on the machine's address, through the
    /// stand-in of the maker's service (stubs/dyndns, on the port this project's App.config names).
    /// </summary>
    public class DynDnsTests : IDisposable
    {
        /// <summary>
        /// The script is started on this port, which has to match the one the client is configured
        /// to call.
        /// </summary>
        private const int ServicePort = 18245;
        /// <summary>
        /// The logged text of an update. The script appends its answer, such as "good" or
        /// "badauth".
        /// </summary>
        private const string Update = "update user=kidsdns hostname=kind.dyn.example myip=127.0.0.1 ";
        /// <summary>
        /// Starts empty, so before any request ReadAllLines on it gives zero lines.
        /// </summary>
        private readonly string _log = Path.GetTempFileName();
        private Process _service;
        private AppController _app;

        public void Dispose()
        {
            if (_app != null)
            {
                // The timer is stopped before the client so no round runs while it shuts down. The
                // null check covers a missing timer.
                Timer()?.Stop();
                TestEnv.Stop(_app);
            }
            StopService();
            File.Delete(_log);
        }

        [Fact]
        public void ChildLogin_OneAddressRequestAndOneUpdate()
        {
            StartService();
            StartClient(useDynDns: true, password: "geheim");
            Assert.True(ProfileManager.getInstance().login("Kind", ""));

            // The two lines are the address request and the update. The extra second lets any
            // further request reach the log, so the exact comparison below would catch it.
            Assert.True(WaitForLog(2));
            Thread.Sleep(1000);
            Assert.Equal(new[] { "ip 127.0.0.1", Update + "good" }, File.ReadAllLines(_log));
        }

        [Fact]
        public void Interval_FetchesAgain_UpdatesOnlyWhenTheAddressChanged()
        {
            // offline at the login: no address known yet
            StartClient(useDynDns: true, password: "geheim");
            // No script is listening yet, so the first address fetch at login fails.
            Assert.True(ProfileManager.getInstance().login("Kind", ""));
            Thread.Sleep(1000);

            StartService();
            // Cuts the 5-minute interval to 500 ms so further rounds come quickly.
            Timer().Interval = 500;
            // Four lines means the first fetch and its update, then two fetches that found the
            // same address and sent no update.
            Assert.True(WaitForLog(4));
            Timer().Stop();
            // Take(4), because more rounds may have logged before the timer stopped.
            Assert.Equal(new[] { "ip 127.0.0.1", Update + "good", "ip 127.0.0.1", "ip 127.0.0.1" }, File.ReadAllLines(_log).Take(4));
        }

        [Fact]
        public void WrongAccount_Refused_ClientCarriesOn()
        {
            StartService();
            // The script only accepts "geheim", so this update must be refused.
            StartClient(useDynDns: true, password: "falsch");
            Assert.True(ProfileManager.getInstance().login("Kind", ""));

            Assert.True(WaitForLog(2));
            Timer().Interval = 500;
            Assert.True(WaitForLog(3));
            Timer().Stop();
            // After the refusal, the next round still fetches the address.
            Assert.Equal(new[] { "ip 127.0.0.1", Update + "badauth", "ip 127.0.0.1" }, File.ReadAllLines(_log).Take(3));
            // The refusal leaves the child logged in.
            Assert.Equal("Kind", ProfileManager.getInstance().CurrentProfile.login);
        }

        [Fact]
        public void Off_NothingSent()
        {
            StartService();
            StartClient(useDynDns: false, password: "geheim");
            Assert.True(ProfileManager.getInstance().login("Kind", ""));

            // Three seconds with DynDNS off must leave the log empty.
            Thread.Sleep(3000);
            Assert.Empty(File.ReadAllLines(_log));
            Assert.False(DynDnsTeldavik.getInstance().Enabled);
        }

        /// <summary>
        /// A configured client whose child "Kind" has the DynDNS domain kind.dyn.example, the account
        /// kidsdns with the given password and an interval of 5 minutes, started afresh as parent.
        /// </summary>
        private void StartClient(bool useDynDns, string password)
        {
            TestEnv.Reset();
            Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run").Dispose();
            ProfileManager pm = ProfileManager.getInstance();
            pm.RessourceStrings = new i18nStrings { default_new_child = "Kind" };
            // The method returns the child profile, which is then given its DynDNS domain.
            Profile kid = pm.createInitialProfilFromSetup(DnsConfigManagerWin.getInstance(DnsConfigManager.RunMode.Client), "Eltern123",
                Profile.AgeDefinition.FromYear6, true, false, "public", 1, "", "Bello", Application.ExecutablePath);
            kid.domainAccount = "kind.dyn.example";
            pm.UseDynDns = useDynDns;
            pm.DynDnsLogin = "kidsdns";
            pm.DynDnsPassword = password;
            pm.DynDnsInterval = 5;
            pm.save_serialized();

            // Keeps only the saved config file across the Reset, so the new AppController starts
            // from it alone.
            byte[] config = File.ReadAllBytes(TestEnv.ConfigFile);
            TestEnv.Reset();
            File.WriteAllBytes(TestEnv.ConfigFile, config);
            _app = new AppController();
        }

        /// <summary>
        /// The stand-in of the maker's service, accepting the account kidsdns / geheim.
        /// </summary>
        private void StartService()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the output folder, one parent at a time, until it finds the script.
            while (!File.Exists(Path.Combine(dir, "stubs", "dyndns", "dyndns.py")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            }
            string script = Path.Combine(dir, "stubs", "dyndns", "dyndns.py");
            ProcessStartInfo info = new ProcessStartInfo("python3",
                "\"" + script + "\" --login kidsdns --password geheim --port " + ServicePort + " --log \"" + _log + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            _service = Process.Start(info);
            // The script prints "port N" once it is listening. ReadLine blocks until then, so
            // clients only start against an open port.
            Assert.Equal("port " + ServicePort, _service.StandardOutput.ReadLine());
        }

        private void StopService()
        {
            if (_service != null)
            {
                // Killing is the only way the script is stopped. WaitForExit comes before Dispose
                // so the process is gone first.
                _service.Kill();
                _service.WaitForExit();
                _service.Dispose();
            }
        }

        private static System.Timers.Timer Timer()
        {
            // Reads the private _timer field by reflection. Renaming that field breaks these
            // tests.
            return (System.Timers.Timer)typeof(DynDnsTeldavik).GetField("_timer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(DynDnsTeldavik.getInstance());
        }

        private bool WaitForLog(int lines)
        {
            // True once the log has at least the given number of lines within WaitFor's limit of
            // 10.
            return TestEnv.WaitFor(() => File.ReadAllLines(_log).Length >= lines, 10);
        }
    }
}
