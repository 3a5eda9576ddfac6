using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BrisaNex.UI;
using HarmonyLib;
using Microsoft.Win32;
using teldavik.dns.Profile;
using teldavik.dns.UI;
using teldavik.dns.Utils;
using Xunit;
using static BrisaNex.Tests.TestEnv;
using Resources = teldavik.dns.Properties.Resources;

namespace BrisaNex.Tests
{
    /// <summary>
    /// The client started as Program does, with the system's accessibility settings as the
    /// user32 stand-in reads them here: a screen reader is a running process named orca, the
    /// notification duration is MESSAGE_DURATION (seconds), high contrast is a GTK_THEME named
    /// HighContrast. Speech goes to espeak-ng, found on PATH; this machine has no sound card, so the
    /// tests put an espeak-ng first on PATH that writes down what it is given to say.
    /// </summary>
    public class AccessibilityTests : IDisposable
    {
        private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
        private readonly string _dir;
        private readonly string _spoken;
        private readonly string _path;
        private Process _orca;
        private AppController _app;

        public AccessibilityTests()
        {
            _dir = Path.Combine(Path.GetTempPath(), "a11y-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_dir);
            _spoken = Path.Combine(_dir, "spoken.txt");
            string speaker = Path.Combine(_dir, "espeak-ng");
            File.WriteAllText(speaker, "#!/bin/sh\ncat >> '" + _spoken + "'\necho >> '" + _spoken + "'\n");
            File.Copy("/bin/sleep", Path.Combine(_dir, "orca"));
            Process.Start("chmod", "+x '" + speaker + "' '" + Path.Combine(_dir, "orca") + "'").WaitForExit();
            _path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", _dir + ":" + _path);
        }

        public void Dispose()
        {
            Stop(_app);
            StopScreenReader();
            Environment.SetEnvironmentVariable("PATH", _path);
            Environment.SetEnvironmentVariable("MESSAGE_DURATION", null);
            Environment.SetEnvironmentVariable("GTK_THEME", null);
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void ScreenReader_LoginNotificationIsSpokenInsteadOfBalloon()
        {
            StartScreenReader();
            StartAsParent();

            string said = "TeldaVik Benachrichtigung!  " + Resources.login_msg + " " + Resources.login_parent.Replace("\n", " ");
            Assert.Contains(said, WaitForSpoken(said));
            Assert.Equal(Resources.tray_not_logged, Field<NotifyIcon>(_app, "_trayIcon").Text);
        }

        [Fact]
        public void NoScreenReader_LoginShowsBalloonForNotificationsDuration()
        {
            Environment.SetEnvironmentVariable("MESSAGE_DURATION", "12");
            StartAsParent();

            Form balloon = Application.OpenForms.Cast<Form>().Last(f => f.GetType().Name == "BalloonWindow");
            Assert.Equal(Resources.login_msg, Field<string>(balloon, "title"));
            Assert.Equal(Resources.login_parent, Field<string>(balloon, "text"));
            // Mono's balloon closes on a timer with the time given to ShowBalloonTip
            Assert.Equal(12000, Field<System.Windows.Forms.Timer>(balloon, "timer").Interval);
            Assert.Equal(Resources.tray_logged_in_as + " " + Resources.login_parent, Field<NotifyIcon>(_app, "_trayIcon").Text);
            Assert.False(File.Exists(_spoken));
        }

        [Fact]
        public void AccessibilityPreferenceChange_ReadsTheSettingsAgain()
        {
            StartAsParent();
            AccessibilityHelper helper = AccessibilityHelper.getInstance();
            Assert.False(helper.IsScreenreaderActive);
            Assert.Equal(5, AccessibilityHelper.NotificationsDuration);
            Assert.False(AccessibilityHelper.IsCleanContent);

            StartScreenReader();
            Environment.SetEnvironmentVariable("MESSAGE_DURATION", "9");
            Environment.SetEnvironmentVariable("GTK_THEME", "HighContrast");
            _app.SystemEvents_UserPreferenceChanged(null, new UserPreferenceChangedEventArgs(UserPreferenceCategory.General));
            Assert.False(helper.IsScreenreaderActive);
            Assert.Equal(5, AccessibilityHelper.NotificationsDuration);

            _app.SystemEvents_UserPreferenceChanged(null, new UserPreferenceChangedEventArgs(UserPreferenceCategory.Accessibility));
            Assert.True(helper.IsScreenreaderActive);
            Assert.Equal(9, AccessibilityHelper.NotificationsDuration);
            Assert.True(AccessibilityHelper.IsCleanContent);

            StopScreenReader();
            _app.SystemEvents_UserPreferenceChanged(null, new UserPreferenceChangedEventArgs(UserPreferenceCategory.Accessibility));
            Assert.False(helper.IsScreenreaderActive);
        }

        [Fact]
        public void HighContrast_HidesThePictureInSettings()
        {
            StartAsParent();
            Assert.True(PictureShownInSettings());

            Environment.SetEnvironmentVariable("GTK_THEME", "HighContrast");
            StartAsParent();
            Assert.False(PictureShownInSettings());
        }

        private static readonly List<Tuple<Thread, int, Exception>> s_keyCalls = new List<Tuple<Thread, int, Exception>>();
        // the clients of earlier tests keep their hooks
        private static AppController s_keyClient;

        /// <summary>
        /// Harmony finalizer of AppController.GlobalKeyboardHook_KeyboardPressed: notes on which thread the
        /// handler of the test's client ran, for which key and how it ended; the exception, if any, goes on.
        /// </summary>
        private static void RecordKey(AppController __instance, GlobalKeyboardHookEventArgs e, Exception __exception)
        {
            if (__instance == s_keyClient)
            {
                s_keyCalls.Add(Tuple.Create(Thread.CurrentThread, e.KeyboardData.VirtualCode, __exception));
            }
        }

        /// <summary>
        /// Ctrl+J opens the tray menu. Mono's NotifyIcon has no ShowContextMenu, so Ctrl+J ends at the reflection call
        /// with a NullReferenceException, which must stay on the UI thread and leave the client running.
        /// </summary>
        [Fact]
        public void CtrlJ_ReachesTheHandlerOnTheUiThread_JOrControlAloneDoNothing()
        {
            new Harmony("BrisaNex.Tests.keys").Patch(typeof(AppController).GetMethod("GlobalKeyboardHook_KeyboardPressed", BindingFlags.Instance | BindingFlags.NonPublic),
                finalizer: new HarmonyMethod(typeof(AccessibilityTests), nameof(RecordKey)));
            StartAsParent();
            s_keyClient = _app;

            // pressed with the X test extension, as a keyboard would: no window of the client has the focus
            foreach (string keys in new[] { "key j", "keydown Control_L", "key j", "keyup Control_L", "key Control_L" })
            {
                Process.Start("xdotool", keys).WaitForExit();
            }
            Assert.True(WaitFor(() => s_keyCalls.Count == 8, 10));
            Assert.All(s_keyCalls, c => Assert.Same(Thread.CurrentThread, c.Item1));
            Assert.Equal(new[] { 'J', 'J', 0xA2, 'J', 'J', 0xA2, 0xA2, 0xA2 }, s_keyCalls.Select(c => c.Item2));
            // J while Control is held, on its way down and up
            Assert.Equal(new[] { 3, 4 }, Enumerable.Range(0, 8).Where(i => s_keyCalls[i].Item3 != null));
            Assert.IsType<NullReferenceException>(s_keyCalls[3].Item3);
            Assert.False((bool)typeof(AppController).GetField("ctrlDown", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_app));
        }

        /// <summary>
        /// A first start through the setup dialog, then the parent's login, which shows a notification.
        /// </summary>
        private void StartAsParent()
        {
            Stop(_app);
            TestEnv.Reset();
            Registry.CurrentUser.CreateSubKey(RunKey).Dispose();
            TestEnv.WhenShown<frmSetup>(f =>
            {
                Ctl<TextBox>(f, "txtPassword").Text = "Eltern123";
                Ctl<TextBox>(f, "txtPasswordConfirm").Text = "Eltern123";
                Ctl<ComboBox>(f, "cmbSecurityQuestion").SelectedIndex = 1;
                Ctl<TextBox>(f, "txtAnswer").Text = "Bello";
                Ctl<Button>(f, "btnOk").PerformClick();
            });
            _app = new AppController();
            Assert.True(ProfileManager.getInstance().parentLogin("Eltern123"));
        }

        [Fact]
        public void AccessibilityItem_OpensTheDialog_AndItCloses()
        {
            StartAsParent();
            bool shown = false;
            TestEnv.WhenShown<frmAccess>(f =>
            {
                shown = true;
                Ctl<Button>(f, "btnClose").PerformClick();
            });
            Field<MenuItem>(_app, "_accessItem").PerformClick();
            Assert.True(shown);
            Assert.Empty(Application.OpenForms.OfType<frmAccess>());
        }

        /// <summary>
        /// Opens the settings from the tray's Settings item and tells whether its picture shows.
        /// </summary>
        private bool PictureShownInSettings()
        {
            bool shown = false;
            TestEnv.WhenShown<frmSettings>(f =>
            {
                shown = Ctl<PictureBox>(f, "pictureBox1").Visible;
                f.Close();
            });
            Field<MenuItem>(_app, "_settingsItem").PerformClick();
            return shown;
        }

        private void StartScreenReader()
        {
            _orca = Process.Start(Path.Combine(_dir, "orca"), "600");
            // running as orca once the program is loaded
            WaitFor(() => File.ReadAllText("/proc/" + _orca.Id + "/comm") == "orca\n", 10);
        }

        private void StopScreenReader()
        {
            if (_orca != null)
            {
                _orca.Kill();
                _orca.WaitForExit();
                _orca = null;
            }
        }

        private string WaitForSpoken(string text)
        {
            WaitFor(() => File.Exists(_spoken) && File.ReadAllText(_spoken).Contains(text), 10);
            return File.Exists(_spoken) ? File.ReadAllText(_spoken) : "";
        }
    }
}
