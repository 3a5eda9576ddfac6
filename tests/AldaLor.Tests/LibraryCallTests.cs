/*
 * Tests that call the programs' library classes directly. SyncConfiguration fetches from an
 * HttpListener on localhost that serves one well-formed body and then one broken one. Logger is
 * switched on through debug values under HKLM\SOFTWARE\TeldaVik\Net\Debug. DnsConfigManagerWin in
 * service mode applies ProfileManager's saved deinstallSet when it restores. The logger test also
 * checks that a write that throws does not keep the next write from finishing. The last two tests
 * first delete the registry key or DNS state file they depend on, so earlier runs leave nothing
 * behind.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using teldavik.dns.Config;
using teldavik.dns.Profile;
using teldavik.dns.Utils;
using Xunit;

namespace AldaLor.Tests
{
    /// <summary>
    /// Library calls that nothing in the programs calls yet.
    /// </summary>
    public class LibraryCallTests
    {
        [Fact]
        public void SyncConfiguration_downloads_the_current_configuration_from_the_local_web_server()
        {
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add("http://localhost:80/teldavik-dns/");
                listener.Start();
                // The bodies are served in this order, one per request. The first
                // testForNewConfiguration call gets JSON with an empty data list, and the second
                // gets text that is not JSON.
                string[] bodies = { "{\"data\":[]}", "no json" };
                // The thread answers exactly two requests and then ends. Because it is a
                // background thread, it cannot keep the test process alive if a request never
                // arrives.
                new Thread(() =>
                {
                    foreach (string body in bodies)
                    {
                        HttpListenerContext c = listener.GetContext();
                        byte[] b = Encoding.UTF8.GetBytes(body);
                        c.Response.OutputStream.Write(b, 0, b.Length);
                        c.Response.Close();
                    }
                }) { IsBackground = true }.Start();

                // An empty data list is expected to report no new configuration and still leave
                // the downloaded body in /tmp/dnsconfig.1.json.
                Assert.False(new SyncConfiguration().testForNewConfiguration());
                Assert.Equal("{\"data\":[]}", File.ReadAllText("/tmp/dnsconfig.1.json"));
                // The unparseable body must come out as an exception; any exception type passes.
                Assert.ThrowsAny<Exception>(() => new SyncConfiguration().testForNewConfiguration());
            }
        }

        [Fact]
        public void Logger_writes_only_with_the_debug_flags_set()
        {
            // Passing false as the second argument makes a missing key no error. With no flags set
            // at all, getInstance must give null.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\TeldaVik\Net\Debug", false);
            Assert.Null(Logger.getInstance());

            // A fresh folder from the Guid means the lines read back below are the only ones in
            // the log.
            string folder = Path.Combine(Path.GetTempPath(), "teldavik-log-" + Guid.NewGuid());
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\TeldaVik\Net\Debug"))
            {
                k.SetValue("AllReleaseLogging", "0");
                k.SetValue("teldavik", "1");
                k.SetValue("LogFilePath", folder);
            }
            Logger logger = Logger.getInstance();
            logger.Info("first line");
            logger.Warn("second line", new Exception("the reason"));
            // The log file is win-teldavik.log inside the LogFilePath folder.
            Assert.Equal(Path.Combine(folder, "win-teldavik.log"), logger.MessageLogLocation);
            string[] lines = File.ReadAllLines(logger.MessageLogLocation);
            Assert.EndsWith("first line", lines[0]);
            Assert.EndsWith("second line", lines[1]);
            // Warn is expected to put the exception's message on a line of its own after the
            // warning line.
            Assert.Equal("the reason", lines[2]);

            // a line that can't be written leaves the log free for the next one
            File.Delete(logger.MessageLogLocation);
            // A directory in the log file's place makes the next write throw.
            Directory.CreateDirectory(logger.MessageLogLocation);
            Assert.ThrowsAny<Exception>(() => logger.Info("lost line"));
            Directory.Delete(logger.MessageLogLocation);
            // The next write runs on another thread with a 10 s Join. If the failed write had left
            // the log blocked, Join gives false and the test fails instead of hanging.
            Thread next = new Thread(() => logger.Info("next line")) { IsBackground = true };
            next.Start();
            Assert.True(next.Join(10000));
            Assert.EndsWith("next line", File.ReadAllText(logger.MessageLogLocation).Trim());

            // another program's flag is not set, nor the one for all releases
            Assert.Null(Logger.getInstance("AldaLor"));
            // The flags are removed again so later tests start with logging off.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\TeldaVik\Net\Debug", false);
        }

        [Fact]
        public void Deinstall_restore_in_service_mode_sets_dhcp_or_the_deinstall_servers()
        {
            // Deleting the "dns" file under STUBS_STATE_DIR, as ServiceTests' constructor also
            // does, keeps server lists from earlier tests out of this one.
            File.Delete(Path.Combine(Environment.GetEnvironmentVariable("STUBS_STATE_DIR"), "dns"));
            // the service loads its server table first
            SydaDorConfiguration.getInstance("AldaLor", "public");
            ProfileManager pm = ProfileManager.getInstance();
            DnsConfigManager dns = DnsConfigManagerWin.getInstance(DnsConfigManager.RunMode.Service);
            pm.isAdminInstall = true;

            // With deinstallSet "dhcp" saved, every active interface must end up with an empty
            // IPv4 list.
            pm.deinstallSet = "dhcp";
            pm.save_serialized();
            dns.restoreDefaultConfiguration(false, true);
            Assert.All(ServiceTests.ActiveDns().Values, v => Assert.Equal("", v));

            // A comma-separated deinstallSet must be applied as written and in the same order on
            // every active interface.
            pm.deinstallSet = "198.51.100.99,198.51.100.98";
            pm.save_serialized();
            dns.restoreDefaultConfiguration(false, true);
            Assert.All(ServiceTests.ActiveDns().Values, v => Assert.Equal("198.51.100.99,198.51.100.98", v));
        }
    }
}
