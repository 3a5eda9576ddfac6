using System;
using System.Configuration;
using System.Net;
using System.Text;
using System.Threading;
using teldavik.dns.Profile;

namespace teldavik.dns
{
    /// <summary>
    /// Keeps the logged-in child's DynDNS domain on the machine's external address, through the
    /// maker's service (addresses in the appSettings DynDnsAddressUrl and DynDnsUpdateUrl).
    /// </summary>
    public class DynDnsTeldavik
    {
        private static DynDnsTeldavik s_dynDnsTeldavik;
        private bool _enabled;
        private System.Timers.Timer _timer;
        private string _lastIp = "";
        private readonly object _lock = new object();

        public static DynDnsTeldavik getInstance()
        {
            if (s_dynDnsTeldavik == null)
            {
                s_dynDnsTeldavik = new DynDnsTeldavik();
            }
            return s_dynDnsTeldavik;
        }

        public bool Enabled
        {
            get { return _enabled; }
        }

        /// <summary>
        /// With DynDNS on, the address is checked every DynDnsInterval minutes; an interval that
        /// was never chosen (0) is the 2 hours the settings show for it.
        /// </summary>
        public void start(bool enabled)
        {
            _enabled = enabled;
            if (enabled)
            {
                int minutes = ProfileManager.getInstance().DynDnsInterval;
                if (minutes <= 0)
                {
                    minutes = 120;
                }
                _timer = new System.Timers.Timer(minutes * 60000.0);
                _timer.Elapsed += (sender, e) => RetrieveExternalIp(false, false);
                _timer.Start();
            }
        }

        /// <summary>
        /// Fetches the external address and, when it changed or forceUpdate is set, updates the
        /// DynDNS domain of the logged-in child. inBackground leaves the caller's thread (the UI's at
        /// a login) at once.
        /// </summary>
        public void RetrieveExternalIp(bool forceUpdate, bool inBackground)
        {
            if (inBackground)
            {
                ThreadPool.QueueUserWorkItem(state => RetrieveExternalIp(forceUpdate, false));
                return;
            }
            lock (_lock)
            {
                try
                {
                    string ip;
                    using (WebClient client = new WebClient())
                    {
                        ip = client.DownloadString(ConfigurationSettings.AppSettings["DynDnsAddressUrl"]).Trim();
                    }
                    bool changed = ip != _lastIp;
                    _lastIp = ip;
                    Profile.Profile profile = ProfileManager.getInstance().CurrentProfile;
                    if ((forceUpdate || changed) && profile != null && !profile.isParentMode && profile.domainAccount.Trim() != "")
                    {
                        updateDomain(profile.domainAccount, ip);
                    }
                }
                catch (Exception)
                {
                    // address service unreachable: the next interval tries again. The address is
                    // remembered before the update, so a refused update is tried again only when the
                    // address changes or at the next child login.
                }
            }
        }

        private void updateDomain(string domain, string ip)
        {
            ProfileManager pm = ProfileManager.getInstance();
            using (WebClient client = new WebClient())
            {
                string account = pm.DynDnsLogin + ":" + pm.DynDnsPassword;
                client.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(account));
                client.QueryString["hostname"] = domain;
                client.QueryString["myip"] = ip;
                client.DownloadString(ConfigurationSettings.AppSettings["DynDnsUpdateUrl"]);
            }
        }
    }
}
