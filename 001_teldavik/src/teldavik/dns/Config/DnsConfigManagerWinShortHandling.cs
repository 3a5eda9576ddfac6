/*
 * WMI lookups that resolve an adapter Description to the matching IP-enabled adapter's name or
 * InterfaceIndex. Also the Windows listInterfaces, which builds one DnsConfigRow per active
 * interface, keyed by the resolved name and optionally filled with its current DNS servers.
 */
using System;
using System.Collections.Generic;
using teldavik.dns.Profile;
using System.Management;

namespace teldavik.dns.Config
{
    public partial class DnsConfigManagerWin : DnsConfigManager
    {
        /// <summary>
        /// A match returns its Description, which equals the input, and no match returns the input.
        /// So the result always equals longInterfaceName unless the WMI query throws.
        /// </summary>
        protected string getShortName(string longInterfaceName)
        {
            using (
                    ManagementClass MC =
                        new ManagementClass("Win32_NetworkAdapterConfiguration")
                )
            {
                using (
                    ManagementObjectCollection MOC = MC.GetInstances()
                    )
                {
                    foreach (ManagementBaseObject MO in MOC)
                    {
                        // we are only looking at active interfaces
                        string sIpEnabled = MO["IPEnabled"].ToString().ToLower();
                        bool ipIsEnabled = false;
                        bool.TryParse(sIpEnabled, out ipIsEnabled);
                        if (ipIsEnabled && MO["Description"].ToString() == longInterfaceName)
                        {
                            return MO["Description"].ToString(); // must be tai
                        }
                    }
                }
            }
            return longInterfaceName;
        }

        /// <summary>
        /// Returns the InterfaceIndex of the first matching IP-enabled adapter, or 0 when none
        /// matches.
        /// </summary>
        protected uint getIntefaceIndex(string longInterfaceName)
        {
            using (
                ManagementClass MC =
                    new ManagementClass("Win32_NetworkAdapterConfiguration")
            )
            {
                using (
                    ManagementObjectCollection MOC = MC.GetInstances()
                    )
                {
                    foreach (ManagementBaseObject MO in MOC)
                    {
                        string sIpEnabled = MO["IPEnabled"].ToString().ToLower();
                        bool ipIsEnabled = false;
                        bool.TryParse(sIpEnabled, out ipIsEnabled);
                        if (ipIsEnabled && MO["Description"].ToString() == longInterfaceName)
                        {
                            return (uint)MO["InterfaceIndex"]; // must be tai
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Any exception, including a duplicate key, becomes NetworkUnavaliableException. Because
        /// findActiveInterfaces swallows its own errors, an unreadable WMI gives an empty
        /// dictionary rather than an exception.
        /// </summary>
        protected internal override Dictionary<string, DnsConfigRow> listInterfaces(bool addDnsConfig = false)
        {
            Dictionary<string, DnsConfigRow> ret = new Dictionary<string, DnsConfigRow>();
            try
            {
                string[] ai = findActiveInterfaces();
                foreach (string name in ai)
                {
                    string tainame = getShortName(name);
                    DnsConfigRow row = new DnsConfigRow(tainame, name);
                    if (addDnsConfig)
                    {
                        // With addDnsConfig, each row also carries the servers currently set on
                        // that interface.
                        row.addDnsServer(getDnsByNamedInterface(tainame));
                    }
                    ret.Add(tainame, row);
                }
            }
            catch (Exception e)
            {
                throw new NetworkUnavaliableException();
            }
            return ret;
        }

    }
}
