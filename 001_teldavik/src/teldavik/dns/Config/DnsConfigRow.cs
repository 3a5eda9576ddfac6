using System.Collections.Generic;

namespace teldavik.dns.Config
{
    /// <summary>
    /// One network interface, by its short name, and the DNS servers it had.
    /// </summary>
    public class DnsConfigRow
    {
        protected string _short;
        protected string _name;
        protected List<string> _dnsServers = new List<string>();

        public DnsConfigRow(string shortName, string name)
        {
            _short = shortName;
            _name = name;
        }

        public string Short => _short;

        public string Name => _name;

        public string[] DnsServers => _dnsServers.ToArray();

        public void addDnsServer(string[] servers)
        {
            _dnsServers.AddRange(servers);
        }
    }
}
