/*
 * Carries the new silent-mode flag to handlers of a silent-mode change, read back through Mode.
 */
using System;

namespace teldavik.dns.Profile
{
    /// <summary>
    /// SilentModeChanged event
    /// </summary>
    public class SilentModeChangedEventArgs : EventArgs
    {
        protected bool _mode;
        public SilentModeChangedEventArgs(bool mode)
        {
            _mode = mode;
        }

        public bool Mode => _mode;
    }
}
