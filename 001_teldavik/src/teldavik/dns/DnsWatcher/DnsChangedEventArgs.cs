/*
 * Carries no data; raising the event is itself the signal.
 */
using System;

namespace teldavik.dns.DnsWatcher
{
    public class DnsChangedEventArgs : EventArgs
    {
        public DnsChangedEventArgs()
        {
        }

    }
}
