/*
 * Delegate type deciding whether a domain and IP network need deactivation.
 */
namespace teldavik.dns.Profile
{
    public delegate bool needDomainDeactivationDelegate(string domainToDeactivate, string ipNetworkToDeactivate, teldavik.dns.Config.DnsConfigManager dnsConfigManager);
}
