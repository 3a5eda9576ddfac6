using System;

namespace teldavik.dns.Config
{
    /// <summary>
    /// Thrown when the network interfaces can't be listed.
    /// </summary>
    public class NetworkUnavaliableException : Exception
    {
    }
}
