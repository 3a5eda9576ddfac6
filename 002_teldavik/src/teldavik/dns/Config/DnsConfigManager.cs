/*
 * Keeps a snapshot of each active network interface's DNS servers. Later it switches all active
 * interfaces to the server list for an age level, or puts the snapshot back. Subclasses do the
 * platform work through the abstract members: finding active interfaces (which also refreshes
 * _activeInterfaces), reading and writing DNS per interface, and listing interfaces.
 * storeCurrentInterfaceConfiguration must succeed before restoreDefaultConfiguration can put any
 * snapshot back, and setDnsForAge clears _isRestored so a later restore applies the snapshot
 * again. Server lists come from the shared SydaDorConfiguration instance. A snapshot entry that
 * already holds one of those servers is replaced from the profile backup.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Json;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using teldavik.dns.Utils;
using System.Timers;
using System.Management;

namespace teldavik.dns.Config
{
    public abstract class DnsConfigManager
    {

        /// <summary>
        /// Selects where changes are applied. In the Windows subclass, Client sends the work to a
        /// Windows service as control commands, while Service changes adapters in this process.
        /// Undef has no handling in the shown code.
        /// </summary>
        public enum RunMode
        {
            Undef,
            Service,
            Client

        }
        protected List<string> _activeInterfaces;
        /// <summary>
        /// Snapshot from storeCurrentInterfaceConfiguration: interface name mapped to the DNS
        /// servers it had at that moment.
        /// </summary>
        protected Dictionary<String, String[]> _original;
        /// <summary>
        /// True only after a snapshot finished without an exception; restore ignores _original
        /// while this is false.
        /// </summary>
        protected bool _haveValidOriginal;
        /// <summary>
        /// Set by a restore and cleared by setDnsForAge, so the snapshot is put back at most once
        /// per change.
        /// </summary>
        protected bool _isRestored;
        protected Dictionary<String, String[]> _current;
        /// <summary>
        /// Single shared instance, created by the platform subclass's getInstance.
        /// </summary>
        protected static DnsConfigManager s_dnsConfigManager;
        protected Logger _logger;


        internal abstract string[] getIpByNamedInterface(string ifname);
        protected internal abstract string[] getDnsByNamedInterface(string ifname);
		/// <summary>
		/// Callers here pass 99 when restoring and the numeric value of the age level when setting.
		/// </summary>
		protected internal abstract void setDnsByNamedInterface(string ifname, string[] ns_servers, int age = -1);
        protected internal abstract string interfaceToName(string ifname);
		/// <summary>
		/// The Windows implementation both returns the active names and replaces _activeInterfaces
		/// with them; callers in this class rely on that side effect.
		/// </summary>
		protected internal abstract string[] findActiveInterfaces();
        protected internal abstract Dictionary<string,DnsConfigRow> listInterfaces(bool addDnsConfig = false);


        protected void ConsoleWriteLine(string msg)
        {

        }

        protected RunMode _runMode = RunMode.Client;

        protected DnsConfigManager(RunMode runMode, Logger logger = null)
        {
            _isRestored = false;
            _runMode = runMode;
            _activeInterfaces = new List<string>();
            _original = new Dictionary<String, String[]>();
            _current = new Dictionary<String, String[]>();
            _logger = logger;
        }

        /// <summary>
        /// Any exception, even from one interface, silently ends the whole restore at the point
        /// where it happened.
        /// </summary>
        public virtual void restoreDefaultConfiguration(bool forceDhcpNone = false)
        {
            try
            {
                // Active interfaces that the snapshot or backup does not cover stay in this list
                // and get an empty server list at the end.
                var restoreMissed = new List<String>(_activeInterfaces);
                // Returns the existing instance when there is one; the folder argument only
                // matters if this call creates it.
                SydaDorConfiguration jpdns = SydaDorConfiguration.getInstance("_empty_");
                //set only if stored in the past
                if (_haveValidOriginal && (!_isRestored && _original.Count > 0))
                {
                    //if leftovers are found restore the backup DNS
                    bool leftoversFound = false;
                    var leftoversList = new List<string>();
                    var usableDnsServerConfig = new Dictionary<String, String[]>();
                    foreach (var item in _original)
                    {
                        // An entry counts as a leftover when any of its servers equals any address
                        // in the loaded configuration, as when the snapshot was taken while those
                        // servers were still set.
                        if (jpdns.testIpIsSydaDorLeftover(item.Value))
                        {
                            leftoversFound = true;
                            leftoversList.Add(item.Key);
                        }
                        else
                        {
                            usableDnsServerConfig.Add(item.Key, item.Value);
                        }
                    }

                    if (leftoversFound)
                    {
                        // Leftover interfaces get their servers from the profile backup, matched
                        // by its Short name against the snapshot key; a leftover with no backup
                        // entry stays in restoreMissed.
                        foreach (var item in Profile.ProfileManager.getInstance().BackupConfiguration.config)
                        {
                            if (leftoversList.Contains(item.Value.Short))
                            {
                                setDnsByNamedInterface(item.Value.Short, item.Value.DnsServers, 99);
                                if (restoreMissed.Contains(item.Value.Short))
                                {
                                    restoreMissed.Remove(item.Value.Short);
                                }
                            }
                        }
                        // Interfaces whose snapshot holds none of the configured servers get that
                        // snapshot back unchanged.
                        foreach (var item in usableDnsServerConfig)
                        {
                            setDnsByNamedInterface(item.Key, item.Value, 99);
                            if (restoreMissed.Contains(item.Key))
                            {
                                restoreMissed.Remove(item.Key);
                            }
                        }
                    }
                    else
                    {
                        foreach (var item in _original)
                        {
                            setDnsByNamedInterface(item.Key, item.Value, 99);
                            if (restoreMissed.Contains(item.Key))
                            {
                                restoreMissed.Remove(item.Key);
                            }
                        }
                    }
                }
                // Marked as restored even when no valid snapshot existed and nothing was put back.
                _isRestored = true;

                // Runs whether or not the snapshot branch ran, so with no valid snapshot every
                // active interface gets an empty list.
                var empty = new String[0];
                foreach (string item in restoreMissed)
                {
                    setDnsByNamedInterface(item, empty, 99);
                }
            }
            catch (Exception)
            {
            }
        }


        public void storeCurrentInterfaceConfiguration()
		{
            try
            {
                _haveValidOriginal = false;
                // Called for its side effect of refreshing _activeInterfaces, which the loop below
                // reads.
                findActiveInterfaces();
                _original.Clear();
                foreach (var item in _activeInterfaces)
                {
                    // A repeated interface name would make Add throw, and the catch then leaves
                    // the snapshot marked invalid.
                    _original.Add(item, getDnsByNamedInterface(item));
                }
                _haveValidOriginal = true;
            }
            catch (Exception)
            {

                _haveValidOriginal = false;
            }
		}



		/// <summary>
		/// Refreshes the active list on every read and returns one name per line, each followed by
		/// a line break; no active interfaces gives an empty string.
		/// </summary>
		public string activeInterfacesString
		{
			get
			{
				findActiveInterfaces();
                var retval = new StringBuilder();
                foreach (var item in _activeInterfaces)
                {
                    retval.AppendLine(item);
                }

				return retval.ToString();
			}
		}

        public Dictionary<String,DnsConfigRow> listAllInterfaces(bool addDnsConfig = false)
        {
            
            return listInterfaces(addDnsConfig);
        }

        

        /// <summary>
        /// Fills dnsConfig.config with every listed interface and its current servers, and returns
        /// true only when at least one was found; exceptions from listInterfaces propagate.
        /// </summary>
        public bool storeDefaultMaschineConfiguration(Config.DnsConfiguration dnsConfig)
        {
            dnsConfig.config = listAllInterfaces(true);
            return dnsConfig.config.Count>0;
        }


        public virtual void setDnsForAge(Profile.Profile.AgeDefinition age, String defaultFolder, System.Diagnostics.EventLog log = null)
        {
            findActiveInterfaces();
            SydaDorConfiguration config = SydaDorConfiguration.getInstance(defaultFolder);

            List<string> ns_servers = null;
            // FromYear99 means no servers, so each interface gets an empty list. The configuration
            // lookup is skipped because it throws for this age, which the loader never stores.
            if (age == Profile.Profile.AgeDefinition.FromYear99)
            {
                ns_servers = new List<string>();
            }
            else
            {
                ns_servers = config.getDnsNameservers(age);

            }
            // Iterates a copy so the loop does not fail if _activeInterfaces changes during the
            // calls.
            var iterateInterfaces = new List<string>();
            iterateInterfaces.AddRange(_activeInterfaces);
            foreach (String item in iterateInterfaces)
            {
                // The age level is passed as its integer value.
                setDnsByNamedInterface(item, ns_servers.ToArray(), (int)age);
            }
            _isRestored = false;
        }


    }
}
