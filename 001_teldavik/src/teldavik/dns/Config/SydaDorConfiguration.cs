/*
 * Singleton holding the DNS server lists for each age level. They are loaded from a JSON document
 * whose "data" array has rows with an age and named server sets. The constructor detects whether
 * the host has IPv4, IPv6 or both, fixes the server set (public or premium, from the argument or a
 * registry value), then loads. Each row becomes a list ordered IPv4 primary and secondary, then
 * IPv6 primary and secondary, filtered by the detected mode. Every non-blank address also goes
 * into a flat list that testIpIsSydaDorLeftover searches, which the restore logic uses to spot
 * these servers in a saved configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Json;
using teldavik.dns.Profile;

namespace teldavik.dns.Config
{
    using Microsoft.Win32;
    using System.IO;
    using System.Reflection;

    public class SydaDorConfiguration
    {
        /// <summary>
        /// Each value selects a JSON key through ToJsonArrayName.
        /// </summary>
        public enum DnsSet { PublicSet, PublicSet1, PremiumSet, PremiumSet1, PremiumSet2, PremiumSet3 };
        public enum TDnsConfigMode { ipv4_only, ipv6_only, ipv4_6_combi };

        protected static SydaDorConfiguration s_sydaDorConfiguration = null;
        /// <summary>
        /// Maps age level to its server list. A second row with the same age makes Add throw, and
        /// unknown ages map to FromYear0, so they can collide with the "0" row.
        /// </summary>
        protected Dictionary<Profile.Profile.AgeDefinition, List<string>> _configs = null;
        protected string _defaultFolder;

        /// <summary>
        /// loadFromFile clears _configs but not this list, so each load appends to it.
        /// </summary>
        protected List<string> _fullNsList = new List<string>();
        protected SydaDorConfiguration.TDnsConfigMode _dnsConfigMode;
        protected DnsSet _dnsSet;
        /// <summary>
        /// The mode must be detected before loading, because AddDnsConfig filters by it. The set
        /// must be chosen before loading, because loadFromFile reads it.
        /// </summary>
        protected SydaDorConfiguration(string defaultFolder, string premiumSet)
        {
            _defaultFolder = defaultFolder;
            // determine internal static
            _dnsConfigMode = AutoDetectIPs();
            _configs = new Dictionary<Profile.Profile.AgeDefinition, List<string>>();
            initDnsSet(premiumSet);
            loadFromFile();
        }
        /// <summary>
        /// The arguments take effect only on the first call; later calls return the existing
        /// instance unchanged.
        /// </summary>
        public static SydaDorConfiguration getInstance(string defaultFolder, string premiumSet)
        {
            if (s_sydaDorConfiguration == null) {
                s_sydaDorConfiguration = new SydaDorConfiguration(defaultFolder, premiumSet);
            }
            return s_sydaDorConfiguration;
        }

        /// <summary>
        /// Resolves the host's own name and checks the address families. Both families give
        /// ipv4_6_combi. No addresses, or an exception, falls back to ipv4_only.
        /// </summary>
        public TDnsConfigMode AutoDetectIPs()
        {
            try
            {
                System.Net.IPAddress[] addrs = System.Net.Dns.GetHostAddresses(System.Net.Dns.GetHostName());
                
                bool found_ipv4 = false;
                bool found_ipv6 = false;

                foreach (System.Net.IPAddress addr in addrs)
                {
                    if (addr.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork && found_ipv4 == false)
                    {
                        found_ipv4 = true;
                    }
                    if (addr.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6 && found_ipv6 == false)
                    {
                        found_ipv6 = true;
                    }
                }
                if (found_ipv4 == true && found_ipv6 == true)
                {
                    return TDnsConfigMode.ipv4_6_combi;
                }
                if (found_ipv4)
                {
                    return TDnsConfigMode.ipv4_only;
                }
                if (found_ipv6)
                {
                    return TDnsConfigMode.ipv6_only;
                }
            }
            catch (System.Exception ex)
            {
            }
            return TDnsConfigMode.ipv4_only; // default
        }

        /// <summary>
        /// Case-insensitive prefix test: "PremiumSet2" gives "premium" and anything else gives
        /// "public". A null argument throws.
        /// </summary>
        public static string ReduceDnsSetName(string given)
        {
            if (given.ToLower().StartsWith("premium"))
                return "premium";
            return "public";
        }

        protected DnsSet dnsSet
        {

            // Reads the registry on every access. When the key exists, its "dnsset" value
            // (defaulting to "public") overrides and stores _dnsSet. When the key is missing, the
            // value from initDnsSet stays. Registry errors are ignored.
            get
            {
                using (RegistryKey jpdnsKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\TeldaVik\SydaDor", false))
                {
                    try
                    {
                        if (jpdnsKey != null)
                        {
                            string tmpDnsSetStr = ReduceDnsSetName(jpdnsKey.GetValue("dnsset", "public").ToString());
                            if (tmpDnsSetStr == "premium")
                            {
                                _dnsSet = DnsSet.PremiumSet;
                            }
                            else
                            {
                                _dnsSet = DnsSet.PublicSet;
                            }
                        }
                    }
                    catch (Exception e1)
                    {
                    }
                }
                return _dnsSet;
            }
            private set
            {
                _dnsSet = value;
            }
        }

        private void initDnsSet(string value)
        {
            value = ReduceDnsSetName(value);
            if (value == "premium")
                dnsSet = DnsSet.PremiumSet;
            else
                dnsSet = DnsSet.PublicSet;
        }

        /// <summary>
        /// Maps each set to its JSON property name; any unlisted value falls back to "dns".
        /// </summary>
        private string ToJsonArrayName(DnsSet dnsSet)
        {
            switch (dnsSet)
            {
                case DnsSet.PublicSet:
                    return "dns";
                case DnsSet.PublicSet1:
                    return "dns1";
                case DnsSet.PremiumSet:
                    return "prem";
                case DnsSet.PremiumSet1:
                    return "prem1";
                case DnsSet.PremiumSet2:
                    return "prem2";
                case DnsSet.PremiumSet3:
                    return "prem3";
                default:
                    return "dns";
            }
        }

        /// <summary>
        /// On macOS or Unix, reads the file (by default dnsconfig.json under _defaultFolder beside
        /// the application). Elsewhere it reads the embedded resource
        /// "&lt;_defaultFolder&gt;.dnsconfig.json" and ignores filename. Returns the raw JSON text.
        /// </summary>
        public string loadFromFile(string filename = "__default__")
        {
            _configs.Clear();
            string data = "";
            // Read once, so the registry is consulted a single time per load.
            DnsSet tmpDnsSet = dnsSet;
            if (
                System.Environment.OSVersion.Platform == System.PlatformID.MacOSX
                || System.Environment.OSVersion.Platform == System.PlatformID.Unix
                )
            {
                // load from file
                if (filename == "__default__")
                {
                    filename = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, _defaultFolder, "dnsconfig.json");
                }
                data = System.IO.File.ReadAllText(filename);
            }
            else
            {
                string resourceLocator = _defaultFolder + ".dnsconfig.json";
                // A missing resource yields a null stream, and the StreamReader constructor then
                // throws ArgumentNullException.
                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceLocator))
                using (StreamReader reader = new StreamReader(stream))
                {
                    data = reader.ReadToEnd();
                }
            }


            string arrayName = ToJsonArrayName(tmpDnsSet);

            var jsonObj = (JsonObject)JsonObject.Parse(data);
            foreach (JsonObject row in (JsonArray)jsonObj["data"])
            {
                // A row without the selected set falls back to its "dns" object. Values are JSON
                // strings whose ToString includes quotes, hence the Trim('"').
                JsonObject servers = row.ContainsKey(arrayName) ? (JsonObject)row[arrayName] : null;
                if (servers == null)
                {
                    servers = (JsonObject)row["dns"];
                }
                AddDnsConfig(
                    row["age"].ToString().Trim('\"')
                    , _dnsConfigMode
                    , servers["pri4"].ToString().Trim('\"')
                    , servers["sec4"].ToString().Trim('\"')
                    , servers["pri6"].ToString().Trim('\"')
                    , servers["sec6"].ToString().Trim('\"')
                );
            }
            return data;
        }

        /// <summary>
        /// Blank addresses are skipped; other addresses are stored untrimmed.
        /// </summary>
        private void AddNsToFullList(string ip)
        {
            if (ip.Trim() != "")
            {
                _fullNsList.Add(ip);
            }
        }

        protected void AddDnsConfig(
            string age
            , TDnsConfigMode dnsConfigMode
            , string ipv4_p
            , string ipv4_s
            , string ipv6_p
            , string ipv6_s
            )
        {
            // uniq is not needed, because a full check is performed
            // according to the content of a list and not the names should happen
            AddNsToFullList(ipv4_p);
            AddNsToFullList(ipv4_s);
            AddNsToFullList(ipv6_p);
            AddNsToFullList(ipv6_s);

            // Ages other than "0", "6", "12" and "16" stay FromYear0.
            Profile.Profile.AgeDefinition ad = Profile.Profile.AgeDefinition.FromYear0;

            if (age == "0") { ad = Profile.Profile.AgeDefinition.FromYear0; }
            else if (age == "6") { ad = Profile.Profile.AgeDefinition.FromYear6; }
            else if (age == "12") { ad = Profile.Profile.AgeDefinition.FromYear12; }
            else if (age == "16") { ad = Profile.Profile.AgeDefinition.FromYear16; }

            // Blank addresses are still added here. For example, combi mode gives [pri4, sec4,
            // pri6, sec6] and ipv6_only gives [pri6, sec6].
            List<string> servers = new List<string>();
            if (dnsConfigMode == TDnsConfigMode.ipv4_only || dnsConfigMode == TDnsConfigMode.ipv4_6_combi)
            {
                servers.Add(ipv4_p);
                servers.Add(ipv4_s);
            }
            if (dnsConfigMode == TDnsConfigMode.ipv6_only)
            {
                servers.Add(ipv6_p);
                servers.Add(ipv6_s);
            }
            if (dnsConfigMode == TDnsConfigMode.ipv4_6_combi)
            {
                servers.Add(ipv6_p);
                servers.Add(ipv6_s);
            }
            _configs.Add(ad, servers);
        }

        /// <summary>
        /// Returns the stored list instance, not a copy. Throws a plain Exception for an age with
        /// no row, such as FromYear99.
        /// </summary>
        public List<string> getDnsNameservers(
            Profile.Profile.AgeDefinition age
        )
        {
            if (_configs.ContainsKey(age))
            {
                return _configs[age];
            }
            throw new Exception("Definition not found");
        }

        /// <summary>
        /// True if any entry matches; an empty array gives false.
        /// </summary>
        public bool testIpIsSydaDorLeftover(string[] currentList)
        {
            foreach (string cur in currentList)
            {
                if (testIpIsSydaDorLeftover(cur))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only the argument is trimmed, and the comparison is an exact string match. For example,
        /// " x " matches a stored "x", but a stored " x" never matches.
        /// </summary>
        public bool testIpIsSydaDorLeftover(string current)
        {
            current = current.Trim();
            foreach (string ip in _fullNsList)
            {
                if (ip.Equals(current))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
