namespace teldavik.dns.Service
{
    /// <summary>
    /// The service's side of the custom command protocol (see SydaDor.OnCustomCommand).
    /// </summary>
    public class JpDnsService
    {
        public enum Commands
        {
            BECLIENT = 255,
            DISABLEMONITORING = 129,
            RESTOREDNS = 137,
            // the service has no branch of its own for it and reads it as a restore
            OVERRULEDNS = 137,
            SETDNS0 = 138,
            SETDNS6 = 144,
            SETDNS12 = 150,
            SETDNS16 = 154,
            BESERVICE = 254
        }
    }
}
