// Stand-in for Windows WMI (System.Management) on machines without Windows: the class
// Win32_NetworkAdapterConfiguration with one instance per real interface of this machine.
using System.Management.StandIn;

namespace System.Management
{
    public class ManagementClass : ManagementObject
    {
        private string _path;

        public ManagementClass(string path)
        {
            _path = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            if (_path != "Win32_NetworkAdapterConfiguration")
            {
                throw new NotImplementedException("stand-in knows only Win32_NetworkAdapterConfiguration, not " + _path);
            }
            ManagementObjectCollection instances = new ManagementObjectCollection();
            foreach (NetInterface i in DnsState.Interfaces())
            {
                ManagementObject o = new ManagementObject();
                o._index = i.Index;
                o["IPEnabled"] = i.IPEnabled;
                o["Index"] = i.Index;
                o["InterfaceIndex"] = i.Index;
                o["Description"] = i.Description;
                o["IPAddress"] = i.IPEnabled ? i.Addresses : null;
                string[] dns = DnsState.Get(i.Index, false);
                o["DNSServerSearchOrder"] = dns.Length > 0 ? dns : null;
                instances._objects.Add(o);
            }
            return instances;
        }
    }
}
