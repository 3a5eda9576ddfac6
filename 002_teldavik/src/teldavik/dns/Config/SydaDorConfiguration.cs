/*
 * Loads the DNS server addresses for each age level from a JSON configuration. It answers which
 * servers to use for an age and whether an address belongs to any of them. The constructor first
 * detects which IP families the host has, then loads the file. That detection decides whether each
 * age's list holds IPv4, IPv6 or both, while every non-blank address goes into a flat list used
 * for membership tests. A registry value picks which named server set is read from each JSON
 * entry, and one instance is shared through getInstance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Json;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using teldavik.dns.Profile;

using Microsoft.Win32;


namespace teldavik.dns.Config
{
    // Classes for reading from file and combining with Age definitions
    public class SydaDorConfiguration 
    {
        /// <summary>
        /// Chosen from a registry value by dnsSet; ToJsonArrayName maps each member to a JSON
        /// property name.
        /// </summary>
        public enum DnsSet
        {
            PublicSet,
            PublicSet1,
            PremiumSet,
            PremiumSet1,
            PremiumSet2,
            PremiumSet3
        }
        protected static SydaDorConfiguration s_sydaDorConfiguration;

        /// <summary>
        /// Used only by loadFromFile: as a folder on Unix and macOS, and as a resource-name prefix
        /// on Windows.
        /// </summary>
        protected String _defaultFolder;
        public enum TDnsConfigMode
        {
            ipv4_only,
            ipv6_only,
            ipv4_6_combi
        }

        /// <summary>
        /// Age level mapped to its ordered server list, rebuilt by each loadFromFile.
        /// </summary>
        protected Dictionary<teldavik.dns.Profile.Profile.AgeDefinition, List<string>> _configs;
        /// <summary>
        /// Every non-blank address from every entry and family, so leftover checks match servers of
        /// any age.
        /// </summary>
        protected List<String> _fullNsList;
        protected TDnsConfigMode _dnsConfigMode;

        /// <summary>
        /// The family mode is detected before loadFromFile because AddDnsConfig uses it to build
        /// each age's list.
        /// </summary>
        protected SydaDorConfiguration(String defaultFolder = "")
        {

            _fullNsList = new List<string>();
            _defaultFolder = defaultFolder;
            _dnsConfigMode = AutoDetectIPs();
            _configs = new Dictionary<Profile.Profile.AgeDefinition, List<string>>();
            loadFromFile();
        }

        /// <summary>
        /// Later calls return the first instance; their folder argument has no effect.
        /// </summary>
        public static SydaDorConfiguration getInstance(String defaultFolder)
        {
			if (s_sydaDorConfiguration == null)
			{
                s_sydaDorConfiguration = new SydaDorConfiguration(defaultFolder);
			}
            return s_sydaDorConfiguration;
        
        }

		public TDnsConfigMode AutoDetectIPs()
		{
            try
            {
                // The addresses come from resolving the host's own name, so they reflect what that
                // lookup returns.
                IPAddress[] LocalIP = Dns.GetHostAddresses(Dns.GetHostName());
                bool ipv4 = false;
                bool ipv6 = false;
                foreach (IPAddress Adress in LocalIP)
                {
                    if (Adress.AddressFamily == AddressFamily.InterNetwork && !ipv4)
                    {
                        ipv4 = true;
                    }
                    if (Adress.AddressFamily == AddressFamily.InterNetworkV6 && !ipv6)
                    {
                        ipv6 = true;
                    }
                }

                if (ipv4 && ipv6)
                {
                    return TDnsConfigMode.ipv4_6_combi;
                }
                if (ipv4)
                {
                    return TDnsConfigMode.ipv4_only;
                }
                if (ipv6)
                {
                    return TDnsConfigMode.ipv6_only;
                }
                //this shouldn't happen, no network at all
                return TDnsConfigMode.ipv4_only;
            }
            catch (Exception)
            {

                // A failed lookup also falls back to IPv4 only.
                return TDnsConfigMode.ipv4_only;
            }
		}

        protected DnsSet dnsSet
        {
            get
            {
                // A missing key, a missing value or any unmatched text all give PublicSet.
                using (var regkey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\TeldaVik\SydaDor"))
                {
                    if (regkey != null)
                    {

                        try
                        {
                            // A missing value reads as 'public', which no branch below matches, so
                            // it gives PublicSet.
                            var dnsSet = regkey.GetValue("dnsset", "public").ToString();
                            if (dnsSet == "premium")
                            {
                                return DnsSet.PremiumSet;
                            }
                            if (dnsSet == "premium1")
                            {
                                return DnsSet.PremiumSet1;
                            }
                            if (dnsSet == "premium2")
                            {
                                return DnsSet.PremiumSet2;
                            }
                            if (dnsSet == "premium3")
                            {
                                return DnsSet.PremiumSet3;
                            }
                            if (dnsSet == "public1")
                            {
                                return DnsSet.PublicSet1;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                return DnsSet.PublicSet;
            }
        }        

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
        public String loadFromFile(String filename = "__default__")
        {
            // _configs is cleared but _fullNsList is not, so a reload appends its addresses again;
            // repeats do not change the membership tests.
            _configs.Clear();
            var content = "";
            var dnsSet = this.dnsSet;

            // filename applies only on Unix and macOS; Windows always reads the embedded resource.
            if (Environment.OSVersion.Platform == PlatformID.MacOSX || Environment.OSVersion.Platform == PlatformID.Unix)
            {
                if (filename == "__default__")
                {
                    filename = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, _defaultFolder, "dnsconfig.json");
                }
                content = File.ReadAllText(filename);
            }
            else
            {
                // A missing resource gives a null stream, and the reader's constructor throws on
                // it.
                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(_defaultFolder + ".dnsconfig.json"))
                using (StreamReader reader = new StreamReader(stream))
                {
                    content = reader.ReadToEnd();
                }
            }
            // Expects an object with a 'data' array. Each entry holds 'age' and, per set, an
            // object with pri4, sec4, pri6 and sec6; other shapes throw on a cast or a missing
            // key.
            var obj = (JsonObject)JsonValue.Parse(content);
            var jsArr = (JsonArray)obj["data"];

            var jsonArrayName = ToJsonArrayName(dnsSet);
            foreach (JsonObject item in jsArr)
            {
                // An entry without the chosen set falls back to its 'dns' object.
                JsonObject itmip = item.ContainsKey(jsonArrayName) ? (JsonObject)item[jsonArrayName] : null;
                if (itmip == null)
                {
                    itmip = (JsonObject)item["dns"];
                }
                // ToString on a JSON string value includes its quotes, which Trim removes; the
                // text "6" becomes 6.
                AddDnsConfig(item["age"].ToString().Trim('"'),
                    _dnsConfigMode,
                    itmip["pri4"].ToString().Trim('"'),
                    itmip["sec4"].ToString().Trim('"'),
                    itmip["pri6"].ToString().Trim('"'),
                    itmip["sec6"].ToString().Trim('"')
                    );
            }

            // Returns the raw text that was read, not the parsed result.
            return content;
        }

        private void AddNsToFullList(string ip)
        {
            if (ip.Trim() != "")
            {
                _fullNsList.Add(ip);
            }
        }

        protected void AddDnsConfig(string age, TDnsConfigMode dnsConfigMode, String ipv4_p, string ipv4_s, String ipv6_p, String ipv6_s)
        {
            // All four addresses enter the full list whatever the family mode, so a leftover check
            // catches either family.
            AddNsToFullList(ipv4_p);
            AddNsToFullList(ipv4_s);
            AddNsToFullList(ipv6_p);
            AddNsToFullList(ipv6_s);

            // An age string other than 0, 6, 12 or 16 is stored as FromYear0. A second entry for
            // the same age makes Dictionary.Add throw, which ends the load.
            var age_t = Profile.Profile.AgeDefinition.FromYear0;
            if (age == "0")
            {
                age_t = Profile.Profile.AgeDefinition.FromYear0;
            }
            else if (age == "6")
            {
                age_t = Profile.Profile.AgeDefinition.FromYear6;
            }
            else if (age == "12")
            {
                age_t = Profile.Profile.AgeDefinition.FromYear12;
            }
            else if (age == "16")
            {
                age_t = Profile.Profile.AgeDefinition.FromYear16;
            }
            var item = new List<string>();
            // In combined mode the list is [pri4, sec4, pri6, sec6]; blank addresses stay in it,
            // unlike in _fullNsList.
            if (dnsConfigMode == TDnsConfigMode.ipv4_only || dnsConfigMode == TDnsConfigMode.ipv4_6_combi)
            {
                item.Add(ipv4_p);
                item.Add(ipv4_s);
            }
            if (dnsConfigMode == TDnsConfigMode.ipv6_only)
            {
                item.Add(ipv6_p);
                item.Add(ipv6_s);
            }
            if (dnsConfigMode == TDnsConfigMode.ipv4_6_combi)
            {
                item.Add(ipv6_p);
                item.Add(ipv6_s);
            }
            _configs.Add(age_t, item);
        }

        /// <summary>
        /// Returns the stored list itself, so a caller's changes alter the configuration. An age
        /// absent from the file, such as FromYear99, throws.
        /// </summary>
        public List<string> getDnsNameservers(teldavik.dns.Profile.Profile.AgeDefinition age)
        {
            if (_configs.ContainsKey(age))
                return _configs[age];
            throw new Exception("Definition not found");
        }

        /// <summary>
        /// True at the first address that matches; an empty array gives false.
        /// </summary>
        public bool testIpIsSydaDorLeftover(String[] currentList)
        {
            foreach (var item in currentList)
            {
                if (testIpIsSydaDorLeftover(item))
                {
                    return true;
                }
            }
            return false;
        }

        public bool testIpIsSydaDorLeftover(String current)
        {
            // Only surrounding whitespace is ignored. The comparison is exact text, so the same
            // IPv6 address written another way does not match.
            current = current.Trim();
            foreach (var item in _fullNsList)
            {
                if (item.Equals(current))
                {
                    return true;
                }
            }
            return false;
        }



    }
}
