/*
 * Applies DNS servers to Windows network adapters through WMI's Win32_NetworkAdapterConfiguration
 * and netsh, identifying each adapter by its WMI Description. On construction it reads netsh's
 * IPv4 and IPv6 interface tables. findActiveInterfaces then links each adapter Description to its
 * netsh name by interface index, and setDnsNetsh needs that link before it can act.
 * setDnsByNamedInterface writes the IPv4 list through WMI, then resets and rebuilds both address
 * families through netsh, one call at a time under a mutex. In Client mode the public set and
 * restore operations go to a Windows service as control commands, and only Service mode runs the
 * shared logic in this process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.ServiceProcess;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using teldavik.dns.Service;
using teldavik.dns.Utils;
using System.Management;



namespace teldavik.dns.Config
{
    public class DnsConfigManagerWin : DnsConfigManager
    {
        /// <summary>
        /// Held for all of setDnsByNamedInterface so that adapter changes from different threads do
        /// not interleave. A Mutex must be released by the thread that acquired it, which the
        /// finally block does.
        /// </summary>
        private Mutex _changeMutex = new Mutex();
        /// <summary>
        /// netsh interface index mapped to netsh interface name, filled once in the constructor.
        /// </summary>
        protected Dictionary<UInt32, String> _netsh_names;
        /// <summary>
        /// WMI adapter Description mapped to netsh interface name, grown by each
        /// findActiveInterfaces call; setDnsNetsh skips adapters missing here.
        /// </summary>
        protected Dictionary<String, String> _wminames_netshnames;


        /// <summary>
        /// Private, so instances come only from getInstance; the netsh table is loaded before
        /// getInstance takes the snapshot.
        /// </summary>
        private DnsConfigManagerWin(DnsConfigManager.RunMode runMode, Logger logger = null) : base(runMode, logger)
        {
           
            _netsh_names = new Dictionary<uint, string>();
            _wminames_netshnames = new Dictionary<string, string>();
            load_netshnames();

        }


        protected void load_netshnames()
        {
            // IPv4 is read first, so when both tables list an index, the IPv4 name is kept.
            load_netshnames("ipv4");
            load_netshnames("ipv6");
        }

        protected void load_netshnames(string ipVersion)
        {
            var command_args = new List<string>();
            command_args.Add("interface");
            command_args.Add(ipVersion);
            command_args.Add("show");
            command_args.Add("interfaces");

            // Runs without elevation, because only then is standard output captured and returned.
            var retval = runProcess("netsh", command_args.ToArray(), false);

            var retval_arr = new List<String>();
            retval_arr.AddRange(retval.Split('\n'));
            var splitArgs = new char[] { ' ' };
            //remove the first 3 rows because they're headers

            retval_arr.RemoveAt(0);
            retval_arr.RemoveAt(0);
            retval_arr.RemoveAt(0);
            // Output with fewer than three lines would already have thrown at the removals above.
            foreach (var line in retval_arr)
            {
                string trimline = line.TrimEnd('\r').Trim();
                // Collapsing whitespace runs lets a single space separate the columns.
                trimline = System.Text.RegularExpressions.Regex.Replace(trimline, @"\s+", " ", RegexOptions.Multiline);
                if (trimline.Length>0)
                {
                    // Splits into at most five fields: the index, three more columns, and the rest
                    // of the line as the name, so names with spaces stay whole. For example, '12
                    // 25 1500 connected Local Area Connection' gives index 12 and name 'Local Area
                    // Connection'.
                    String[] items = trimline.Split(splitArgs, 5);
                    // A first field that is not a number throws, and the exception leaves the
                    // constructor.
                    UInt32 idx = UInt32.Parse(items[0]);
                    if (!_netsh_names.ContainsKey(idx))
                    {
                        _netsh_names.Add(idx, items[4]);
                    }
                }
            }
        }

		/// <summary>
		/// Later calls return the first instance whatever runMode and logger they pass.
		/// </summary>
		public static DnsConfigManager getInstance(DnsConfigManager.RunMode runMode, Logger logger = null)
		{
			if (DnsConfigManager.s_dnsConfigManager == null)
			{
				DnsConfigManager.s_dnsConfigManager = new DnsConfigManagerWin(runMode, logger);
				// The snapshot of current servers is taken once, right after creation, before any
				// change can be made through this instance.
				DnsConfigManager.s_dnsConfigManager.storeCurrentInterfaceConfiguration();
			}
			return DnsConfigManager.s_dnsConfigManager;
		}


        protected internal override string[] findActiveInterfaces()
        {

            List<String> active_interfaces = new List<string>();
            try
            {
                using (ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration"))
                using (ManagementObjectCollection moc = mc.GetInstances())
                {
                    foreach (ManagementObject mo in moc)
                    {

                        // Only adapters with IP enabled are considered; the flag goes through its
                        // text form, and anything that does not parse as a boolean counts as
                        // disabled.
                        string ip_enabled_str = mo["IPEnabled"].ToString().ToLower();
                        bool ip_enabled = false;
                        bool.TryParse(ip_enabled_str, out ip_enabled);
                        if (ip_enabled)
                        {
                            UInt32 if_mgmt_idx = (UInt32)mo["Index"];
                            // InterfaceIndex, not Index, is the number looked up in the netsh
                            // table.
                            UInt32 if_ip_idx = (UInt32)mo["InterfaceIndex"];
                            var desc = mo["Description"].ToString();
                            //maintain a netsh mapping table
                            if (_netsh_names.ContainsKey(if_ip_idx))
                            {
                                //enrich the windows network/management interface DB
                                if (!_wminames_netshnames.ContainsKey(desc))
                                {
                                    // The first netsh name recorded for a Description is kept for
                                    // the rest of the run.
                                    _wminames_netshnames.Add(desc, _netsh_names[if_ip_idx]);
                                }
                            }
                            // Adapters that share a Description appear only once.
                            if (!active_interfaces.Contains(desc))
                            {
                                active_interfaces.Add(desc);
                            }
                        }


                    }
                }
            }
            catch (Exception)
            {
            }
            // If WMI fails partway, the names gathered so far still replace the active list.
            var retval = active_interfaces.ToArray();

            _activeInterfaces.Clear();
            _activeInterfaces.AddRange(retval);
            return retval;
        }

        /// <summary>
        /// Returns the IPAddress value of the first IP-enabled adapter whose Description equals
        /// ifname, or an empty array when none matches. A null property comes back as null, and a
        /// failed cast moves on to the next adapter.
        /// </summary>
        internal override string[] getIpByNamedInterface(string ifname)
        {


            using (ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration"))
            using (ManagementObjectCollection moc = mc.GetInstances())
            {
                foreach (ManagementObject mo in moc)
                {

                    string ip_enabled_str = mo["IPEnabled"].ToString().ToLower();
                    bool ip_enabled = false;
                    bool.TryParse(ip_enabled_str, out ip_enabled);
                    if (ip_enabled)
                    {
                        string mo_desc = mo["Description"].ToString();
                        if (mo_desc == ifname)
                        {

                            try
                            {
                                var ipAdr = (string[])mo["IPAddress"];
                                return ipAdr;
                                
                            }
                            catch (Exception ex)
                            {
                                ConsoleWriteLine(ex.Message);
                            }

                        }

                    }


                }
            }

            return new string[0];

        }


        /// <summary>
        /// Appends the DNSServerSearchOrder of every IP-enabled adapter whose Description equals
        /// ifname, so two adapters with the same Description contribute both lists.
        /// </summary>
        protected internal override string[] getDnsByNamedInterface(string ifname)
        {
            var servers = new List<string>();

            using (ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration"))
            using (ManagementObjectCollection moc = mc.GetInstances())
            {
                foreach (ManagementObject mo in moc)
                {

                    string ip_enabled_str = mo["IPEnabled"].ToString().ToLower();
                    bool ip_enabled = false;
                    bool.TryParse(ip_enabled_str, out ip_enabled);
                    if (ip_enabled)
                    {
                        string mo_desc = mo["Description"].ToString();
                        if (mo_desc == ifname)
                        {

                            try
                            {
                                // Throws when the property is null, as for an adapter with no DNS
                                // servers; the catch then skips that adapter, so the result can be
                                // empty.
                                mo["DNSServerSearchOrder"].ToString();
                                var ns_servers = (string[])mo["DNSServerSearchOrder"];
                                servers.AddRange(ns_servers);
                            }
                            catch (Exception ex)
                            {
                                ConsoleWriteLine(ex.Message);
                            }

                        }

                    }


                }
            }

            return servers.ToArray();


        }



        /// <summary>
        /// Names are used unchanged on Windows.
        /// </summary>
        protected internal override string interfaceToName(string iname)
        {

            return iname;
        }




        public override void restoreDefaultConfiguration(bool forceDhcpNone = false)
        {
            if (_runMode == RunMode.Client)
            {
                try
                {
                    // Sends BECLIENT, DISABLEMONITORING, RESTOREDNS and BESERVICE in that order,
                    // then waits for Running. forceDhcpNone plays no part here, and any failure,
                    // such as the service not being installed, is ignored.
                    using (ServiceController sc = new ServiceController("jpds"))
                    {
                        sc.ExecuteCommand((int)JpDnsService.Commands.BECLIENT);
                        sc.ExecuteCommand((int)JpDnsService.Commands.DISABLEMONITORING);
                        sc.ExecuteCommand((int)JpDnsService.Commands.RESTOREDNS);
                        sc.ExecuteCommand((int)JpDnsService.Commands.BESERVICE);
                        sc.WaitForStatus(ServiceControllerStatus.Running);
                    }
                }
                catch (Exception)
                {
                }
            }
            else
            {
                base.restoreDefaultConfiguration(forceDhcpNone);
            }
        }        

        public override void setDnsForAge(Profile.Profile.AgeDefinition age, string defaultFolder, EventLog log = null)
        {
            if (_runMode == RunMode.Client)
            {
                try
                {
                    using (ServiceController sc = new ServiceController("jpds"))
                    {
                        sc.ExecuteCommand((int)JpDnsService.Commands.BECLIENT);
                        sc.ExecuteCommand((int)JpDnsService.Commands.DISABLEMONITORING);

                        // Only ages 0, 6, 12 and 16 have a command. Any other age, FromYear99
                        // among them, sends the surrounding commands but no DNS change.
                        switch (age)
                        {

                            case Profile.Profile.AgeDefinition.FromYear0:
                                sc.ExecuteCommand((int)JpDnsService.Commands.SETDNS0);
                                break;
                            case Profile.Profile.AgeDefinition.FromYear6:
                                sc.ExecuteCommand((int)JpDnsService.Commands.SETDNS6);
                                break;
                            case Profile.Profile.AgeDefinition.FromYear12:
                                sc.ExecuteCommand((int)JpDnsService.Commands.SETDNS12);
                                break;
                            case Profile.Profile.AgeDefinition.FromYear16:
                                sc.ExecuteCommand((int)JpDnsService.Commands.SETDNS16);
                                break;
                            default:
                                break;
                            
                        }                        
                        sc.ExecuteCommand((int)JpDnsService.Commands.BESERVICE);
                        sc.WaitForStatus(ServiceControllerStatus.Running);
                    }
                }
                catch (Exception ex)
                {
                    ConsoleWriteLine(ex.Message);

                    ConsoleWriteLine(ex.StackTrace);

                }
            }
            else
            {
                // Service mode applies the servers to the adapters directly through the shared
                // logic.
                base.setDnsForAge(age, defaultFolder, log);
            }
        }




        /// <summary>
        /// Configures one address family through netsh for the adapter with the given WMI
        /// Description; all failures are swallowed.
        /// </summary>
        protected void setDnsNetsh(string interf_name,string[] servers, bool ipv6 = true)
        {
            try
            {
                string interf_name_short = "_not_existing_";
                // Adapters whose Description was never mapped to a netsh name are left untouched.
                if (_wminames_netshnames.ContainsKey(interf_name))
                {
                    interf_name_short= _wminames_netshnames[interf_name];
                }
                if (interf_name_short == "_not_existing_")
                {
                    return;
                }
                // Quotes are stripped because the name is wrapped in quotes below and the
                // arguments are joined into one command line.
                interf_name_short = interf_name_short.Replace("\"", "");
                //netsh interface ipv6 set dnsservers "LAN-Verbindung" validate=no 100::beef
                var executable = "netsh";
                var args = new List<string>();
                args.Add("interface");
                if (ipv6)
                {
                    args.Add("ipv6");
                }
                else
                {
                    args.Add("ipv4");
                }
                args.Add("set");
                args.Add("dnsservers");
                args.Add("\"" + interf_name_short + "\"");
                args.Add("validate=no");
                // Each call first puts the family back on DHCP-supplied servers. An empty list
                // leaves it there, and a non-empty one replaces the previous servers instead of
                // adding to them.
                args.Add("dhcp");
                runProcess(executable, args.ToArray());
                if (servers.Length > 0)
                {
                    foreach (string s in servers)
                    {
                        IPAddress parsed;
                        // Null entries and text that is not an IP address are skipped; the parsed
                        // address is passed in its normalized text form.
                        if (s == null || !IPAddress.TryParse(s.Trim(), out parsed))
                        {
                            continue;
                        }
                        args.Clear();
                        args.Add("interface");
                        if (ipv6)
                        {
                            args.Add("ipv6");
                        }
                        else
                        {
                            args.Add("ipv4");
                        }
                        args.Add("add");
                        args.Add("dnsservers");
                        args.Add("\"" + interf_name_short + "\"");
                        args.Add("validate=no");
                        args.Add(parsed.ToString());
                        runProcess(executable, args.ToArray());
                    }

                }
            }
            catch (Exception)
            {
            }
            
        }

        /// <summary>
        /// Starts the command and waits for it to end. Elevated runs return an empty string;
        /// otherwise the standard output is returned with a line break appended.
        /// </summary>
        string runProcess(string cmd, string[] args, bool runElevated = true)
        {
            // Arguments are joined with single spaces, so any quoting is up to the caller.
            var argument = string.Join(" ", args);


            using (var proc = new Process())
            {
                if (runElevated)
                {
                    proc.StartInfo.Verb = "runas";
                }

                proc.StartInfo.FileName = cmd;
                proc.StartInfo.Arguments = argument;
                if (!runElevated)
                {
                    proc.StartInfo.UseShellExecute = false;
                    proc.StartInfo.RedirectStandardError = true;
                    proc.StartInfo.RedirectStandardOutput = true;

                }
                proc.StartInfo.CreateNoWindow = true;
                proc.Start();

                var stdOut = new StringBuilder();
                if (!runElevated)
                {
                    // Reading to the end before WaitForExit keeps the child from blocking on a
                    // full output pipe.
                    stdOut.AppendLine(proc.StandardOutput.ReadToEnd()); // <-- Read standard output
                }

                proc.WaitForExit();

                var retval = stdOut.ToString();
                return retval;
            }
        }

        protected internal override void setDnsByNamedInterface(string ifname, string[] ns_servers, int age = -1)
        {
            _changeMutex.WaitOne();
            try
            {
                var ipv4 = new List<String>();
                var ipv6 = new List<String>();
                foreach (var item in ns_servers)
                {
                    if (item.Contains(":"))
                    {
                        ipv6.Add(item);
                    }
                    else
                    {
                        ipv4.Add(item);
                    }
                }

                using (ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration"))
                using (ManagementObjectCollection moc = mc.GetInstances())
                {
                    foreach (ManagementObject mo in moc)
                    {

                        string ip_enabled_str = mo["IPEnabled"].ToString().ToLower();
                        bool ip_enabled = false;
                        bool.TryParse(ip_enabled_str, out ip_enabled);
                        if (ip_enabled)
                        {
                            // A failure on one adapter is swallowed and the loop goes on to the
                            // next one.
                            try
                            {
                                mo["Description"].ToString();
                                if (mo["Description"].ToString().Equals(ifname))
                                {
                                    // WMI receives only the IPv4 list, or null when there is none.
                                    ManagementBaseObject newDNS = mo.GetMethodParameters("SetDNSServerSearchOrder");
                                    if (ipv4.Count > 0)
                                    {
                                        newDNS["DNSServerSearchOrder"] = ipv4.ToArray();
                                    }
                                    else
                                    {
                                        newDNS["DNSServerSearchOrder"] = null;
                                    }
                                    ManagementBaseObject setDNS = mo.InvokeMethod("SetDNSServerSearchOrder", newDNS, null);

                                    // After WMI, netsh resets and reapplies both families, so an
                                    // empty IPv6 list returns that family to DHCP servers.
                                    setDnsNetsh(ifname, ipv4.ToArray(), false);
                                    setDnsNetsh(ifname, ipv6.ToArray(), true);
                                }

                            }
                            catch (Exception)
                            {
                            }

                        }


                    }
                }
            }
            finally
            {
                _changeMutex.ReleaseMutex();
            }
        }



        /// <summary>
        /// Whenever it returns, the result equals the argument: a match returns the same
        /// Description, and no match returns the input.
        /// </summary>
        protected string getShortName(string longInterfaceName)
        {
            using (ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration"))
            using (ManagementObjectCollection moc = mc.GetInstances())
            {
                foreach (ManagementObject mo in moc)
                {

                    string ip_enabled_str = mo["IPEnabled"].ToString().ToLower();
                    bool ip_enabled = false;
                    bool.TryParse(ip_enabled_str, out ip_enabled);
                    if (ip_enabled)
                    {
                        string mo_desc = mo["Description"].ToString();
                        if (mo_desc == longInterfaceName)
                        {
                            return mo["Description"].ToString();
                        }

                    }


                }
            }

            return longInterfaceName;

        }

        /// <summary>
        /// Returns the InterfaceIndex of the first IP-enabled adapter with this Description, or 0
        /// when none matches.
        /// </summary>
        protected UInt32 getIntefaceIndex(string longInterfaceName)
        {

            using (ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration"))
            using (ManagementObjectCollection moc = mc.GetInstances())
            {
                foreach (ManagementObject mo in moc)
                {
                    string ip_enabled_str = mo["IPEnabled"].ToString().ToLower();
                    bool ip_enabled = false;
                    bool.TryParse(ip_enabled_str, out ip_enabled);
                    if (ip_enabled)
                    {
                        string mo_desc = mo["Description"].ToString();
                        if (mo_desc == longInterfaceName)
                        {
                            return (UInt32)mo["InterfaceIndex"];
                        }
                    }
                }
            }

            return 0;

        }

        
        /// <summary>
        /// Rows are keyed by getShortName's result, which equals the Description.
        /// </summary>
        protected internal override Dictionary<String,DnsConfigRow> listInterfaces(bool addDnsConfig = false)
		{
            Dictionary<String,DnsConfigRow> retval = new Dictionary<string,DnsConfigRow>();
            try
            {
                var active_interfaces = findActiveInterfaces();
                foreach (var iface in active_interfaces)
                {
                    var iface_short = getShortName(iface);
                    var row = new DnsConfigRow(iface_short, iface);
                    if (addDnsConfig)
                    {
                        row.addDnsServer(getDnsByNamedInterface(iface_short));
                    }
                    retval.Add(iface_short, row);
                }
            }
            catch (Exception)
            {
                // Any failure, including a failed DNS read or a repeated key, is reported as this
                // single exception type.
                throw new NetworkUnavaliableException();
            }
			
			return retval;
		}

	}
}
