using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using teldavik.dns.Config;
using teldavik.dns.DnsWatcher.win;
using teldavik.dns.Profile;

namespace teldavik.dns.DnsWatcher
{
    /// <summary>
    /// Watches the key where Windows keeps the interfaces' name servers and raises
    /// OnDnsChangedEvent when, while enabled, the DNS servers of an interface have changed.
    /// </summary>
    public class DnsChangeWatcherWin : DnsChangeWatcher
    {
        private static readonly UIntPtr HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002u);
        private const int KEY_NOTIFY = 0x0010;
        private const string InterfacesKey = @"SYSTEM\CurrentControlSet\Services\Tcpip\Parameters\Interfaces";
        // one change of the servers writes the key several times (WMI, then netsh per server):
        // the servers are compared once they stay the same for this long
        private const int SettleMilliseconds = 1000;

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "RegOpenKeyExW")]
        private static extern int RegOpenKeyEx(UIntPtr hKey, string subKey, int ulOptions, int samDesired, out UIntPtr hkResult);

        [DllImport("advapi32.dll")]
        private static extern int RegNotifyChangeKeyValue(UIntPtr hKey, bool bWatchSubtree, RegChangeNotifyFilter dwNotifyFilter, IntPtr hEvent, bool fAsynchronous);

        [DllImport("advapi32.dll")]
        private static extern int RegCloseKey(UIntPtr hKey);

        private static DnsChangeWatcherWin s_dnsChangeWatcher;
        private DnsConfigManager _dnsConfigManager;
        private Thread _thread;
        // the thread that started the watcher (the client's UI thread): its handlers work the tray icon
        private SynchronizationContext _startingThread;

        private DnsChangeWatcherWin(DnsConfigManager dnsConfigManager)
        {
            _dnsConfigManager = dnsConfigManager;
            _watcher_enabled = false;
        }

        public static DnsChangeWatcherWin getInstance(DnsConfigManager dnsConfigManager)
        {
            if (s_dnsChangeWatcher == null)
            {
                s_dnsChangeWatcher = new DnsChangeWatcherWin(dnsConfigManager);
            }
            return s_dnsChangeWatcher;
        }

        /// <summary>
        /// Keeps the machine's own DNS servers per interface in the profile manager's backup before
        /// anything changes them; the first run's setup saves it in config.dat with the rest (a
        /// cancelled setup leaves no config file).
        /// </summary>
        public override bool backupDnsConfiguration(ProfileManager pm, bool dryRun = false)
        {
            if (!dryRun)
            {
                pm.loadDefaultMaschineDnsConfiguration(_dnsConfigManager);
            }
            return pm.BackupConfiguration.config.Count > 0;
        }

        /// <summary>
        /// False when an active interface still carries a server of the filter's server table,
        /// left from an earlier run.
        /// </summary>
        public override bool checkForNonBrokenDnsConfiguration(ProfileManager pm, bool dryRun = false, bool showUI = true)
        {
            SydaDorConfiguration sydaDorConfiguration = SydaDorConfiguration.getInstance("teldavik.dns", pm.strDnsSet);
            foreach (DnsConfigRow row in _dnsConfigManager.listAllInterfaces(true).Values)
            {
                if (sydaDorConfiguration.testIpIsSydaDorLeftover(row.DnsServers))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Puts the machine's servers back. The client has no right to change them: the service
        /// restores them, and for an interface that still carries the filter's servers it takes
        /// them from the backup in config.dat (DnsConfigManager.restoreDefaultConfiguration).
        /// </summary>
        public override bool restoreDnsConfiguration(ProfileManager pm, bool dryRun = false)
        {
            if (!dryRun)
            {
                _dnsConfigManager.restoreDefaultConfiguration(false);
            }
            return true;
        }

        public override void setEnabledEvent(bool mode)
        {
            _watcher_enabled = mode;
        }

        public override void start()
        {
            _startingThread = new WindowsFormsSynchronizationContext();
            _thread = new Thread(watch);
            _thread.IsBackground = true;
            _thread.Start();
        }

        private void watch()
        {
            UIntPtr hKey;
            if (RegOpenKeyEx(HKEY_LOCAL_MACHINE, InterfacesKey, 0, KEY_NOTIFY, out hKey) != 0)
            {
                return;
            }
            Dictionary<string, DnsConfigRow> before = _dnsConfigManager.listAllInterfaces(true);
            while (RegNotifyChangeKeyValue(hKey, true, RegChangeNotifyFilter.Key | RegChangeNotifyFilter.Value, IntPtr.Zero, false) == 0)
            {
                // a change that begins while the watcher is off is the program's own (a login's)
                bool enabled = _watcher_enabled;
                Dictionary<string, DnsConfigRow> after = settledServers();
                if (enabled && _watcher_enabled && hasChanged(before, after))
                {
                    _startingThread.Send(state => RaiseDnsChangedEvent(new DnsChangedEventArgs()), null);
                    // the servers the handler has set are the ones to compare with next
                    after = _dnsConfigManager.listAllInterfaces(true);
                }
                before = after;
            }
            RegCloseKey(hKey);
        }

        private Dictionary<string, DnsConfigRow> settledServers()
        {
            Dictionary<string, DnsConfigRow> last;
            Dictionary<string, DnsConfigRow> now = _dnsConfigManager.listAllInterfaces(true);
            do
            {
                last = now;
                Thread.Sleep(SettleMilliseconds);
                now = _dnsConfigManager.listAllInterfaces(true);
            } while (hasChanged(last, now));
            return now;
        }

        private static bool hasChanged(Dictionary<string, DnsConfigRow> before, Dictionary<string, DnsConfigRow> after)
        {
            if (before.Count != after.Count)
            {
                return true;
            }
            foreach (KeyValuePair<string, DnsConfigRow> row in after)
            {
                if (!before.ContainsKey(row.Key) || !before[row.Key].DnsServers.SequenceEqual(row.Value.DnsServers))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
