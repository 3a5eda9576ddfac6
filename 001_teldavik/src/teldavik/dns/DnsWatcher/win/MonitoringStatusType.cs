/*
 * Monitoring states and combinable registry change-notification filter flags.
 */
namespace teldavik.dns.DnsWatcher.win
{
    public enum MonitoringStatusType
    {
        Undefined = 0,
        Enabled = 1,
        Disabled = 2
    }

    [System.Flags]
    public enum RegChangeNotifyFilter
    {
        Key = 0x1,
        Attribute = 0x2,
        Value = 0x4,
        Security = 0x8,
        ThreadAgnostic = 0x10000000
    }
}
