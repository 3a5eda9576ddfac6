/*
 * Exposes the stored settings as properties that read and write straight through to one
 * ProfileManager. These cover the trusted domain and network that pause filtering, the admin
 * password and recovery question, IPv6, autostart, child-profile startup, and the dynamic DNS
 * account and interval. Nothing is held here, so every setter changes the manager at once, and two
 * models over the same manager always agree. Only the dynamic DNS interval is translated, between
 * a stored value and a position index.
 */
using teldavik.dns.Profile;

namespace SydaDor.DataModel
{
    public class ConfigurationModel
    {
        /// <summary>
        /// Supplied by the caller and never replaced; every property dereferences it, so it must
        /// not be null.
        /// </summary>
        private ProfileManager _profileManager;

        public ConfigurationModel(ProfileManager profileManager)
        {
            this._profileManager = profileManager;
        }

        public string Deactivation_Domain
        {
            get { return _profileManager.domainToDeactivate; }
            set { _profileManager.domainToDeactivate = value; }
        }
        public string Deactivation_IpNetwork
        {
            get { return _profileManager.ipNetworkToDeactivate; }
            set { _profileManager.ipNetworkToDeactivate = value; }
        }
        public bool Deactivation_Feature {
            get { return _profileManager.hasDomainDeactivationFeature; }
            set { _profileManager.hasDomainDeactivationFeature = value; }
        }
        public string AdminPassword
        {
            get { return _profileManager.adminPassword; }
            set { _profileManager.adminPassword = value; }
        }
        public bool useIPV6
        {
            get { return _profileManager.useIPv6; }
            set { _profileManager.useIPv6 = value; }
        }
        /// <summary>
        /// The getter narrows the stored value with an unchecked cast to short.
        /// </summary>
        public short questionIndex
        {
            get { return (short)_profileManager.questionIndex; }
            set { _profileManager.questionIndex = value; }
        }
        
        public string ownQuestion
        {
            get { return _profileManager.ownQuestion; }
            set { _profileManager.ownQuestion = value; }
        }
        public string answer
        {
            get { return _profileManager.answer; }
            set { _profileManager.answer = value; }
        }
        public bool Autostart
        {
            get { return _profileManager.Autostart; }
            set { _profileManager.Autostart = value; }
        }
        public bool StartAsChild
        {
            get { return _profileManager.StartAsChild; }
            set { _profileManager.StartAsChild = value; }
        }

        /// <summary>
        /// Exposed as int but stored as short, so the unchecked cast wraps anything outside -32768
        /// to 32767; for example, 40000 is stored as -25536.
        /// </summary>
        public int StartAsChildIndex
        {
            get { return _profileManager.StartAsChildIndex; }
            set { _profileManager.StartAsChildIndex = (short)value; }
        }

        public bool UseDynDns
        {
            get { return _profileManager.UseDynDns; }
            set { _profileManager.UseDynDns = value; }
        }
        public string DynDnsLogin
        {
            get { return _profileManager.DynDnsLogin; }
            set { _profileManager.DynDnsLogin = value; }
        }
        public string DynDnsPassword
        {
            get { return _profileManager.DynDnsPassword; }
            set { _profileManager.DynDnsPassword = value; }
        }
        public string DynDnsDomain
        {
            get { return _profileManager.DynDnsDomain; }
            set { _profileManager.DynDnsDomain = value; }
        }
        public int DynDnsInterval
        {
            get { return _profileManager.DynDnsInterval; }
            set { _profileManager.DynDnsInterval = value; }
        }
        /// <summary>
        /// Maps the stored interval to a list position and back with one fixed table: 0→60, 1→120,
        /// 2→300, 3→720, 4→1440, 5→5, 6→15. The two smallest values sit at the end, so any list
        /// these indices select from must keep that same order.
        /// </summary>
        public int DynDnsIntervalIndex
        {
            get
            {
                switch (DynDnsInterval)
                {
                    case 60:
                        return 0;
                    case 120:
                        return 1;
                    case 300:
                        return 2;
                    case 720:
                        return 3;
                    case 1440:
                        return 4;
                    case 5:
                        return 5;
                    case 15:
                        return 6;
                }
                // An interval missing from the table, such as 30, reads as index 1, which matches
                // the setter's fallback of 120; writing that index back would replace 30 with 120.
                return 1;
            }
            set
            {
                switch (value)
                {
                    case 0:
                        DynDnsInterval = 60;
                        break;
                    case 1:
                        DynDnsInterval = 120;
                        break;
                    case 2:
                        DynDnsInterval = 300;
                        break;
                    case 3:
                        DynDnsInterval = 720;
                        break;
                    case 4:
                        DynDnsInterval = 1440;
                        break;
                    case 5:
                        DynDnsInterval = 5;
                        break;
                    case 6:
                        DynDnsInterval = 15;
                        break;
                    // Any index outside 0 to 6 stores 120, the same pair the getter falls back to.
                    default:
                        DynDnsInterval = 120;
                        break;
                }
            }
        }

    }
}
