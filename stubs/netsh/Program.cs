// Stand-in for Windows' netsh on machines without Windows. Knows the commands the programs run:
//   netsh interface ipv4|ipv6 show interfaces
//   netsh interface ipv4|ipv6 set dnsservers <name> validate=no dhcp        (empties that family's list)
//   netsh interface ipv4|ipv6 add dnsservers <name> validate=no <address>   (appends to it)
// over this machine's real interfaces and the DNS state file of the System.Management stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management.StandIn;

namespace netsh
{
    static class Program
    {
        static int Main(string[] args)
        {
            string[] a = args.Select(s => s.Trim('"').ToLowerInvariant()).ToArray();
            // Each keyword must be written out in full here. Windows' netsh also takes unambiguous
            // shortenings such as "int" for "interface", which land on the not-found message in
            // this stub.
            if (a.Length >= 4 && a[0] == "interface" && (a[1] == "ipv4" || a[1] == "ipv6"))
            {
                bool ipv6 = a[1] == "ipv6";
                if (a[2] == "show" && a[3] == "interfaces")
                {
                    showInterfaces(ipv6);
                    return 0;
                }
                if ((a[2] == "set" || a[2] == "add") && a[3] == "dnsservers" && a.Length >= 6)
                {
                    string name = args[4].Trim('"');
                    if (name.StartsWith("name="))
                    {
                        name = name.Substring(5).Trim('"');
                    }
                    NetInterface i = DnsState.Interfaces().FirstOrDefault(n => n.Name == name);
                    if (i == null)
                    {
                        Console.WriteLine("Element not found.");
                        Console.WriteLine();
                        return 1;
                    }
                    string value = a.Skip(5).FirstOrDefault(s => !s.StartsWith("validate=")) ?? "";
                    value = value.Substring(value.IndexOf('=') + 1);
                    if (a[2] == "set" && value == "dhcp")
                    {
                        DnsState.Set(i.Index, ipv6, new string[0]);
                        return 0;
                    }
                    System.Net.IPAddress address;
                    if (a[2] == "add" && System.Net.IPAddress.TryParse(value, out address)
                        && (address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6) == ipv6)
                    {
                        List<string> servers = DnsState.Get(i.Index, ipv6).ToList();
                        servers.Add(address.ToString());
                        DnsState.Set(i.Index, ipv6, servers.ToArray());
                        return 0;
                    }
                    Console.WriteLine("The parameter is incorrect.");
                    Console.WriteLine();
                    return 1;
                }
            }
            Console.WriteLine("The following command was not found: " + string.Join(" ", args) + ".");
            return 1;
        }

        static void showInterfaces(bool ipv6)
        {
            Console.WriteLine();
            Console.WriteLine("Idx     Met         MTU          State                Name");
            Console.WriteLine("---  ----------  ----------  ------------  ---------------------------");
            foreach (NetInterface i in DnsState.Interfaces())
            {
                // The MTU column comes from the IPv4 properties even for ipv6. Windows' netsh
                // lists each family's own MTU.
                Console.WriteLine("{0,3}  {1,10}  {2,10}  {3,-12}  {4}", i.Index, metric(i.Name, ipv6),
                    i.Nic.GetIPProperties().GetIPv4Properties().Mtu, i.Up ? "connected" : "disconnected", i.Name);
            }
            Console.WriteLine();
        }

        // the lowest metric of the interface's routes (Linux has no metric of its own for an interface)
        static long metric(string name, bool ipv6)
        {
            string table = ipv6 ? "/proc/net/ipv6_route" : "/proc/net/route";
            if (!File.Exists(table))
            {
                return 0;
            }
            long min = -1;
            foreach (string line in File.ReadAllLines(table).Skip(ipv6 ? 0 : 1))
            {
                string[] f = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (f.Length < 10 || f[ipv6 ? 9 : 0] != name)
                {
                    continue;
                }
                long m = ipv6 ? Convert.ToInt64(f[5], 16) : long.Parse(f[6]);
                if (min < 0 || m < min)
                {
                    min = m;
                }
            }
            return Math.Max(min, 0);
        }
    }
}
