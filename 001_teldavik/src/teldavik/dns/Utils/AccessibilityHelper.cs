using System;
using System.Runtime.InteropServices;
using System.Speech.Synthesis;
using Microsoft.Win32;

namespace teldavik.dns.Utils
{
    /// <summary>
    /// The system's accessibility settings as Windows keeps them (screen reader running, how long
    /// notifications stay, high contrast), read once and again on every accessibility change of the
    /// user preferences, and speech output for the screen-reader case.
    /// </summary>
    public class AccessibilityHelper
    {
        private const uint SPI_GETHIGHCONTRAST = 0x0042;
        private const uint SPI_GETSCREENREADER = 0x0046;
        private const uint SPI_GETMESSAGEDURATION = 0x2016;
        private const int HCF_HIGHCONTRASTON = 0x00000001;

        [StructLayout(LayoutKind.Sequential)]
        private struct HIGHCONTRAST
        {
            public int cbSize;
            public int dwFlags;
            public IntPtr lpszDefaultScheme;
        }

        [DllImport("user32", CharSet = CharSet.Unicode)]
        private static extern bool SystemParametersInfo(uint uiAction, uint uiParam, ref bool pvParam, uint fWinIni);

        [DllImport("user32", CharSet = CharSet.Unicode)]
        private static extern bool SystemParametersInfo(uint uiAction, uint uiParam, ref uint pvParam, uint fWinIni);

        [DllImport("user32", CharSet = CharSet.Unicode)]
        private static extern bool SystemParametersInfo(uint uiAction, uint uiParam, ref HIGHCONTRAST pvParam, uint fWinIni);

        private static AccessibilityHelper _accessibilityHelper;

        private SpeechSynthesizer _synthesizer;
        private bool _screenreaderActive;
        private int _notificationsDuration;
        private bool _highContrast;

        protected AccessibilityHelper()
        {
            _synthesizer = new SpeechSynthesizer();
            readSystemParameters();
        }

        public static AccessibilityHelper getInstance()
        {
            if (_accessibilityHelper == null)
            {
                _accessibilityHelper = new AccessibilityHelper();
            }
            return _accessibilityHelper;
        }

        private void readSystemParameters()
        {
            bool screenreader = false;
            SystemParametersInfo(SPI_GETSCREENREADER, 0, ref screenreader, 0);
            _screenreaderActive = screenreader;

            uint duration = 0;
            SystemParametersInfo(SPI_GETMESSAGEDURATION, 0, ref duration, 0);
            _notificationsDuration = (int)duration;

            HIGHCONTRAST highContrast = new HIGHCONTRAST();
            highContrast.cbSize = Marshal.SizeOf(highContrast);
            SystemParametersInfo(SPI_GETHIGHCONTRAST, (uint)highContrast.cbSize, ref highContrast, 0);
            _highContrast = (highContrast.dwFlags & HCF_HIGHCONTRASTON) != 0;
        }

        public bool IsScreenreaderActive
        {
            get { return _screenreaderActive; }
        }

        /// <summary>
        /// Seconds a notification stays on screen, as set in the system.
        /// </summary>
        public static int NotificationsDuration
        {
            get { return getInstance()._notificationsDuration; }
        }

        /// <summary>
        /// True while high contrast is on: windows then leave out decorative pictures.
        /// </summary>
        public static bool IsCleanContent
        {
            get { return getInstance()._highContrast; }
        }

        public void readTextToSpeech(string text)
        {
            _synthesizer.SpeakAsync(text);
        }

        /// <summary>
        /// Reads the settings again after an accessibility change of the user preferences.
        /// </summary>
        public void informUserPreferenceChanged(UserPreferenceCategory category)
        {
            readSystemParameters();
        }
    }
}
