/*
 * Drives the settings dialog end to end. Each test starts the program as a parent through
 * StartAsParent and opens the dialog from the tray item through OpenSettings. Controls are then
 * changed with Edit, Click or ClickLink, and the dialog is closed with its done button. The stored
 * values are then checked on the ProfileManager that Reload returns, or after Restart. Message
 * boxes are answered by WhenMessageBox's background thread, which has to be armed before the click
 * that shows the box, because that click returns only once the box is closed. Link clicks go into
 * the static Opened list through a Harmony prefix on Process.Start that is applied once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using HarmonyLib;
using BrisaNex.DataModel;
using BrisaNex.Support;
using BrisaNex.UI;
using Microsoft.Win32;
using SydaDor.DataModel;
using teldavik.dns.Profile;
using teldavik.dns.UI;
using Xunit;
using static BrisaNex.Tests.TestEnv;
using Resources = teldavik.dns.Properties.Resources;

namespace BrisaNex.Tests
{
    /// <summary>
    /// The settings dialog, opened as a parent from the tray's Settings item as the program does,
    /// one test per task. Edits are made as a user makes them: the field gets the focus, changes, and the
    /// focus leaves it (the dialog's bindings write back on leaving).
    /// </summary>
    public class SettingsTests : IDisposable
    {
        /// <summary>
        /// Run key under the current user; the autostart test reads the program's value here
        /// through RunValue.
        /// </summary>
        private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
        /// <summary>
        /// Controller of the running program; StartAsParent and Restart replace it, and Dispose
        /// stops it after each test.
        /// </summary>
        private AppController _app;

        public void Dispose()
        {
            // Runs after every test, failed ones included, so a test never leaves a tray
            // controller behind for the next one.
            Stop(_app);
        }

        [Fact]
        public void Accounts_AddRenamePasswordAgeDomain_ShowInListAndStartTab()
        {
            frmSettings first = null;
            StartAsParent();
            OpenSettings(f =>
            {
                first = f;
                // Adding names the new account after the default one with a " - 1" suffix, as the
                // assertion pins.
                Ctl<Button>(f, "addBtn").PerformClick();
                Assert.Equal(new[] { "Kinder Profil", "Kinder Profil - 1" }, Items(Ctl<ListBox>(f, "listBoxProfiles")));
                // The rename reaches both lists only because Edit moves the focus away afterwards;
                // the bindings write back on leaving.
                Edit(Ctl<TextBox>(f, "textBoxLoginname"), t => t.Text = "Anna");
                // The rename must not rebuild the dialog: getInstance still returns the form being
                // driven.
                Assert.Same(f, frmSettings.getInstance());
                Assert.Equal(new[] { "Kinder Profil", "Anna" }, Items(Ctl<ListBox>(f, "listBoxProfiles")));
                Assert.Equal(new[] { "Kinder Profil", "Anna" }, Items(Ctl<ComboBox>(f, "comboBoxProfiles")));
                Edit(Ctl<TextBox>(f, "textBoxPassword"), t => t.Text = "anna1");
                Assert.Equal(new[] { "ab 0 Jahre", "ab 6 Jahre", "ab 12 Jahre", "ab 16 Jahre" }, Items(Ctl<ComboBox>(f, "comboBoxAge")));
                // Index 2 is "ab 12 Jahre", which is stored as FromYear12, as checked after
                // Reload.
                Edit(Ctl<ComboBox>(f, "comboBoxAge"), c => c.SelectedIndex = 2);
                Edit(Ctl<TextBox>(f, "textBoxDynDnsDomain"), t => t.Text = "anna.dyn.example");
            });
            // the next visit gets a new window
            OpenSettings(f => Assert.NotSame(first, f));

            // The added account is at index 1 of the reloaded lists, after the default one.
            ProfileManager pm = Reload();
            Assert.Equal(new[] { "Kinder Profil", "Anna" }, pm.ProfilesSelectList);
            Assert.Equal(Profile.AgeDefinition.FromYear12, pm.ProfilesList[1].age);
            Assert.Equal("anna.dyn.example", pm.ProfilesList[1].domainAccount);
            // The password set in the dialog is the one that login accepts for the renamed
            // account.
            Assert.True(pm.login("Anna", "anna1"));
        }

        [Fact]
        public void Accounts_DeleteAsks_NoKeeps_YesDeletes_LastNeverDeleted()
        {
            List<string> boxes = new List<string>();
            StartAsParent();
            OpenSettings(f =>
            {
                ListBox list = Ctl<ListBox>(f, "listBoxProfiles");
                Ctl<Button>(f, "addBtn").PerformClick();
                // Armed before the click because the click does not return until the box is
                // closed; "No" keeps both accounts.
                WhenMessageBox(boxes, "No");
                Ctl<Button>(f, "delBtn").PerformClick();
                Assert.Equal(new[] { "Kinder Profil", "Kinder Profil - 1" }, Items(list));
                WhenMessageBox(boxes, "Yes");
                Ctl<Button>(f, "delBtn").PerformClick();
                Assert.Equal(new[] { "Kinder Profil" }, Items(list));
                Assert.Equal(new[] { "Kinder Profil" }, Items(Ctl<ComboBox>(f, "comboBoxProfiles")));
                // With one account left, "Yes" is answered but the default account stays in the
                // list.
                WhenMessageBox(boxes, "Yes");
                Ctl<Button>(f, "delBtn").PerformClick();
                Assert.Equal(new[] { "Kinder Profil" }, Items(list));
            });

            // Each of the three delete clicks, including the one on the last account, shows a box
            // with this caption.
            Assert.Equal(Enumerable.Repeat("Kinder Profil löschen", 3), boxes);
            Assert.Equal(new[] { "Kinder Profil" }, Reload().ProfilesSelectList);
        }

        [Fact]
        public void Settings_AdminPassword_IPv6_SecurityQuestion()
        {
            StartAsParent();
            OpenSettings(f =>
            {
                Tab(f, "settings");
                ComboBox questions = Ctl<ComboBox>(f, "cmbSecurityQuestion");
                TextBox ownQuestion = Ctl<TextBox>(f, "txtOwnQuestion");
                Assert.Equal(ProfileManager.getInstance().SecurityQuestions, Items(questions));
                // Index 1 was chosen in StartAsParent's setup; while a listed question is
                // selected, the own-question box is disabled.
                Assert.Equal(1, questions.SelectedIndex);
                Assert.False(ownQuestion.Enabled);
                Edit(Ctl<TextBox>(f, "textBoxAdminPassword"), t => t.Text = "Neu456");
                Assert.True(Ctl<CheckBox>(f, "checkBoxIPv6").Checked);
                Edit(Ctl<CheckBox>(f, "checkBoxIPv6"), c => c.Checked = false);
                // Index 0 is the entry that enables the own-question box.
                Edit(questions, c => c.SelectedIndex = 0);
                Assert.True(ownQuestion.Enabled);
                Edit(ownQuestion, t => t.Text = "Name der ersten Katze?");
                Edit(Ctl<TextBox>(f, "txtAnswer"), t => t.Text = "Minka");
            });

            ProfileManager pm = Reload();
            // After the save the setup password is refused and only the one typed in the dialog is
            // accepted.
            Assert.False(pm.parentLogin("Eltern123"));
            Assert.True(pm.parentLogin("Neu456"));
            Assert.False(pm.useIPv6);
            Assert.Equal(0, pm.questionIndex);
            Assert.Equal("Name der ersten Katze?", pm.ownQuestion);
            Assert.Equal("Minka", pm.answer);
        }

        [Fact]
        public void Start_AutostartOffWarnsAndRemovesValue_OnWritesIt_StartProfileChildOrParent()
        {
            List<string> boxes = new List<string>();
            StartAsParent();
            // Added before the dialog opens, so the start combo has an entry at index 1 to pick.
            ProfileManager.getInstance().addProfile("Anna", "", Profile.AgeDefinition.FromYear12);
            OpenSettings(f =>
            {
                Tab(f, "start");
                CheckBox autostart = Ctl<CheckBox>(f, "checkBoxAutostart");
                // StartAsParent's setup does not touch the autostart box, yet the option is on
                // here.
                Assert.True(autostart.Checked);
                WhenMessageBox(boxes);
                // Click raises OnClick, which toggles the box. Turning the option off shows a box
                // with this caption and removes the Run value at once, before OK is pressed.
                Edit(autostart, c => Click(c));
                Assert.Null(RunValue());
                Assert.Equal(new[] { Resources.teldavik_dns }, boxes);
                // The second click turns autostart on again and writes the executable path back
                // into the Run value.
                Edit(autostart, c => Click(c));
                Assert.Equal(Application.ExecutablePath, RunValue());
                Ctl<RadioButton>(f, "radLoginChild").PerformClick();
                // Index 1 is Anna, the account added above, chosen as the child account to start
                // with.
                Edit(Ctl<ComboBox>(f, "comboBoxProfiles"), c => c.SelectedIndex = 1);
            });

            // After Restart the chosen child account is logged in, so the parent logs in again to
            // enable the Settings item that OpenSettings checks.
            Restart();
            Assert.Equal("Anna", ProfileManager.getInstance().CurrentProfile.login);
            Assert.True(ProfileManager.getInstance().parentLogin("Eltern123"));
            OpenSettings(f =>
            {
                Tab(f, "start");
                Assert.True(Ctl<RadioButton>(f, "radLoginChild").Checked);
                Assert.Equal(1, Ctl<ComboBox>(f, "comboBoxProfiles").SelectedIndex);
                Ctl<RadioButton>(f, "radLoginParent").PerformClick();
                // Choosing the parent start disables the account combo.
                Assert.False(Ctl<ComboBox>(f, "comboBoxProfiles").Enabled);
            });

            Restart();
            Assert.True(ProfileManager.getInstance().CurrentProfile.isParentMode);
            Assert.True(ProfileManager.getInstance().Autostart);
        }

        [Fact]
        public void DynDns_WarnsOnClick_SavesAccountAndInterval_ListFollowsModelTable()
        {
            List<string> boxes = new List<string>();
            StartAsParent();
            ConfigurationModel model = new ConfigurationModel(ProfileManager.getInstance());
            // Builds the expected values by setting each index from 0 to 6 on a separate model and
            // reading back DynDnsInterval. The combo's items must give the same values in the same
            // order.
            int[] table = Enumerable.Range(0, 7).Select(i => { model.DynDnsIntervalIndex = i; return model.DynDnsInterval; }).ToArray();
            OpenSettings(f =>
            {
                Tab(f, "dyndns");
                ComboBox interval = Ctl<ComboBox>(f, "comboBoxDynDnsInterval");
                // The items are TInterval objects, and their Value carries the interval.
                Assert.Equal(table, interval.Items.Cast<TInterval>().Select(i => i.Value));
                WhenMessageBox(boxes);
                // Turning the option on shows the warning box and enables the group that holds the
                // account fields.
                Edit(Ctl<CheckBox>(f, "checkBoxDynDns"), c => Click(c));
                Assert.Equal(new[] { Resources.mb_dyndns_warning_title }, boxes);
                Assert.True(Ctl<GroupBox>(f, "groupBoxDynDNS").Enabled);
                // textBox2 takes the login and textBox1 the password, as the assertions after
                // Reload show.
                Edit(Ctl<TextBox>(f, "textBox2"), t => t.Text = "familie");
                Edit(Ctl<TextBox>(f, "textBox1"), t => t.Text = "geheim");
                Edit(interval, c => c.SelectedIndex = 5);
            });

            ProfileManager pm = Reload();
            Assert.True(pm.UseDynDns);
            Assert.Equal("familie", pm.DynDnsLogin);
            Assert.Equal("geheim", pm.DynDnsPassword);
            // The stored interval is the chosen index, 5, not the value at that index in the
            // table.
            Assert.Equal(5, pm.DynDnsInterval);
        }

        [Fact]
        public void Help_FourLinksOpenTheirAddresses()
        {
            StartAsParent();
            OpenSettings(f =>
            {
                Tab(f, "helpinfo");
                // Each link goes through ClickLink, so the address is recorded rather than opened.
                foreach (string name in new[] { "faqLink", "usageLink", "dataPolicyLink", "imprintLink" })
                {
                    ClickLink(Ctl<LinkLabel>(f, name));
                }
            });

            // Opened is shared by the whole run. In this class only this test clicks links, so the
            // list holds just these four addresses in click order.
            Assert.Equal(new[]
            {
                "https://www.familyfilter.example/faq/",
                "https://www.familyfilter.example/nutzungsbedingungen/",
                "https://www.familyfilter.example/datenschutz/",
                "https://www.familyfilter.example/impressum/"
            }, Opened);
        }

        [Fact]
        public void AdminInstallTab_OnlyForAdminInstall_SavesTrustedDomainNetworkAndSwitch()
        {
            StartAsParent();
            // Without the admin-install flag, no page with this name exists in the tab control.
            OpenSettings(f => Assert.Empty(Ctl<TabControl>(f, "tabControl").TabPages.Cast<TabPage>().Where(p => p.Name == "tabPageAdminInstall")));

            // The flag is saved, and the program is restarted so that the dialog is built with the
            // page. The restart leaves a child logged in, so the parent logs in again.
            ProfileManager.getInstance().isAdminInstall = true;
            ProfileManager.getInstance().save_serialized();
            Restart();
            Assert.True(ProfileManager.getInstance().parentLogin("Eltern123"));
            OpenSettings(f =>
            {
                Tab(f, "tabPageAdminInstall");
                // The box turns on the domain deactivation feature that the assertions check after
                // Reload.
                Edit(Ctl<CheckBox>(f, "chkDeactivation"), c => Click(c));
                Edit(Ctl<TextBox>(f, "txtDeactDomain"), t => t.Text = "schule.example");
                Edit(Ctl<TextBox>(f, "txtDeactIPNet"), t => t.Text = "198.51.100.0/24");
            });

            ProfileManager pm = Reload();
            Assert.True(pm.hasDomainDeactivationFeature);
            Assert.Equal("schule.example", pm.domainToDeactivate);
            Assert.Equal("198.51.100.0/24", pm.ipNetworkToDeactivate);
        }

        [Fact]
        public void Ok_SavesToConfig_NextStartShowsSavedValues_EasyLanguageFollowsTab()
        {
            List<string> texts = new List<string>();
            StartAsParent();
            OpenSettings(f =>
            {
                // Renames the default account to Ben; its age stays as setup left it, shown later
                // as "ab 12 Jahre".
                Edit(Ctl<TextBox>(f, "textBoxLoginname"), t => t.Text = "Ben");
                Tab(f, "settings");
                Edit(Ctl<TextBox>(f, "txtAnswer"), t => t.Text = "Minka");
                Tab(f, "dyndns");
                Edit(Ctl<TextBox>(f, "textBox2"), t => t.Text = "familie");
                Edit(Ctl<ComboBox>(f, "comboBoxDynDnsInterval"), c => c.SelectedIndex = 4);
                TabControl tabs = Ctl<TabControl>(f, "tabControl");
                // Visits every tab and clicks the single button inside the easy-language control;
                // each click shows a box whose text, not its caption, is noted.
                for (int i = 0; i < tabs.TabCount; i++)
                {
                    tabs.SelectedIndex = i;
                    // Armed again for each tab, because each thread handles one box and then ends.
                    WhenMessageBox(texts, text: true);
                    Ctl<ucEasyLanguage>(f, "ucEasyLanguage1").Controls.OfType<Button>().Single().PerformClick();
                }
            });
            // The tabs give the texts el-settings-1 to el-settings-5 in tab order, so this also
            // pins the tab count at five for an install without the admin flag.
            Assert.Equal(Enumerable.Range(1, 5).Select(i => Resources.ResourceManager.GetString("el-settings-" + i)), texts);

            Restart();
            Assert.True(ProfileManager.getInstance().parentLogin("Eltern123"));
            OpenSettings(f =>
            {
                Assert.Equal(new[] { "Ben" }, Items(Ctl<ListBox>(f, "listBoxProfiles")));
                Assert.Equal("Ben", Ctl<TextBox>(f, "textBoxLoginname").Text);
                Assert.Equal("ab 12 Jahre", Ctl<ComboBox>(f, "comboBoxAge").Text);
                Assert.Equal("Minka", Ctl<TextBox>(f, "txtAnswer").Text);
                Assert.Equal("familie", Ctl<TextBox>(f, "textBox2").Text);
                // SelectedValue is the interval value at the saved index 4, which is 1440.
                Assert.Equal(1440, Ctl<ComboBox>(f, "comboBoxDynDnsInterval").SelectedValue);
                Assert.True(Ctl<CheckBox>(f, "checkBoxAutostart").Checked);
            });
        }

        /// <summary>
        /// A first start through the setup dialog, then the parent's login, which enables the Settings item.
        /// </summary>
        private void StartAsParent()
        {
            TestEnv.Reset();
            // Creates the Run key if it is missing, so RunValue's OpenSubKey gets a key and not
            // null.
            Registry.CurrentUser.CreateSubKey(RunKey).Dispose();
            // Registered before the controller is built, because building it shows the setup
            // dialog on a first start.
            TestEnv.WhenShown<frmSetup>(f =>
            {
                Ctl<TextBox>(f, "txtPassword").Text = "Eltern123";
                Ctl<TextBox>(f, "txtPasswordConfirm").Text = "Eltern123";
                Ctl<ComboBox>(f, "cmbSecurityQuestion").SelectedIndex = 1;
                Ctl<TextBox>(f, "txtAnswer").Text = "Bello";
                Ctl<Button>(f, "btnOk").PerformClick();
            });
            _app = new AppController();
            // The parent login enables the tray's Settings item that OpenSettings requires.
            Assert.True(ProfileManager.getInstance().parentLogin("Eltern123"));
        }

        /// <summary>
        /// Clicks the tray's Settings item, runs drive in the open dialog and closes it with OK, which saves.
        /// A failure inside closes the dialog and is raised here.
        /// </summary>
        private void OpenSettings(Action<frmSettings> drive)
        {
            // Reads the controller's private menu item by name.
            MenuItem item = Field<MenuItem>(_app, "_settingsItem");
            Assert.True(item.Enabled);
            Exception failure = null;
            TestEnv.WhenShown<frmSettings>(f =>
            {
                try
                {
                    drive(f);
                    // Focusing OK first makes any control that still holds the focus leave it, so
                    // its binding writes back before the click saves.
                    Button ok = Ctl<Button>(f, "doneBtn");
                    ok.Focus();
                    ok.PerformClick();
                }
                catch (Exception e)
                {
                    failure = e;
                    // Closing without OK saves nothing and ends the dialog, so PerformClick below
                    // returns.
                    f.Close();
                }
            });
            item.PerformClick();
            if (failure != null)
            {
                // Rethrown with the original as the inner exception, so the failure and its stack
                // are kept.
                throw new Exception("in the settings dialog", failure);
            }
        }

        /// <summary>
        /// Stops the controller, reloads and builds a new one; the tests log the parent in again
        /// where they need Settings.
        /// </summary>
        private void Restart()
        {
            Stop(_app);
            Reload();
            _app = new AppController();
        }

        private static object RunValue()
        {
            using (RegistryKey run = Registry.CurrentUser.OpenSubKey(RunKey))
            {
                // Null when the program has no value under the Run key.
                return run.GetValue("SydaDor");
            }
        }

        private static void Tab(frmSettings f, string name)
        {
            TabControl tabs = Ctl<TabControl>(f, "tabControl");
            // Pages are picked by Name, such as "settings" or "tabPageAdminInstall", not by
            // caption.
            tabs.SelectedTab = tabs.TabPages[name];
        }

        /// <summary>
        /// The user's edit: focus the control, change it, leave it (to the tab control). Mono's focus arrives
        /// through the X server, so the first one in a new window may need the events pumped.
        /// </summary>
        private static void Edit<T>(T control, Action<T> change) where T : Control
        {
            // Tries the focus up to 100 times, 20 ms apart (about 2 s), pumping events between
            // tries.
            for (int i = 0; i < 100 && !control.Focus(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            // Fails the test here if the focus never arrived, rather than letting the change go
            // unsaved without notice.
            Assert.True(control.Focused);
            change(control);
            // Leaving is done by focusing the form's tab control, which makes the edited control
            // lose the focus and write back.
            Ctl<TabControl>(control.FindForm(), "tabControl").Focus();
        }

        private static void Click(Control c)
        {
            // Raises the protected OnClick by reflection, so the Click handlers run as for a mouse
            // click; on a check box this also toggles Checked.
            typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, new object[] { EventArgs.Empty });
        }

        private static string[] Items(ListControl list)
        {
            // ListControl has no Items of its own, so each type is cast, and anything that is not
            // a ListBox is taken to be a ComboBox.
            IList<object> items = list is ListBox ? ((ListBox)list).Items.Cast<object>().ToList() : ((ComboBox)list).Items.Cast<object>().ToList();
            // GetItemText gives the text as displayed, so TInterval and other objects compare as
            // their shown strings.
            return items.Select(list.GetItemText).ToArray();
        }

        /// <summary>
        /// Notes the caption (or the text) of the next message box and closes it, with the named button if one is given.
        /// </summary>
        private static void WhenMessageBox(List<string> notes, string button = null, bool text = false)
        {
            // Polls from a background thread because the modal box blocks the test thread until it
            // is closed.
            new Thread(() =>
            {
                // Up to 300 tries 100 ms apart, about 30 s; if no box appears, nothing is noted
                // and the thread ends.
                for (int i = 0; i < 300; i++)
                {
                    Form box = null;
                    try
                    {
                        // Finds Mono's message box form by its type name, visible and with a
                        // handle so that Invoke can reach it. Reading OpenForms while the UI
                        // thread changes it can throw, and the catch then just polls again.
                        box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm" && f.Visible && f.IsHandleCreated);
                    }
                    catch (InvalidOperationException)
                    {
                    }
                    if (box != null)
                    {
                        // Invoke runs the reading and closing on the UI thread that owns the box.
                        box.Invoke(new Action(() =>
                        {
                            // In text mode the private msgbox_text field gives the message body;
                            // otherwise the caption is noted.
                            notes.Add(text ? (string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box) : box.Text);
                            if (button == null)
                            {
                                box.Close();
                            }
                            else
                            {
                                // Single throws inside Invoke if no button, or more than one,
                                // carries this text.
                                box.Controls.OfType<Button>().Single(b => b.Text == button).PerformClick();
                            }
                        }));
                        return;
                    }
                    Thread.Sleep(100);
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Static because the Harmony prefix is a static method and stays in place for the rest of
        /// the run.
        /// </summary>
        private static readonly List<string> Opened = new List<string>();
        /// <summary>
        /// Set once the patch is applied, so later clicks reuse it.
        /// </summary>
        private static bool _startPatched;

        /// <summary>
        /// Harmony prefix: returning false skips the original Process.Start, and true lets it run.
        /// </summary>
        private static bool RecordStart(ProcessStartInfo startInfo)
        {
            // other processes, such as the stand-ins', still start
            if (!startInfo.FileName.StartsWith("https://"))
            {
                return true;
            }
            Opened.Add(startInfo.FileName);
            return false;
        }

        /// <summary>
        /// Clicks a link with Process.Start(ProcessStartInfo) recorded instead of run: Debian's Mono hands no
        /// address to a browser, so the call itself is what can be seen. Process.Start is patched once for the
        /// whole run: patched and unpatched again for each click, it now and then crashed Mono.
        /// </summary>
        private static void ClickLink(LinkLabel link)
        {
            if (!_startPatched)
            {
                // Patches the Process.Start overload that takes a ProcessStartInfo, with
                // RecordStart as its prefix.
                new Harmony("BrisaNex.Tests").Patch(typeof(Process).GetMethod("Start", new[] { typeof(ProcessStartInfo) }), new HarmonyMethod(typeof(SettingsTests), nameof(RecordStart)));
                _startPatched = true;
            }
            // Raises the protected OnLinkClicked for the label's first link, which runs its
            // LinkClicked handlers.
            typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
        }

    }
}
