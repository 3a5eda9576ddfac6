/*
 * Runs the unattended admin install end to end. Each test writes an INI text to a temp file and
 * starts the client under Mono with that file. It waits for the config file, kills the process,
 * and reloads the saved setup through TestEnv to check the resulting ProfileManager state.
 * Registry values are checked on disk, in the folders Mono keeps for the current-user and
 * local-machine hives. One test then installs and starts the jpds service, sends it custom
 * commands and expects every active interface to carry the chosen set's servers. Dispose removes
 * the service, both registry folders and the INI file, so no test sees an earlier one's keys.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Xml.Linq;
using teldavik.dns.Profile;
using Xunit;

namespace BrisaNex.Tests
{
    /// <summary>
    /// The unattended admin install, BrisaNex.exe -ai=1 -ac=FILE, run as its own process.
    /// </summary>
    public class AdminInstallTests : IDisposable
    {
        /// <summary>
        /// The current user's registry folder, under HOME. Values reads the program's values.xml
        /// beneath it.
        /// </summary>
        static readonly string UserKey = Path.Combine(Environment.GetEnvironmentVariable("HOME"), ".mono/registry/CurrentUser/software/wow6432node");
        /// <summary>
        /// The local-machine folder, under MONO_REGISTRY_PATH. When the INI names no server set,
        /// the test expects this folder not to exist at all.
        /// </summary>
        static readonly string MachineKey = Path.Combine(Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH"), "LocalMachine/software/wow6432node");
        /// <summary>
        /// GetTempFileName creates the empty file at once. Install overwrites it for each run, and
        /// Dispose deletes it.
        /// </summary>
        readonly string _ini = Path.GetTempFileName();
        /// <summary>
        /// Only the first test sets this. For the other tests it stays null, and StopService then
        /// skips the stop but still uninstalls.
        /// </summary>
        Process _service;

        public void Dispose()
        {
            // Stops and uninstalls the service before its registry keys are deleted below.
            ClientServiceTests.StopService(_service);
            foreach (string key in new[] { UserKey, MachineKey })
            {
                // Directory.Delete throws on a missing folder, and a test may never have written
                // one of the keys.
                if (Directory.Exists(key))
                {
                    Directory.Delete(key, true);
                }
            }
            File.Delete(_ini);
        }

        // the first start with the INI file, ended once the setup is saved and the registry written out
        ProfileManager Install(string ini)
        {
            TestEnv.Reset();
            File.WriteAllText(_ini, ini);
            // The working directory is the test output folder, so the relative BrisaNex.exe
            // resolves there.
            Process client = Process.Start(new ProcessStartInfo("mono", "BrisaNex.exe -ai=1 -ac=" + _ini)
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory, UseShellExecute = false
            });
            // Polls for up to 300 × 100 ms = 30 s. If the file never appears, the loop just ends
            // and the asserts on the reloaded state fail instead.
            for (int i = 0; i < 300 && !File.Exists(TestEnv.ConfigFile); i++)
            {
                Thread.Sleep(100);
            }
            // Mono writes a changed registry key out within three seconds
            Thread.Sleep(4000);
            // The client is killed rather than closed. WaitForExit makes sure it is gone before
            // Reload reads what it saved.
            client.Kill();
            client.WaitForExit();
            return TestEnv.Reload();
        }

        /// <summary>
        /// Returns the raw XML text, so callers can only test with Contains. It throws if the key's
        /// file was never written.
        /// </summary>
        static string Values(string key)
        {
            return File.ReadAllText(Path.Combine(key, "teldavik/sydador/values.xml"));
        }

        [Fact]
        public void Ini_sets_up_profile_account_sets_and_trusted_network_and_a_premium_set_reaches_the_service()
        {
            // Every section is filled. The pin must come back as uninstallHash, and adminPin is
            // checked only through parentLogin below.
            ProfileManager pm = Install("[teldavik]\npin=4711\nadminPin=Admin99\nautostart=0\nautologin=0\n"
                + "[profile]\nage=16\ndyndomain=kind.dyn.example\n[dyndns]\nactive=1\nlogin=kidsdns\npassword=geheim\n"
                + "[serverset]\nset=premium\ndeinstallSet=dhcp\n[deactivation]\nactive=1\ndomain=schule.example\nipnetwork=198.51.100.0/24\n");

            Assert.False(pm.FirstRun);
            Assert.Equal(Profile.AgeDefinition.FromYear16, pm.ProfilesList[0].age);
            Assert.Equal("kind.dyn.example", pm.ProfilesList[0].domainAccount);
            Assert.True(pm.isAdminInstall);
            Assert.Equal("4711", pm.uninstallHash);
            Assert.True(pm.UseDynDns);
            Assert.Equal("kidsdns", pm.DynDnsLogin);
            Assert.Equal("geheim", pm.DynDnsPassword);
            Assert.Equal("premium", pm.strDnsSet);
            Assert.Equal("dhcp", pm.DeinstallOverrule);
            Assert.True(pm.hasDomainDeactivationFeature);
            Assert.Equal("schule.example", pm.domainToDeactivate);
            Assert.Equal("198.51.100.0/24", pm.ipNetworkToDeactivate);
            Assert.False(pm.StartAsChild);
            Assert.True(pm.parentLogin("Admin99"));
            // Contains on the raw text only proves the name and the value appear somewhere in the
            // file.
            Assert.Contains("UninstallHash", Values(UserKey));
            Assert.Contains("premium", Values(UserKey));
            Assert.Contains("premium", Values(MachineKey));

            // The service is started only after the client has saved its setup and written the
            // registry.
            _service = ClientServiceTests.StartService();
            ServiceController sc = new ServiceController("jpds");
            // ExecuteCommand sends each number as a custom control code, in the order given.
            foreach (int command in new[] { 255, 129, 150, 254 })
            {
                sc.ExecuteCommand(command);
            }
            // Each active interface, read over WMI, must list exactly these two servers in this
            // order, comma-joined.
            Assert.All(ClientServiceTests.Servers(), s => Assert.Equal("203.0.113.22,203.0.113.23", s));
        }

        [Fact]
        public void Keys_left_out_take_their_defaults()
        {
            // Only the pin is given, so every other value below must be its default.
            ProfileManager pm = Install("[teldavik]\npin=4711\n");

            Assert.Equal(Profile.AgeDefinition.FromYear0, pm.ProfilesList[0].age);
            Assert.True(pm.Autostart);
            Assert.True(pm.StartAsChild);
            Assert.Equal("public", pm.strDnsSet);
            Assert.Equal("default", pm.DeinstallOverrule);
            Assert.False(pm.UseDynDns);
            Assert.False(pm.hasDomainDeactivationFeature);
            Assert.False(Directory.Exists(MachineKey));
        }

        [Fact]
        public void Without_pins_the_setup_is_saved_and_the_registry_value_is_no_admin_password()
        {
            // No pin and no adminPin at all.
            ProfileManager pm = Install("[profile]\nage=6\n");

            Assert.False(pm.FirstRun);
            Assert.Equal(Profile.AgeDefinition.FromYear6, pm.ProfilesList[0].age);
            // Single throws unless exactly one UninstallHash value is stored.
            string uninstallHash = XDocument.Load(Path.Combine(UserKey, "teldavik/sydador/values.xml")).Root.Elements("value")
                .Single(v => (string)v.Attribute("name") == "UninstallHash").Value;
            // The stored hash, tried as a password, must not open the parent login.
            Assert.False(pm.parentLogin(uninstallHash));
        }

        [Fact]
        public void Without_an_ini_file_the_deinstall_set_stays_default()
        {
            TestEnv.Reset();
            ProfileManager pm = ProfileManager.getInstance();
            // Calls setupAdminInstall directly, with a null first argument and no INI file.
            pm.setupAdminInstall(null, "", "1", "");

            Assert.True(pm.isAdminInstall);
            Assert.Equal("default", pm.DeinstallOverrule);
        }
    }
}
