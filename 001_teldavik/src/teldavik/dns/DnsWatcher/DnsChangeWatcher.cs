/*
 * Abstract base for a component that watches the machine's DNS settings: subclasses implement
 * checking, backing up and restoring the configuration through a ProfileManager, plus start and
 * setEnabledEvent, and they report a detected change through RaiseDnsChangedEvent. Enabled only
 * stores a flag that subclasses read.
 */
using System;

namespace teldavik.dns.DnsWatcher
{
    public abstract class DnsChangeWatcher
    {
        public abstract bool checkForNonBrokenDnsConfiguration(Profile.ProfileManager pm, bool dryRun = false, bool showUI = true);

        public abstract bool backupDnsConfiguration(Profile.ProfileManager pm, bool dryRun = false);

        public abstract bool restoreDnsConfiguration(Profile.ProfileManager pm, bool dryRun = false);

        public abstract void setEnabledEvent(bool mode);

        public event EventHandler<DnsChangedEventArgs> OnDnsChangedEvent;

        /// <summary>
        /// Invokes subscribers synchronously on the caller's thread and does nothing when no
        /// handler is attached.
        /// </summary>
        protected virtual void RaiseDnsChangedEvent(DnsChangedEventArgs e)
        {
            OnDnsChangedEvent?.Invoke(this, e);
        }

        public abstract void start();

        protected bool _watcher_enabled;

        public bool Enabled
        {
            get
            {
                return this._watcher_enabled;
            }
            set
            {
                this._watcher_enabled = value;
            }
        }

    }
}
