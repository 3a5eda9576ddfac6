// Stand-in for Windows WMI (System.Management) on machines without Windows: one network adapter
// configuration and its method SetDNSServerSearchOrder, which sets the interface's IPv4 servers.
using System.Management.StandIn;

namespace System.Management
{
    public class ManagementObject : ManagementBaseObject
    {
        internal uint _index;

        public ManagementBaseObject GetMethodParameters(string methodName)
        {
            ManagementBaseObject inParams = new ManagementBaseObject();
            inParams["DNSServerSearchOrder"] = null;
            return inParams;
        }

        public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, InvokeMethodOptions options)
        {
            if (methodName != "SetDNSServerSearchOrder")
            {
                throw new NotImplementedException("stand-in knows only SetDNSServerSearchOrder, not " + methodName);
            }
            DnsState.Set(_index, false, (string[])inParameters["DNSServerSearchOrder"] ?? new string[0]);
            ManagementBaseObject outParams = new ManagementBaseObject();
            outParams["ReturnValue"] = 0u;
            return outParams;
        }
    }

    public class InvokeMethodOptions
    {
    }
}
