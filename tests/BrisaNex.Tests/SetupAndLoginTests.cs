/*
 * Drives the tray controller through first-run setup, later starts, child and parent login,
 * password recovery, quitting and event logging. Each test registers dialog handlers with
 * TestEnv.WhenShown, and message-box handlers with WhenMessageBox, before the action that shows
 * them, because that action returns only once the dialog or box is closed. FirstRun and Restart
 * keep the current controller in _app, and Dispose stops it after each test. RunEndsByItself runs
 * the message loop to show whether the controller ends it without help.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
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
    /// First-run setup, next start, child login, parent login with recovery, quit.
    /// Each test starts the client as Program does (new AppController()) and drives its dialogs.
    /// </summary>
    public class SetupAndLoginTests : IDisposable
    {
        /// <summary>
        /// Run key under the current user, where the program's autostart value is written or
        /// removed.
        /// </summary>
        private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
        /// <summary>
        /// Controller of the running program; FirstRun and Restart replace it, and Dispose stops
        /// it.
        /// </summary>
        private AppController _app;

        public void Dispose()
        {
            Stop(_app);
        }

        [Fact]
        public void FirstRun_SetupRefusesMismatch_WritesConfigProfileAndAutostart()
        {
            List<string> boxes = new List<string>();
            bool openAfterMismatch = false;
            bool configAfterMismatch = true;
            TestEnv.Reset();
            Registry.CurrentUser.CreateSubKey(RunKey).Dispose();
            TestEnv.WhenShown<frmSetup>(f =>
            {
                Ctl<TextBox>(f, "txtPassword").Text = "Eltern123";
                Ctl<TextBox>(f, "txtPasswordConfirm").Text = "Eltern124";
                // Armed before OK, because the mismatching passwords make OK show a box with the
                // setup caption.
                WhenMessageBox(boxes);
                Ctl<Button>(f, "btnOk").PerformClick();
                // Captured inside the handler: after the refused OK the dialog is still open and
                // no config file exists yet.
                openAfterMismatch = f.Visible;
                configAfterMismatch = File.Exists(TestEnv.ConfigFile);
                Ctl<TextBox>(f, "txtPasswordConfirm").Text = "Eltern123";
                Ctl<ComboBox>(f, "cmbAge").SelectedIndex = 1;
                // Checked, so confirming setup writes the executable path into the Run value.
                Ctl<CheckBox>(f, "chkAutostart").Checked = true;
                Ctl<ComboBox>(f, "cmbSecurityQuestion").SelectedIndex = 2;
                Ctl<TextBox>(f, "txtAnswer").Text = "Hamburg";
                Ctl<Button>(f, "btnOk").PerformClick();
            });
            _app = new AppController();

            Assert.Equal(new[] { Resources.setup_title }, boxes);
            Assert.True(openAfterMismatch);
            Assert.False(configAfterMismatch);
            // The default account's name does not appear in the file's raw text.
            Assert.DoesNotContain("Kinder Profil", File.ReadAllText(TestEnv.ConfigFile));
            using (RegistryKey run = Registry.CurrentUser.OpenSubKey(RunKey))
            {
                Assert.Equal(Application.ExecutablePath, run.GetValue("SydaDor"));
            }

            // the next start reads the file back only if its digest checks
            ProfileManager pm = Reload();
            Assert.False(pm.FirstRun);
            Assert.Equal(new[] { "Kinder Profil" }, pm.ProfilesSelectList);
            Assert.Equal(Profile.AgeDefinition.FromYear6, pm.ProfilesList[0].age);
            Assert.Equal(2, pm.questionIndex);
            Assert.Equal("Hamburg", pm.answer);
            Assert.True(pm.parentLogin("Eltern123"));
            // Setup also fills the backup configuration that is stored with the file.
            Assert.NotEmpty(pm.BackupConfiguration.config);
        }

        [Fact]
        public void ConfigFile_KeepsMultibyteNames_TakesNothingFromATamperedFile_ReportsAFailedSave()
        {
            FirstRun("Eltern123");
            // 3300 bytes of three-byte characters: the reader's 1024-byte blocks end inside some of them
            string name = new string('€', 1100);
            // The name is saved and then read back through Reload to show that it survives the
            // block boundaries.
            ProfileManager.getInstance().addProfile(name, "", Profile.AgeDefinition.FromYear6);
            ProfileManager.getInstance().save_serialized();
            Assert.Contains(name, Reload().ProfilesSelectList);

            // an interface added to the DNS backup after the digest was computed
            string text;
            using (FileStream fs = File.OpenRead(ConfigFile))
            {
                // Reads through Crypto's reader and decodes the underlying stream as UTF-8 to get
                // the stored text.
                text = new StreamReader(Crypto.getStreamReader(fs).BaseStream, Encoding.UTF8).ReadToEnd();
            }
            // Finds the position just after the first '[' that follows "dnsconfig", so the
            // inserted object becomes the first element of that array.
            int rows = text.IndexOf('[', text.IndexOf("\"dnsconfig\"")) + 1;
            text = text.Insert(rows, "{\"short\": \"added\", \"name\": \"added\", \"servers\": [\"198.51.100.66\"]}, ");
            // Written back through Crypto's writer without touching the digest, so the file no
            // longer matches it.
            using (FileStream fs = File.Create(ConfigFile))
            {
                BinaryWriter writer = Crypto.getStreamWriter(fs);
                writer.Write(Encoding.UTF8.GetBytes(text));
                writer.Close();
            }
            ProfileManager pm = Reload();
            // Nothing is taken from the changed file: no accounts, and no added interface in the
            // backup.
            Assert.Empty(pm.ProfilesList);
            Assert.DoesNotContain("added", pm.BackupConfiguration.config.Keys);

            // Saving into a folder that does not exist throws an IOException
            // (DirectoryNotFoundException is one), rather than failing without a sign.
            Assert.ThrowsAny<IOException>(() => pm.save_serialized(Path.Combine(ConfigFile + ".missing", "config.dat")));
        }

        [Fact]
        public void FirstRun_WithoutAutostartRemovesTheValue()
        {
            TestEnv.Reset();
            using (RegistryKey run = Registry.CurrentUser.CreateSubKey(RunKey))
            {
                // A value left from before setup, which setup without autostart must remove.
                run.SetValue("SydaDor", "alt.exe");
            }
            FirstRun("Eltern123", autostart: false);

            using (RegistryKey run = Registry.CurrentUser.OpenSubKey(RunKey))
            {
                Assert.Null(run.GetValue("SydaDor"));
            }
        }

        [Fact]
        public void FirstRun_CancelEndsProgram()
        {
            TestEnv.Reset();
            // Cancelling the setup dialog leaves no config file and no tray icon.
            TestEnv.WhenShown<frmSetup>(f => Ctl<Button>(f, "btnCancel").PerformClick());
            _app = new AppController();

            Assert.False(File.Exists(TestEnv.ConfigFile));
            Assert.Null(Field<NotifyIcon>(_app, "_trayIcon"));
            // The message loop ends on its own within the timer's 10 s.
            Assert.True(RunEndsByItself(_app));
        }

        [Fact]
        public void NextStart_TrayMenu_StartProfileAtIndexElseYoungestElseParent()
        {
            FirstRun("Eltern123");
            ProfileManager pm = ProfileManager.getInstance();
            pm.addProfile("Anna", "anna1", Profile.AgeDefinition.FromYear16);
            // Index 1 is Anna, so the next start logs her in.
            pm.StartAsChildIndex = 1;
            pm.save_serialized();

            Restart();
            NotifyIcon icon = Field<NotifyIcon>(_app, "_trayIcon");
            Assert.True(icon.Visible);
            Assert.NotNull(icon.Icon);
            // The tray menu's entries and their order as shown after a normal start.
            Assert.Equal(new[] { "Einstellungen", "Eltern-Anmeldung", "Kind-Anmeldung", "-", "Barrierefreiheit", "Beenden" },
                Field<ContextMenu>(_app, "_contextMenu").MenuItems.Cast<MenuItem>().Select(m => m.Text));
            Assert.Equal("Anna", ProfileManager.getInstance().CurrentProfile.login);
            Assert.Contains("Anna", icon.Text);

            // With no account at index 5, the start falls back to the default account.
            ProfileManager.getInstance().StartAsChildIndex = 5;
            ProfileManager.getInstance().save_serialized();
            Restart();
            Assert.Equal("Kinder Profil", ProfileManager.getInstance().CurrentProfile.login);
            Assert.Contains("Kinder Profil", Field<NotifyIcon>(_app, "_trayIcon").Text);

            // With child start off, the next start is in parent mode.
            ProfileManager.getInstance().StartAsChild = false;
            ProfileManager.getInstance().save_serialized();
            Restart();
            Assert.True(ProfileManager.getInstance().CurrentProfile.isParentMode);
        }

        [Fact]
        public void ChildLogin_WrongPasswordRefused_RightOneLogsChildIn()
        {
            List<string> boxes = new List<string>();
            string loginAfterWrong = null;
            FirstRun("Eltern123");
            ProfileManager pm = ProfileManager.getInstance();
            pm.addProfile("Anna", "anna1", Profile.AgeDefinition.FromYear12);
            TestEnv.WhenShown<frmLogin>(f =>
            {
                // The item is chosen by its text, "Anna", in the account combo.
                Ctl<ComboBox>(f, "cmbProfile").SelectedItem = "Anna";
                Ctl<TextBox>(f, "txtPassword").Text = "falsch";
                WhenMessageBox(boxes);
                Ctl<Button>(f, "btnOk").PerformClick();
                // Read while the refused dialog is still open: the default account is still the
                // logged-in one.
                loginAfterWrong = f.Visible ? pm.CurrentProfile.login : null;
                Ctl<TextBox>(f, "txtPassword").Text = "anna1";
                Ctl<Button>(f, "btnOk").PerformClick();
            });
            Field<MenuItem>(_app, "_logChildItem").PerformClick();

            Assert.Equal(new[] { Resources.login_title }, boxes);
            Assert.Equal("Kinder Profil", loginAfterWrong);
            Assert.Equal("Anna", pm.CurrentProfile.login);
            // A logged-in child can neither quit nor open Settings.
            Assert.False(Field<MenuItem>(_app, "_quitItem").Enabled);
            Assert.False(Field<MenuItem>(_app, "_settingsItem").Enabled);
            Assert.Contains("Anna", Field<NotifyIcon>(_app, "_trayIcon").Text);
        }

        [Fact]
        public void ParentLogin_WrongPasswordRefused_RightOneLogsParentIn()
        {
            List<string> boxes = new List<string>();
            bool childAfterWrong = false;
            FirstRun("Eltern123");
            ProfileManager pm = ProfileManager.getInstance();
            TestEnv.WhenShown<frmAdminLogin>(f =>
            {
                Ctl<TextBox>(f, "txtPassword").Text = "falsch";
                WhenMessageBox(boxes);
                Ctl<Button>(f, "btnOk").PerformClick();
                // After the refused password the dialog is still open and the profile is not in
                // parent mode.
                childAfterWrong = f.Visible && !pm.CurrentProfile.isParentMode;
                Ctl<TextBox>(f, "txtPassword").Text = "Eltern123";
                Ctl<Button>(f, "btnOk").PerformClick();
            });
            Field<MenuItem>(_app, "_logAdminItem").PerformClick();

            Assert.Equal(new[] { Resources.admin_login_title }, boxes);
            Assert.True(childAfterWrong);
            Assert.True(pm.CurrentProfile.isParentMode);
            // Only the setup password matches the parent profile after login.
            Assert.False(pm.CurrentProfile.checkPassword("falsch"));
            Assert.True(pm.CurrentProfile.checkPassword("Eltern123"));
            Assert.True(Field<MenuItem>(_app, "_quitItem").Enabled);
            Assert.True(Field<MenuItem>(_app, "_settingsItem").Enabled);
            Assert.Equal(Resources.tray_logged_in_as + " " + Resources.login_parent, Field<NotifyIcon>(_app, "_trayIcon").Text);
        }

        [Fact]
        public void ParentLogin_RecoveryBySecurityQuestionOrSupportCode_SetsNewPassword()
        {
            List<string> boxes = new List<string>();
            string question = null;
            bool lockedAfterWrongAnswer = false;
            FirstRun("Eltern123", questionIndex: 2, answer: "Hamburg");
            TestEnv.WhenShown<frmAdminLogin>(f =>
            {
                // The link switches the dialog to recovery and shows the saved question in
                // lblQuestion.
                ClickLink(Ctl<LinkLabel>(f, "lnkForgot"));
                question = Ctl<Label>(f, "lblQuestion").Text;
                Ctl<TextBox>(f, "txtAnswer").Text = "Berlin";
                WhenMessageBox(boxes);
                Ctl<Button>(f, "btnCheckAnswer").PerformClick();
                // After a wrong answer the set-password button stays disabled.
                lockedAfterWrongAnswer = !Ctl<Button>(f, "btnSetPassword").Enabled;
                Ctl<TextBox>(f, "txtAnswer").Text = "Hamburg";
                Ctl<Button>(f, "btnCheckAnswer").PerformClick();
                Ctl<TextBox>(f, "txtNewPassword").Text = "Neu456";
                Ctl<Button>(f, "btnSetPassword").PerformClick();
            });
            Field<MenuItem>(_app, "_logAdminItem").PerformClick();

            // Question index 2 from setup shows the resource text sec_question_2.
            Assert.Equal(Resources.sec_question_2, question);
            Assert.True(lockedAfterWrongAnswer);
            Assert.True(ProfileManager.getInstance().CurrentProfile.isParentMode);

            // the support code: the token is drawn when the saved file is read, i.e. on the next start
            Restart();
            ProfileManager pm = ProfileManager.getInstance();
            Assert.True(pm.parentLogin("Neu456"));
            // Leaves parent mode before the second recovery, which runs through the same login
            // item.
            pm.loginStandard();
            string supportText = null;
            bool lockedAfterWrongCode = false;
            TestEnv.WhenShown<frmAdminLogin>(f =>
            {
                ClickLink(Ctl<LinkLabel>(f, "lnkForgot"));
                supportText = Ctl<Label>(f, "lblSupportCode").Text;
                // "0" is taken as a wrong code, leaving the set-password button disabled.
                Ctl<TextBox>(f, "txtCode").Text = "0";
                WhenMessageBox(boxes);
                Ctl<Button>(f, "btnCheckCode").PerformClick();
                lockedAfterWrongCode = !Ctl<Button>(f, "btnSetPassword").Enabled;
                // The code that ComputeTotp gives for the current token is accepted.
                Ctl<TextBox>(f, "txtCode").Text = pm.ComputeTotp(pm.securityToken);
                Ctl<Button>(f, "btnCheckCode").PerformClick();
                Ctl<TextBox>(f, "txtNewPassword").Text = "Neu789";
                Ctl<Button>(f, "btnSetPassword").PerformClick();
            });
            Field<MenuItem>(_app, "_logAdminItem").PerformClick();

            // The token is four characters long and appears in the support label's text.
            Assert.Equal(4, pm.securityToken.Length);
            Assert.Contains(pm.securityToken, supportText);
            Assert.True(lockedAfterWrongCode);
            // One box for the wrong answer and one for the wrong code, both with the admin-login
            // caption.
            Assert.Equal(new[] { Resources.admin_login_title, Resources.admin_login_title }, boxes);
            Assert.True(pm.CurrentProfile.isParentMode);
            // After Reload the first recovered password is refused and the second is accepted.
            Assert.False(Reload().parentLogin("Neu456"));
            Assert.True(ProfileManager.getInstance().parentLogin("Neu789"));
        }

        [Fact]
        public void Quit_OnlyForParent_HidesIconAndEndsProgram()
        {
            FirstRun("Eltern123");
            MenuItem quit = Field<MenuItem>(_app, "_quitItem");
            NotifyIcon icon = Field<NotifyIcon>(_app, "_trayIcon");

            Assert.False(quit.Enabled);
            // Clicking while disabled changes nothing: canClose stays false and the icon stays
            // visible.
            quit.PerformClick();
            Assert.False(_app.canClose);
            Assert.True(icon.Visible);

            ProfileManager.getInstance().parentLogin("Eltern123");
            Assert.True(quit.Enabled);
            quit.PerformClick();
            // After the parent login, quitting sets canClose, hides the icon and lets the loop
            // end.
            Assert.True(_app.canClose);
            Assert.False(icon.Visible);
            Assert.True(RunEndsByItself(_app));
        }

        [Fact]
        public void ExitAndSessionEnd_ReachTheEventLog()
        {
            // The folder under the local event-log path named by MONO_EVENTLOG_TYPE, after its
            // "local:" prefix.
            string folder = Path.Combine(Environment.GetEnvironmentVariable("MONO_EVENTLOG_TYPE").Substring("local:".Length), "TeldaVik");
            // Returns every entry file's text, or none while the folder does not exist yet.
            Func<string[]> entries = () => Directory.Exists(folder) ? Directory.GetFiles(folder).Select(File.ReadAllText).ToArray() : new string[0];
            FirstRun("Eltern123");
            ProfileManager.getInstance().parentLogin("Eltern123");
            // Entries from before are kept aside, so only those added by this test are checked.
            string[] before = entries();

            // Mono raises no session events: the handler is called as SystemEvents would
            typeof(AppController).GetMethod("SystemEvents_SessionEnding", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(_app, new object[] { null, new SessionEndingEventArgs(SessionEndReasons.Logoff) });
            // Quitting as the parent is what writes the "ApplicationExit" entry, once the loop
            // ends.
            Field<MenuItem>(_app, "_quitItem").PerformClick();
            Assert.True(RunEndsByItself(_app));

            string added = string.Join("\n", entries().Except(before));
            Assert.Contains("SessionEnding Logoff", added);
            Assert.Contains("ApplicationExit", added);
        }

        /// <summary>
        /// A first start with the setup dialog filled in and confirmed.
        /// </summary>
        private void FirstRun(string password, bool autostart = true, int questionIndex = 1, string answer = "Bello")
        {
            // Starts from a reset environment, with the Run key created so that later OpenSubKey
            // calls find it.
            TestEnv.Reset();
            Registry.CurrentUser.CreateSubKey(RunKey).Dispose();
            // Registered before the controller is built, because building it shows setup on a
            // first start.
            TestEnv.WhenShown<frmSetup>(f =>
            {
                Ctl<TextBox>(f, "txtPassword").Text = password;
                Ctl<TextBox>(f, "txtPasswordConfirm").Text = password;
                Ctl<CheckBox>(f, "chkAutostart").Checked = autostart;
                Ctl<ComboBox>(f, "cmbSecurityQuestion").SelectedIndex = questionIndex;
                Ctl<TextBox>(f, "txtAnswer").Text = answer;
                Ctl<Button>(f, "btnOk").PerformClick();
            });
            _app = new AppController();
        }

        /// <summary>
        /// Ends the running client's visible traces and starts it afresh on the same config file and
        /// DNS state, as a new process would.
        /// </summary>
        private void Restart()
        {
            Stop(_app);
            Reload();
            _app = new AppController();
        }

        /// <summary>
        /// Runs the message loop as Program does and tells whether it ended without help (10 s at most).
        /// </summary>
        private static bool RunEndsByItself(ApplicationContext app)
        {
            bool timedOut = false;
            // A WinForms timer ticks on the UI thread, so after 10 s it can end the loop with
            // ExitThread and mark the run as timed out.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 10000 };
            timer.Tick += (s, e) => { timedOut = true; timer.Stop(); app.ExitThread(); };
            timer.Start();
            // Blocks until the controller or the timer ends the loop.
            Application.Run(app);
            timer.Dispose();
            return !timedOut;
        }

        /// <summary>
        /// Notes the caption of the next message box and closes it (Mono's message box is a Form of its own).
        /// </summary>
        private static void WhenMessageBox(List<string> captions)
        {
            // Polls from a background thread, because the modal box blocks the test thread until
            // it is closed.
            new Thread(() =>
            {
                // Up to 300 tries 100 ms apart; if no box appears, nothing is noted.
                for (int i = 0; i < 300; i++)
                {
                    Form box = null;
                    try
                    {
                        // Reading OpenForms while the UI thread changes it can throw; the catch
                        // then just polls again.
                        box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm" && f.Visible && f.IsHandleCreated);
                    }
                    catch (InvalidOperationException)
                    {
                    }
                    if (box != null)
                    {
                        // Runs on the UI thread that owns the box, noting the caption before
                        // closing it.
                        box.Invoke(new Action(() => { captions.Add(box.Text); box.Close(); }));
                        return;
                    }
                    Thread.Sleep(100);
                }
            }) { IsBackground = true }.Start();
        }

        private static void ClickLink(LinkLabel link)
        {
            // Raises the protected OnLinkClicked for the label's first link; Process.Start is not
            // intercepted here.
            typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
        }

    }
}
