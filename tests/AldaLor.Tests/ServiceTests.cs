/*
 * Integration tests that install the AldaLor service with installutil under Mono, start its host
 * as a separate mono process and drive it through ServiceController("jpds"). They check each
 * interface's IPv4 DNS servers as WMI's Win32_NetworkAdapterConfiguration reports them. xUnit
 * makes a new instance per test, so the constructor clears the DNS state file and the SydaDor
 * registry key before each test. Dispose stops a host still running and uninstalls after each
 * test. Two tests use DnsConfigManagerWin or SydaDorConfiguration in-process instead of a host.
 * ActiveDns is also used by LibraryCallTests.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.ServiceProcess;
using System.Threading;
using Microsoft.Win32;
using teldavik.dns.Config;
using teldavik.dns.Profile;
using Xunit;

namespace AldaLor.Tests
{
    /// <summary>
    /// The service as its user runs it: installutil, then mono AldaLor.exe, driven through ServiceController("jpds").
    /// </summary>
    public class ServiceTests : IDisposable
    {
        /// <summary>
        /// This is the test output folder; installutil.exe and AldaLor.exe are run with it as the
        /// working directory.
        /// </summary>
        static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// STUBS_STATE_DIR must be set, since Path.Combine throws ArgumentNullException on a null
        /// part.
        /// </summary>
        static readonly string StateDir = Environment.GetEnvironmentVariable("STUBS_STATE_DIR");
        const string ApprovedRun = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved\Run";
        /// <summary>
        /// This is the host process started by StartService; it is null in tests that never start
        /// one.
        /// </summary>
        Process _service;

        public ServiceTests()
        {
            File.Delete(Path.Combine(StateDir, "dns"));
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\TeldaVik\SydaDor", false);
        }

        /// <summary>
        /// Dispose stops a host that is still running and waits up to 10 s for it to exit. It then
        /// uninstalls in every case, including tests that never installed.
        /// </summary>
        public void Dispose()
        {
            if (_service != null && !_service.HasExited)
            {
                new ServiceController("jpds").Stop();
                _service.WaitForExit(10000);
            }
            Run("installutil.exe", "/u AldaLor.exe");
        }

        /// <summary>
        /// Standard output is read to the end before WaitForExit, so a child that fills the pipe
        /// cannot block while the test waits for it.
        /// </summary>
        static string Run(string exe, string args)
        {
            Process p = Process.Start(new ProcessStartInfo("mono", exe + " " + args)
            {
                WorkingDirectory = Bin, UseShellExecute = false, RedirectStandardOutput = true
            });
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return output;
        }

        /// <summary>
        /// The host is launched directly as "mono AldaLor.exe", not through
        /// ServiceController.Start. Status is then polled up to 120 times at 250 ms, about 30 s,
        /// until it reads Running.
        /// </summary>
        void StartService()
        {
            Run("installutil.exe", "AldaLor.exe");
            _service = Process.Start(new ProcessStartInfo("mono", "AldaLor.exe") { WorkingDirectory = Bin, UseShellExecute = false });
            ServiceController sc = new ServiceController("jpds");
            for (int i = 0; i < 120 && sc.Status != ServiceControllerStatus.Running; i++)
            {
                Thread.Sleep(250);
            }
            Assert.Equal(ServiceControllerStatus.Running, sc.Status);
        }

        /// <summary>
        /// Each code goes as a separate custom command, in the order given.
        /// </summary>
        static void Send(params int[] commands)
        {
            ServiceController sc = new ServiceController("jpds");
            foreach (int c in commands)
            {
                sc.ExecuteCommand(c);
            }
        }

        // the IPv4 DNS servers of every active interface, as WMI reports them
        internal static Dictionary<string, string> ActiveDns()
        {
            // Only IP-enabled adapters are kept, keyed by Description. A null DNSServerSearchOrder
            // becomes "", so an adapter without servers compares equal to "".
            Dictionary<string, string> dns = new Dictionary<string, string>();
            using (ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration"))
            {
                foreach (ManagementObject mo in mc.GetInstances())
                {
                    if ((bool)mo["IPEnabled"])
                    {
                        dns[mo["Description"].ToString()] = string.Join(",", (string[])mo["DNSServerSearchOrder"] ?? new string[0]);
                    }
                }
            }
            // Requiring at least one adapter keeps AssertAll from passing on an empty dictionary.
            Assert.NotEmpty(dns);
            return dns;
        }

        static void AssertAll(Dictionary<string, string> dns, string expected)
        {
            Assert.All(dns.Values, v => Assert.Equal(expected, v));
        }

        /// <summary>
        /// This reads the file where Mono's registry stores the key's values:
        /// MONO_REGISTRY_PATH/LocalMachine/&lt;key lowercased, backslashes as
        /// slashes&gt;/values.xml. It gives "" when the key has no file.
        /// </summary>
        static string ApprovedRunValues()
        {
            string file = Path.Combine(Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH"), "LocalMachine", ApprovedRun.ToLower().Replace('\\', '/'), "values.xml");
            return File.Exists(file) ? File.ReadAllText(file) : "";
        }

        /// <summary>
        /// The value is written and then checked to be present, so the later DoesNotContain asserts
        /// show that the service itself removed it.
        /// </summary>
        static void ProtectAutostart()
        {
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(ApprovedRun))
            {
                k.SetValue("SydaDor", new byte[] { 3, 0, 0, 0 });
            }
            Assert.Contains("SydaDor", ApprovedRunValues());
        }

        [Fact]
        public void Installutil_records_the_service_and_uninstall_removes_it()
        {
            Run("installutil.exe", "AldaLor.exe");
            string record = File.ReadAllText(Path.Combine(StateDir, "services", "jpds"));
            Assert.Contains("starttype=Automatic", record);
            Assert.Contains("account=LocalSystem", record);
            Assert.Contains("dependson=Tcpip", record);
            // The service is installed, but no host runs yet, so the status must be Stopped.
            Assert.Equal(ServiceControllerStatus.Stopped, new ServiceController("jpds").Status);

            Run("installutil.exe", "/u AldaLor.exe");
            // Once the record is gone, a command to the service must throw
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => new ServiceController("jpds").ExecuteCommand(255));
        }

        [Fact]
        public void Commands_set_the_age_servers_and_restore_the_originals()
        {
            Dictionary<string, string> original = ActiveDns();
            StartService();

            // Every sequence starts with 255 and 129 and ends with 254; only the third code
            // changes. 150 gives .22/.23, 144 gives .16/.17 and 138 gives .10/.11.
            Send(255, 129, 150, 254);
            AssertAll(ActiveDns(), "198.51.100.22,198.51.100.23");
            Send(255, 129, 144, 254);
            AssertAll(ActiveDns(), "198.51.100.16,198.51.100.17");
            Send(255, 129, 138, 254);
            AssertAll(ActiveDns(), "198.51.100.10,198.51.100.11");
            // a code the service doesn't know falls back to age 6
            Send(255, 129, 200, 254);
            AssertAll(ActiveDns(), "198.51.100.16,198.51.100.17");

            // Code 137 must put back each adapter's own list from before the start. The whole
            // dictionary is compared, not just one shared value.
            Send(255, 129, 137, 254);
            Assert.Equal(original, ActiveDns());
        }

        [Fact]
        public void A_failed_change_leaves_the_next_one_free()
        {
            // This runs in the test process with no host or installutil.
            DnsConfigManager dns = DnsConfigManagerWin.getInstance(DnsConfigManager.RunMode.Service);
            string name = ActiveDns().Keys.First();
            // A null server entry is expected to throw NullReferenceException.
            Assert.Throws<NullReferenceException>(() => dns.setDnsByNamedInterface(name, new string[] { null }));

            // The second call runs on another thread with a 10 s Join. If the failed call had left
            // the manager blocked, Join gives false instead of the test hanging.
            Thread other = new Thread(() => dns.setDnsByNamedInterface(name, new[] { "198.51.100.77" })) { IsBackground = true };
            other.Start();
            Assert.True(other.Join(10000));
            Assert.Equal("198.51.100.77", ActiveDns()[name]);
        }

        [Fact]
        public void The_premium_set_falls_back_to_the_public_servers_of_an_age_without_its_own()
        {
            string file = Path.GetTempFileName();
            // Age 6 has only public servers, while age 12 also has a "prem" set.
            File.WriteAllText(file, "{\"data\":[{\"age\":\"6\",\"dns\":{\"pri4\":\"198.51.100.16\",\"sec4\":\"198.51.100.17\",\"pri6\":\"2001:db8::16\",\"sec6\":\"2001:db8::17\"}},"
                + "{\"age\":\"12\",\"dns\":{\"pri4\":\"198.51.100.22\",\"sec4\":\"198.51.100.23\",\"pri6\":\"2001:db8::22\",\"sec6\":\"2001:db8::23\"},"
                + "\"prem\":{\"pri4\":\"203.0.113.22\",\"sec4\":\"203.0.113.23\",\"pri6\":\"2001:db8:1::22\",\"sec6\":\"2001:db8:1::23\"}}]}");
            SydaDorConfiguration cfg = SydaDorConfiguration.getInstance("AldaLor", "public");
            // The table is loaded while dnsset is "premium", and dnsset goes back to "public"
            // afterwards so later tests see the public set.
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Wow6432Node\TeldaVik\SydaDor"))
            {
                k.SetValue("dnsset", "premium");
                cfg.loadFromFile(file);
                k.SetValue("dnsset", "public");
            }
            // Age 6 has no prem entry, so the premium lookup must give its public primary; age 12
            // gives its own premium primary.
            Assert.Equal("198.51.100.16", cfg.getDnsNameservers(Profile.AgeDefinition.FromYear6)[0]);
            Assert.Equal("203.0.113.22", cfg.getDnsNameservers(Profile.AgeDefinition.FromYear12)[0]);
            // The parameterless overload loads again before the temporary file is deleted.
            cfg.loadFromFile();
            File.Delete(file);
        }

        [Fact]
        public void Start_with_the_ddf_flag_clears_leftover_filter_servers_and_stop_ends_the_process()
        {
            // Every active adapter is seeded through netsh with one leftover server, so the start
            // has something to clear.
            foreach (string name in ActiveDns().Keys)
            {
                Process.Start(new ProcessStartInfo("netsh", "interface ipv4 set dnsservers \"" + name + "\" validate=no dhcp") { UseShellExecute = false }).WaitForExit();
                Process.Start(new ProcessStartInfo("netsh", "interface ipv4 add dnsservers \"" + name + "\" validate=no 198.51.100.22") { UseShellExecute = false }).WaitForExit();
            }
            AssertAll(ActiveDns(), "198.51.100.22");
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\TeldaVik\SydaDor"))
            {
                // This sets the ddf value that the test's name refers to.
                k.SetValue("ddf", "43259");
            }
            ProtectAutostart();

            StartService();
            // After the start, every adapter's list must be empty and the autostart value removed.
            AssertAll(ActiveDns(), "");
            Assert.DoesNotContain("SydaDor", ApprovedRunValues());

            // The value is put back before Stop, so its absence afterwards shows that stopping
            // removes it again. The host process must exit within 10 s.
            ProtectAutostart();
            new ServiceController("jpds").Stop();
            Assert.True(_service.WaitForExit(10000));
            Assert.DoesNotContain("SydaDor", ApprovedRunValues());
        }
    }
}
