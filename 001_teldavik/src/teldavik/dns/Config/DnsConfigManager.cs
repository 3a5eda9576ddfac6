/*
 * Abstract base that snapshots, applies and restores DNS server lists for each network interface;
 * platform subclasses supply the interface queries and the call that writes servers.
 * storeCurrentInterfaceConfiguration copies the active interfaces' servers into _original.
 * setDnsForAge looks up the servers for an age level and pushes them to every active interface.
 * restoreDefaultConfiguration later writes the snapshot back, using backup-profile servers for
 * interfaces whose snapshot already holds this program's own servers, and empties any active
 * interface it did not restore. _isRestored links the two: setting an age clears it, and once a
 * restore sets it, later restores skip the snapshot and only empty the interfaces. The base calls
 * findActiveInterfaces and then reads _activeInterfaces, so an override must refill that field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using teldavik.dns.Profile;

namespace teldavik.dns.Config
{
    public abstract class DnsConfigManager
    {
        /// <summary>
        /// Names of IP-enabled interfaces as last found by findActiveInterfaces. Restore and
        /// setDnsForAge iterate over copies of it.
        /// </summary>
        protected List<string> _activeInterfaces;
        /// <summary>
        /// Snapshot from interface name to DNS servers. The keys are the same names that
        /// setDnsByNamedInterface accepts.
        /// </summary>
        protected Dictionary<string, string[]> _original;
        /// <summary>
        /// True only after a snapshot completed without an exception, so a partial snapshot is
        /// never restored.
        /// </summary>
        protected bool _haveValidOriginal;
        /// <summary>
        /// Set by a restore and cleared by setDnsForAge. While it is true,
        /// restoreDefaultConfiguration does not reapply _original.
        /// </summary>
        protected bool _isRestored;
        protected Dictionary<string, string[]> _current;
        /// <summary>
        /// Shared singleton that subclasses create in their getInstance.
        /// </summary>
        protected static DnsConfigManager s_dnsConfigManager = null;
        protected Utils.Logger _logger;

        internal abstract string[] getIpByNamedInterface(string ifname);
        protected internal abstract string[] getDnsByNamedInterface(string ifname);
        /// <summary>
        /// An empty ns_servers array clears the interface's list, which the deinstall code treats
        /// as "dhcp". Restores in this class pass 99 as age, and setDnsForAge passes the age enum
        /// value.
        /// </summary>
        protected internal abstract void setDnsByNamedInterface(string ifname, string[] ns_servers, int age = -1);
        protected internal abstract string interfaceToName(string ifname);
        /// <summary>
        /// Callers here ignore the returned array and read _activeInterfaces, so implementations
        /// must also refill that field.
        /// </summary>
        protected internal abstract string[] findActiveInterfaces();
        protected internal abstract Dictionary<string, DnsConfigRow> listInterfaces(bool addDnsConfig = false);


        /// <summary>
        /// Does nothing with msg, so the diagnostic calls to it produce no output.
        /// </summary>
        protected void ConsoleWriteLine(string msg)
        {
            //nop
        }

        /// <summary>
        /// Subclasses branch on this value. In Client mode the Windows subclass sends commands to a
        /// service instead of changing settings itself.
        /// </summary>
        public enum RunMode { Undef, Service, Client };
        protected RunMode _runMode = RunMode.Client;
        /// <summary>
        /// _haveValidOriginal starts false, so a restore ignores the snapshot until
        /// storeCurrentInterfaceConfiguration has succeeded.
        /// </summary>
        protected DnsConfigManager(RunMode runMode, Utils.Logger logger = null)
        {
            _isRestored = false;
            _runMode = runMode;
            _activeInterfaces = new List<string>();
            _original = new Dictionary<string, string[]>();
            _current = new Dictionary<string, string[]>();
            _logger = logger;
        }

        /// <summary>
        /// The normal path writes back the snapshot (or backup servers for interfaces whose
        /// snapshot holds this program's servers), removing each written interface from a working
        /// list. It then empties every active interface still on that list.
        /// </summary>
        public virtual void restoreDefaultConfiguration(bool forceDhcpNone = false, bool deInstallProcedure = false)
        {

            // This is a copy because entries are removed as they are restored. Whatever remains at
            // the end gets an empty server list.
            List<string> activeInterfaces = new List<string>(_activeInterfaces);
            // getInstance returns the existing configuration if there is one, so these arguments
            // only matter when none has been created yet. The call sits outside the try block, so
            // its exceptions reach the caller.
            SydaDorConfiguration jpdnsCfg = SydaDorConfiguration.getInstance("_empty_", "public");
            if (deInstallProcedure)
            {
                ProfileManager pm = ProfileManager.getInstance();
                // DeinstallOverrule comes from the profile stored under "_default_". The value
                // "default" falls through to the normal restore, "dhcp" empties every active
                // interface, and anything else is read as a server list.
                pm.load_serialized("_default_");
                string overrule = pm.DeinstallOverrule;
                if (overrule != "default")
                {
                    switch (overrule)
                    {
                        case "dhcp":
                            // set interfaces to "dhcp"
                            string[] emptyservers = new string[0];
                            foreach (string item in activeInterfaces)
                            {
                                setDnsByNamedInterface(item, emptyservers, 99);
                            }
                            break;
                        default:
                            // set specific dns servers to active interfaces
                            string[] servers = overrule.Split(new char[] { ',' });
                            foreach (string item in activeInterfaces)
                            {
                                setDnsByNamedInterface(item, servers, 99);
                            }
                            break;
                    }
                    // The deinstall overrule returns early: _isRestored is left unchanged and the
                    // snapshot is not touched.
                    return;
                }
            }
            try
            {
                // if we are logically fit or it is safe
                // if there is no original config or
                // we don't want safe - just go and
                // clear the settings ...
                if
                (
                    _haveValidOriginal
                    && !_isRestored
                    && _original.Count > 0
                )
                {
                    bool hasTeldavikLeftover = false;
                    List<string> leftOvers = new List<string>();
                    Dictionary<string, string[]> newServersDns = new Dictionary<string, string[]>();

                    // Separates snapshot entries containing any of this program's own servers from
                    // entries that can be written back as they are.
                    foreach (var entry in _original)
                    {
                        if (jpdnsCfg.testIpIsSydaDorLeftover(entry.Value) == true)
                        {
                            hasTeldavikLeftover = true;
                            leftOvers.Add(entry.Key);
                        }
                        else
                        {
                            newServersDns.Add(entry.Key, entry.Value);
                        }
                    }
                    if (hasTeldavikLeftover == true)
                    {
                        // Leftover interfaces are restored from the backup profile, matching rows
                        // by Short name. A leftover interface with no backup row is not written
                        // here; it stays in the working list and is emptied at the end.
                        DnsConfiguration backupConfiguration = ProfileManager.getInstance().BackupConfiguration;
                        foreach (
                            KeyValuePair<string, DnsConfigRow> row 
                                in 
                                backupConfiguration.config)
                        {
                            if (leftOvers.Contains(row.Value.Short)) {
                                setDnsByNamedInterface(row.Value.Short, row.Value.DnsServers, 99);
                                if (activeInterfaces.Contains(row.Value.Short))
                                {
                                    activeInterfaces.Remove(row.Value.Short);
                                }
                            }
                        }
                        // Entries in newServersDns are written only on this branch. When there are
                        // no leftovers, the else branch below writes the whole snapshot instead.
                        foreach (var item in newServersDns)
                        {
                            // the config that does not contain teldavik
                            setDnsByNamedInterface(item.Key, item.Value, 99);
                            if (activeInterfaces.Contains(item.Key))
                            {
                                activeInterfaces.Remove(item.Key);
                            }
                        }
                    }
                    else
                    {
                        // nothing to clean up, restore old and it/the rest is done.
                        foreach (var item in _original)
                        {
                            setDnsByNamedInterface(item.Key, item.Value, 99);
                            if (activeInterfaces.Contains(item.Key))
                            {
                                activeInterfaces.Remove(item.Key);
                            }
                        }
                    }
                }
                // This is set even when the snapshot was skipped, so the next restore (without an
                // age change in between) only empties interfaces.
                _isRestored = true;
                string[] emptyNs = new string[0];
                // Any exception in the try block ends the restore silently. Interfaces not yet
                // reached keep their current servers.
                foreach (string item in activeInterfaces)
                {
                    setDnsByNamedInterface(item, emptyNs, 99);
                }
            }
            catch (Exception ex)
            {
                //nop
            }
        }

        /// <summary>
        /// Refreshes the active interface list and records each interface's current DNS servers as
        /// the baseline for later restores.
        /// </summary>
        public void storeCurrentInterfaceConfiguration()
        {
            try
            {
                
                // Cleared first so that a failure partway through leaves the partial snapshot
                // unused.
                _haveValidOriginal = false;
                // Only the side effect on _activeInterfaces is used; the returned array is
                // ignored.
                findActiveInterfaces();
                _original.Clear();
                // store DNS config by adapter name
                foreach (string ifname in _activeInterfaces)
                {
                    // get the dns by interface based
                    // on wmi name (not tai)
                    _original.Add(ifname, getDnsByNamedInterface(ifname));
                }
                _haveValidOriginal = true;
            }
            catch (Exception et)
            {
                // if this does not work 
                // we can not restore after
                // exiting the application
                _haveValidOriginal = false;
            }
        }

        /// <summary>
        /// Refreshes the interface list and returns one name per line, each followed by a newline.
        /// Returns an empty string when no interface is active.
        /// </summary>
        public string activeInterfacesString {

            get
            {
                findActiveInterfaces();
                StringBuilder ret = new StringBuilder();
                foreach (string ifname in _activeInterfaces)
                {
                    ret.AppendLine(ifname);
                }
                return ret.ToString();
            }
        }

        public Dictionary<string, DnsConfigRow> listAllInterfaces(bool addDnsConfig = false)
        {
            return listInterfaces(addDnsConfig);
        }

        /// <summary>
        /// Replaces dnsConfig.config with the current interfaces and their servers. Returns false
        /// when none were found.
        /// </summary>
        public bool storeDefaultMaschineConfiguration(DnsConfiguration dnsConfig)
        {
            dnsConfig.config = listAllInterfaces(true);
            return dnsConfig.config.Count > 0;
        }


        /// <summary>
        /// FromYear99 gives an empty list, which clears every active interface. Other ages come
        /// from the configuration, whose getDnsNameservers throws if the age has no row.
        /// </summary>
        public virtual void setDnsForAge(Profile.Profile.AgeDefinition age
                , string defaultFolder
                , string premiumDnsSet
                , System.Diagnostics.EventLog log = null)
        {

            findActiveInterfaces();

            // As in the restore path, these arguments are ignored if the configuration singleton
            // already exists.
            SydaDorConfiguration config = SydaDorConfiguration.getInstance(defaultFolder
                , premiumDnsSet);
            List<string> servers = null;
            if (age == Profile.Profile.AgeDefinition.FromYear99)
            {
                servers = new List<string>();
            } else
            {
                servers = config.getDnsNameservers(age);
            }
            List<string> activeInterfaces = new List<string>();
            // A copy, so the list being iterated cannot change if _activeInterfaces is refreshed
            // during the loop.
            activeInterfaces.AddRange(_activeInterfaces);
            foreach (string item in activeInterfaces)
            {
                setDnsByNamedInterface(item, servers.ToArray(), (int)age);
            }
            // Cleared so that the next restore writes the snapshot back again.
            _isRestored = false;
        }

    }
}
