/*
 * Carries a changed profile to handlers; ParentMode is taken from the profile, not from the
 * parentMode argument, and both stay default when the profile is null.
 */
using System;

namespace teldavik.dns.Profile
{
    /// <summary>
    /// ProfileChanged event
    /// </summary>
    public class ProfileChangedEventArgs : EventArgs
    {
        private Profile _profile;
        private bool _parentMode;
        public ProfileChangedEventArgs(bool parentMode, Profile p)
        {
            if (p != null)
            {
                _profile = p;
                _parentMode = p.isParentMode;
            }
        }

        public Profile Profile => _profile;

        public bool ParentMode => _parentMode;
    }
}
