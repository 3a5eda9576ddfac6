/*
 * Windows implementation that finds IP-enabled adapters through WMI
 * Win32_NetworkAdapterConfiguration, reads their DNS lists, and writes new lists both through WMI
 * SetDNSServerSearchOrder and through netsh for IPv4 and IPv6. At construction it parses the
 * output of netsh "show interfaces" for both IP versions into a table from interface index to
 * netsh name. findActiveInterfaces then maps each adapter's WMI Description to its netsh name
 * through the shared InterfaceIndex, and setDnsNetsh needs that mapping to address the adapter.
 * getInstance builds the singleton and immediately snapshots the current DNS configuration. In
 * Client run mode, restore and age changes are sent as custom commands to a Windows service; in
 * other modes the base-class logic runs.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Text;
using teldavik.dns.Profile;

namespace teldavik.dns.Config
{
    public partial class DnsConfigManagerWin : DnsConfigManager
    {
        /// <summary>
        /// Maps InterfaceIndex to netsh interface name. The first name seen for an index is kept,
        /// and IPv4 output is parsed before IPv6.
        /// </summary>
        protected Dictionary<uint, string> _netsh_names = new Dictionary<uint, string>();
        /// <summary>
        /// Maps WMI Description to netsh name. It is filled by findActiveInterfaces only for
        /// adapters whose index appears in _netsh_names, and existing entries are never replaced.
        /// </summary>
        protected Dictionary<string, string> _wminames_netshnames = new Dictionary<string, string>();

        /// <summary>
        /// An unnamed mutex, so it serializes setDnsByNamedInterface across threads of this process
        /// only.
        /// </summary>
        private System.Threading.Mutex _changeMutex = new System.Threading.Mutex(false);

        /// <summary>
        /// Private, so instances come only from getInstance, which also takes the first snapshot.
        /// </summary>
        private DnsConfigManagerWin(RunMode runMode, Utils.Logger logger = null):
            base(runMode, logger)
        {
            load_netshnames();
        }

        protected void load_netshnames()
        {
            load_netshnames("ipv4");
            load_netshnames("ipv6");
        }

        /// <summary>
        /// Runs netsh without elevation so its output can be captured, and parses each data row
        /// into an index and a name.
        /// </summary>
        protected void load_netshnames(string ipVersion)
        {
            List<string> netsh_params = new List<string>();
            netsh_params.Add("interface");
            netsh_params.Add(ipVersion);
            netsh_params.Add("show");
            netsh_params.Add("interfaces");
            // runProcess returns captured output only when runElevated is false.
            string net_shOut = runProcess("netsh", netsh_params.ToArray(), false);
            List<string> ll = new List<string>();
            ll.AddRange(net_shOut.Split('\n'));
            char[] splitchars = { ' ' };
            // Drops the title, blank and dashed lines. Output with fewer than three lines makes
            // RemoveAt throw out of the constructor.
            ll.RemoveAt(0);
            ll.RemoveAt(0);
            ll.RemoveAt(0);
            // line 0 title
            // line 1 empty
            // line 2 -------
            // first colon -> interface id -> we need
            // last colon -> interface name -> we need
            // colon 4th colon -> interface state connected or disconnected
            // colon 2 + 3 are numbers
            foreach (string l in ll)
            {
                // 3  00000015               25  Bluetooth-Netzwerkverbindung
                string l1 = l.TrimEnd('\r').Trim(); // note spaces
                // Collapses runs of whitespace so that splitting on single spaces yields the
                // columns.
                l1 = System.Text.RegularExpressions.Regex.Replace(l1, @"\s+", " ",
                            System.Text.RegularExpressions.RegexOptions.Multiline);
                if (l1 .Length > 0)
                {
                    // Splitting into at most five fields keeps spaces inside the name. For
                    // example, "12 25 1500 connected Local Area Connection" gives index 12 and
                    // name "Local Area Connection". A non-empty row whose first field is not a
                    // number makes uint.Parse throw.
                    string[] lx = l1.Split(splitchars, 5);
                    uint num = uint.Parse(lx[0]);
                    if (!_netsh_names.ContainsKey(num))
                    {
                        _netsh_names.Add(num, lx[4]);
                    }
                }
            }

        }

        /// <summary>
        /// The first call fixes runMode and logger; later arguments are ignored.
        /// </summary>
        public static DnsConfigManager getInstance(RunMode runMode, Utils.Logger logger = null)
        {
            if (s_dnsConfigManager == null)
            {
                s_dnsConfigManager = new DnsConfigManagerWin(runMode, logger);
                s_dnsConfigManager.storeCurrentInterfaceConfiguration();
            }
            return s_dnsConfigManager;
        }


        /// <summary>
        /// Enumerates every adapter configuration and keeps the IP-enabled ones, collapsing
        /// duplicate Descriptions. It records netsh names on the way. Errors are swallowed, and
        /// _activeInterfaces is still replaced with whatever was collected before the failure,
        /// which may be nothing.
        /// </summary>
        protected internal override string[] findActiveInterfaces()
        {
            List<string> activeInterfaces = new List<string>();
            try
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
                        foreach (ManagementObject MO in MOC)
                        {
                            // IPEnabled is read through its string form, so a value that does not
                            // parse counts as not enabled.
                            string sIpEnabled = MO["IPEnabled"].ToString().ToLower();
                            bool ipIsEnabled = false;
                            bool.TryParse(sIpEnabled, out ipIsEnabled);
                            if (ipIsEnabled)
                            {
                                // save this:
                                // -----------
                                // ShortName, used by wmic adapter "tmiClientAdapter"
                                // Index, kind of local id for the adapter
                                // InterfaceIndex, kind of global id shared with netsh to
                                // identify the adapter
                                uint index = (uint)MO["Index"];
                                uint interfaceIndex = (uint)MO["InterfaceIndex"];
                                string name = MO["Description"].ToString();
                                if (_netsh_names.ContainsKey(interfaceIndex) && !_wminames_netshnames.ContainsKey(name))
                                {
                                    _wminames_netshnames.Add(name, _netsh_names[interfaceIndex]);
                                }
                                if (!activeInterfaces.Contains(name))
                                {
                                    activeInterfaces.Add(name);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // all kinds of errors
            }
            // The field is replaced, not merged, so interfaces that disappeared drop out.
            string[] aifs = activeInterfaces.ToArray();
            _activeInterfaces.Clear();
            _activeInterfaces.AddRange(aifs);
            return aifs;
        }

        /// <summary>
        /// Returns the IPAddress array of the first IP-enabled adapter whose Description equals
        /// ifname, or an empty array if none matches. If the property is null, the cast yields null
        /// and null is returned.
        /// </summary>
        internal override string[] getIpByNamedInterface(string ifname)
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
                    foreach (ManagementObject MO in MOC)
                    {
                        // we are only looking at active interfaces with an ip address
                        string sIpEnabled = MO["IPEnabled"].ToString().ToLower();
                        bool ipIsEnabled = false;
                        bool.TryParse(sIpEnabled, out ipIsEnabled);
                        if (ipIsEnabled && MO["Description"].ToString() == ifname)
                        {
                            try
                            {
                                return (string[])MO["IPAddress"];
                            }
                            catch (Exception innerEx)
                            {
                                ConsoleWriteLine(innerEx.Message);
                            }
                        }
                    }
                }
            }
            return new string[0];
        }

        /// <summary>
        /// Collects DNSServerSearchOrder from every matching IP-enabled adapter. When the property
        /// is null, AddRange throws, the exception is caught, and that adapter adds nothing, so an
        /// adapter with no servers gives an empty array.
        /// </summary>
        protected internal override string[] getDnsByNamedInterface(string ifname)
        {
            List<string> ns = new List<string>();
            using (
                   ManagementClass MC =
                       new ManagementClass("Win32_NetworkAdapterConfiguration")
               )
            {
                using (
                    ManagementObjectCollection MOC = MC.GetInstances()
                    )
                {
                    foreach (ManagementObject MO in MOC)
                    {
                        // we are only looking at active interfaces
                        string sIpEnabled = MO["IPEnabled"].ToString().ToLower();
                        bool ipIsEnabled = false;
                        bool.TryParse(sIpEnabled, out ipIsEnabled);
                        if (ipIsEnabled && MO["Description"].ToString() == ifname)
                        {
                            try
                            {
                                string[] nsns = (string[])MO["DNSServerSearchOrder"];
                                ns.AddRange(nsns);
                            }
                            catch (Exception innerEx)
                            {
                                ConsoleWriteLine(innerEx.Message);
                            }
                        }
                    }
                }
            }
            return ns.ToArray();
        }

        protected internal override string interfaceToName(string iname)
        {
            return iname;
        }

        /// <summary>
        /// In Client mode, sends the service these commands in order: BECLIENT, DISABLEMONITORING,
        /// then OVERRULEDNS for deinstall or RESTOREDNS otherwise, then BESERVICE. It then blocks
        /// until the service reports Running. Any failure is ignored.
        /// </summary>
        public override void restoreDefaultConfiguration(bool forceDhcpNone = false, bool deInstallProcedure = false)
        {
            if (_runMode == RunMode.Client)
            {
                // client
                try
                {
                    using (System.ServiceProcess.ServiceController sc = new System.ServiceProcess.ServiceController("jpds"))
                    {
                        sc.ExecuteCommand((int) teldavik.dns.Service.JpDnsService.Commands.BECLIENT);
                        sc.ExecuteCommand((int)teldavik.dns.Service.JpDnsService.Commands.DISABLEMONITORING);
                        if (deInstallProcedure)
                        {
                            sc.ExecuteCommand((int)teldavik.dns.Service.JpDnsService.Commands.OVERRULEDNS);
                        }
                        else
                        {
                            sc.ExecuteCommand((int)teldavik.dns.Service.JpDnsService.Commands.RESTOREDNS);
                        }
                        sc.ExecuteCommand((int)teldavik.dns.Service.JpDnsService.Commands.BESERVICE);
                        sc.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Running);
                    }
                }
                catch (Exception et)
                {
                }
            }
            else
            {
                base.restoreDefaultConfiguration(forceDhcpNone, deInstallProcedure);
            }
        }

        /// <summary>
        /// In Client mode, wraps an age-specific SETDNS command between the same mode commands as
        /// the restore. Any age other than the four listed, such as FromYear99, sends no set
        /// command.
        /// </summary>
        public override void setDnsForAge(Profile.Profile.AgeDefinition age, string defaultFolder
            , string premiumDnsSet, System.Diagnostics.EventLog log = null)
        {
            if (_runMode == RunMode.Client)
            {
                // client 
                try
                {
                    using (System.ServiceProcess.ServiceController sc = new System.ServiceProcess.ServiceController("jpds"))
                    {
                        sc.ExecuteCommand((int)teldavik.dns.Service.JpDnsService.Commands.BECLIENT);
                        sc.ExecuteCommand((int)teldavik.dns.Service.JpDnsService.Commands.DISABLEMONITORING);
                        switch (age)
                        {
                            case Profile.Profile.AgeDefinition.FromYear0:
                                sc.ExecuteCommand((int)teldavik.dns.Service.JpDnsService.Commands.SETDNS0);
                                break;
                            case Profile.Profile.AgeDefinition.FromYear6:
                                sc.ExecuteCommand((int)teldavik.dns.Service.JpDnsService.Commands.SETDNS6);
                                break;
                            case Profile.Profile.AgeDefinition.FromYear12:
                                sc.ExecuteCommand((int)teldavik.dns.Service.JpDnsService.Commands.SETDNS12);
                                break;
                            case Profile.Profile.AgeDefinition.FromYear16:
                                sc.ExecuteCommand((int)teldavik.dns.Service.JpDnsService.Commands.SETDNS16);
                                break;
                        }
                        sc.ExecuteCommand((int)teldavik.dns.Service.JpDnsService.Commands.BESERVICE);
                        sc.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Running);
                    }
                }
                catch (Exception et)
                {
                    ConsoleWriteLine(et.Message);
                    ConsoleWriteLine(et.StackTrace);
                }
            }
            else
            {
                base.setDnsForAge(age, defaultFolder, premiumDnsSet, log);
            }
        }

        /// <summary>
        /// Resets the interface to DHCP-supplied DNS through netsh, then adds each entry that
        /// parses as an IP address, in order. Null or unparsable entries are skipped, and an empty
        /// list leaves the DHCP setting. Adapters without a known netsh name are left untouched.
        /// </summary>
        protected void setDnsNetsh(string interf_name, string[] servers, bool ipv6 = true)
        {
            try
            {
                string shortName = "_not_existing_";

                if (_wminames_netshnames.ContainsKey(interf_name))
                    shortName = _wminames_netshnames[interf_name];
                if (shortName == "_not_existing_")
                    return;

                string cmd = "netsh";
                List<string> args = new List<string>();
                args.Add("interface");
                args.Add((ipv6 == true) ? "ipv6" : "ipv4");
                args.Add("set");
                args.Add("dnsservers");
                // Quoted because runProcess joins arguments with spaces and netsh names may
                // contain spaces.
                args.Add("\"" + shortName + "\"");
                args.Add("validate=no");
                args.Add("dhcp");
                runProcess(cmd, args.ToArray());
                if (servers.Length > 0)
                {
                    foreach (string server in servers)
                    {
                        System.Net.IPAddress address;
                        if (server == null || !System.Net.IPAddress.TryParse(server.Trim(), out address))
                        {
                            continue;
                        }
                        args.Clear();
                        args.Add("interface");
                        args.Add((ipv6 == true) ? "ipv6" : "ipv4");
                        args.Add("add");
                        args.Add("dnsservers");
                        args.Add("\"" + shortName + "\"");
                        args.Add("validate=no");
                        // IPAddress.ToString writes the parsed, trimmed form rather than the raw
                        // entry.
                        args.Add(address.ToString());
                        runProcess(cmd, args.ToArray());
                    }
                }
            }
            catch (Exception et)
            {
                // this is a workaround by situations
                // when using the WMI version
                // does not work
            }
        }

        /// <summary>
        /// Joins args with spaces without quoting. Elevated runs use the "runas" verb with no
        /// redirection and return an empty string. Non-elevated runs redirect output and return
        /// standard output plus a trailing newline.
        /// </summary>
        private string runProcess(string cmd, string[] args, bool runElevated = true)
        {
            string arguments = string.Join(" ", args);
            using (var process = new System.Diagnostics.Process())
            {
                if (runElevated)
                {
                    process.StartInfo.Verb = "runas"; // elevated
                }
                process.StartInfo.FileName = cmd;
                process.StartInfo.Arguments = arguments;
                if (!runElevated)
                {
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.RedirectStandardError = true;
                    process.StartInfo.RedirectStandardOutput = true;
                }
                process.StartInfo.CreateNoWindow = true;
                process.Start();
                StringBuilder sb = new StringBuilder();
                if (!runElevated)
                {
                    // Reading standard output to the end before WaitForExit keeps the child from
                    // blocking on a full output pipe.
                    sb.AppendLine(process.StandardOutput.ReadToEnd());
                }
                process.WaitForExit();
                return sb.ToString();
            }
        }

        /// <summary>
        /// Entries containing ':' go to the IPv6 list and the rest to IPv4. WMI receives only the
        /// IPv4 list, then netsh writes both families. Every IP-enabled adapter with a matching
        /// Description is updated, and per-adapter failures are swallowed.
        /// </summary>
        protected internal override void setDnsByNamedInterface(string ifname, string[] ns_servers, int age = -1)
        {
            _changeMutex.WaitOne();
            try
            {
                List<string> ipv4 = new List<string>();
                List<string> ipv6 = new List<string>();
                foreach (string server in ns_servers)
                {
                    // A null entry throws here, outside the inner try; the finally block still
                    // releases the mutex.
                    if (server.Contains(":"))
                    {
                        ipv6.Add(server);
                    }
                    else
                    {
                        ipv4.Add(server);
                    }
                }
                using (
                           ManagementClass MC =
                               new ManagementClass("Win32_NetworkAdapterConfiguration")
                       )
                {
                    using (
                        ManagementObjectCollection MOC = MC.GetInstances()
                        )
                    {
                        foreach (ManagementObject MO in MOC)
                        {
                            // we are only looking at active interfaces
                            string sIpEnabled = MO["IPEnabled"].ToString().ToLower();
                            bool ipIsEnabled = false;
                            bool.TryParse(sIpEnabled, out ipIsEnabled);
                            if (ipIsEnabled)
                            {
                                // looking for named name adapter only
                                try
                                {
                                    if (MO["Description"].ToString().Equals(ifname))
                                    {
                                        // found it
                                        ManagementBaseObject newDns = MO.GetMethodParameters("SetDNSServerSearchOrder");
                                        if (ipv4.Count > 0)
                                        {
                                            newDns["DNSServerSearchOrder"] = ipv4.ToArray();
                                        }
                                        else
                                        {
                                            // MS documentation told us to inject
                                            // null, but in fact they have to do it
                                            // their self, before we got a warning
                                            newDns["DNSServerSearchOrder"] = null;
                                        }
                                        MO.InvokeMethod("SetDNSServerSearchOrder", newDns, null);
                                        // IPv4 goes through netsh as well, after the WMI call,
                                        // with ipv6 set to false.
                                        setDnsNetsh(ifname, ipv4.ToArray(), false);
                                        setDnsNetsh(ifname, ipv6.ToArray(), true);
                                    }
                                }
                                catch (Exception innerEx)
                                {
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                // Released in finally so an exception cannot leave the mutex held for later
                // callers.
                _changeMutex.ReleaseMutex();
            }
        }

    }
}
