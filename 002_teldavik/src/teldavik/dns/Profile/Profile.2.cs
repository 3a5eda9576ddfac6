using System;
using System.Json;
using teldavik.dns.Config;

namespace teldavik.dns.Profile
{
    public delegate bool needDomainDeactivationDelegate(String domainToDeactivate, String ipNetworkToDeactivate, DnsConfigManager dnsConfigManager);


}
