// Stand-in for Windows' per-interface DNS settings on machines without Windows: this machine's real
// interfaces (NetworkInterface) and their DNS servers, shared by the WMI stand-in (System.Management)
// and the netsh stand-in.
//
// The servers live in the file $STUBS_STATE_DIR/dns (default folder /tmp/teldavik-stubs), read afresh
// on every access and written whole on every change (temporary file, then renamed over it):
//
//   # <header comment>
//   <interface index> v4=<server>,<server>... v6=<server>,<server>...
//
// one line per interface index (the OS index, as netsh shows it), an empty list is "v4=" or "v6=".
// An interface without a line has the servers the OS reports for it.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace System.Management.StandIn
{
    public class NetInterface
    {
        public uint Index;
        public string Name;
        public string Description;
        // Linux reports "unknown" for interfaces that are up without a carrier state (lo, tun).
        public bool Up;
        public bool Loopback;
        public string[] Addresses;
        public NetworkInterface Nic;

        public bool IPEnabled
        {
            get { return Up && !Loopback && Addresses.Length > 0; }
        }
    }

    public static class DnsState
    {
        const string Header = "# teldavik stand-in DNS state: one line per interface index: <index> v4=<a>,<b>... v6=<c>,<d>... (empty list: nothing after '=')";

        public static string StateDir
        {
            get { return Environment.GetEnvironmentVariable("STUBS_STATE_DIR") ?? "/tmp/teldavik-stubs"; }
        }

        static string FilePath
        {
            get { return Path.Combine(StateDir, "dns"); }
        }

        public static List<NetInterface> Interfaces()
        {
            List<NetInterface> list = new List<NetInterface>();
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                NetInterface i = new NetInterface();
                i.Nic = nic;
                i.Index = (uint)nic.GetIPProperties().GetIPv4Properties().Index;
                i.Name = nic.Name;
                i.Description = nic.Description;
                i.Up = nic.OperationalStatus == OperationalStatus.Up || nic.OperationalStatus == OperationalStatus.Unknown;
                i.Loopback = nic.NetworkInterfaceType == NetworkInterfaceType.Loopback;
                i.Addresses = nic.GetIPProperties().UnicastAddresses.Select(u => u.Address.ToString().Split('%')[0]).ToArray();
                list.Add(i);
            }
            return list;
        }

        public static string[] Get(uint index, bool ipv6)
        {
            Dictionary<uint, string[][]> state = Load();
            return state.ContainsKey(index) ? state[index][ipv6 ? 1 : 0] : new string[0];
        }

        public static void Set(uint index, bool ipv6, string[] servers)
        {
            Dictionary<uint, string[][]> state = Load();
            if (!state.ContainsKey(index))
            {
                state[index] = new string[][] { new string[0], new string[0] };
            }
            state[index][ipv6 ? 1 : 0] = servers;
            Directory.CreateDirectory(StateDir);
            string tmp = FilePath + ".tmp" + System.Diagnostics.Process.GetCurrentProcess().Id;
            List<string> lines = new List<string>();
            lines.Add(Header);
            foreach (KeyValuePair<uint, string[][]> e in state.OrderBy(e => e.Key))
            {
                lines.Add(e.Key + " v4=" + string.Join(",", e.Value[0]) + " v6=" + string.Join(",", e.Value[1]));
            }
            File.WriteAllLines(tmp, lines);
            if (File.Exists(FilePath))
            {
                File.Replace(tmp, FilePath, null);
            }
            else
            {
                File.Move(tmp, FilePath);
            }
        }

        // the file's lines, and for every other interface the servers the OS reports
        static Dictionary<uint, string[][]> Load()
        {
            Dictionary<uint, string[][]> state = new Dictionary<uint, string[][]>();
            if (File.Exists(FilePath))
            {
                foreach (string line in File.ReadAllLines(FilePath))
                {
                    string[] f = line.Split(' ');
                    if (line.StartsWith("#") || f.Length < 3)
                    {
                        continue;
                    }
                    state[uint.Parse(f[0])] = new string[][] { List(f[1].Substring(3)), List(f[2].Substring(3)) };
                }
            }
            foreach (NetInterface i in Interfaces())
            {
                if (!state.ContainsKey(i.Index))
                {
                    IPAddressCollection dns = i.Nic.GetIPProperties().DnsAddresses;
                    state[i.Index] = new string[][] {
                        dns.Where(a => a.AddressFamily == AddressFamily.InterNetwork).Select(a => a.ToString()).ToArray(),
                        dns.Where(a => a.AddressFamily == AddressFamily.InterNetworkV6).Select(a => a.ToString().Split('%')[0]).ToArray() };
                }
            }
            return state;
        }

        static string[] List(string s)
        {
            return s.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
