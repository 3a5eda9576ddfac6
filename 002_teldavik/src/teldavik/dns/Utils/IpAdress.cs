/*
 * Pairs an address string with its IPv4 or IPv6 kind; both getters are private, so only the class
 * itself can read them.
 */
using System;

namespace teldavik.dns.Utils
{
    public class IpAdress
    {
        public enum Adresstype
        {
            Ipv4,Ipv6
        }

        private Adresstype _type;
        private String _adress;

        public IpAdress (Adresstype type, String adress)
        {
            _type = type;
            _adress = adress;
        }

        private Adresstype Type { get { return _type; } }
        private String Adress { get { return _adress; } }
    }
}
