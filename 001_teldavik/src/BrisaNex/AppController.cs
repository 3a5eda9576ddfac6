/*
 * Runs the tray application as the context of its message loop. The constructor parses
 * command-line arguments, wires the profile, DNS, dynamic DNS, keyboard and accessibility
 * singletons to its handlers, and then runs the whole startup sequence itself: first-run setup, a
 * check of the saved DNS configuration, the tray menu and the services, in that order. After that
 * everything is event driven. Profile changes switch DNS servers and menu rights between parent
 * and child, and DNS changes reapply the child's servers or pause filtering on a trusted domain or
 * network. Silent mode hides the icon, and Ctrl+J opens the tray menu.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using teldavik.dns.Config;
using teldavik.dns.Profile;
using teldavik.dns.Utils;
using teldavik.dns.UI;
using System.DirectoryServices.ActiveDirectory;
using System.Net;
using BrisaNex.UI;
using teldavik.dns.DnsWatcher;
using teldavik.dns;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Reflection;
using BrisaNex;

namespace BrisaNex
{
    class AppController : ApplicationContext
    {
        private ProfileManager _profileManager;
        private DnsConfigManager _dnsConfigManager;
        private DynDnsTeldavik _dynDnsTeldavik;
        private DnsChangeWatcherWin _dnsChangeWatcher;
        private AccessibilityHelper _accessibilityHelper;
        private GlobalKeyboardHook _globalKeyboardHook;
        private NotifyIcon _trayIcon;
        private static AppController _appController;
        /// <summary>
        /// Resource folder name passed to every setDnsForAge call.
        /// </summary>
        private string _defaultFolderToBundleRessources;
        private frmMessagePump _msgPump;
        /// <summary>
        /// Command-line values keyed by name without leading dashes, filled once in the
        /// constructor.
        /// </summary>
        private Dictionary<string, string> cmdArgs;
        internal Logger _logger;

        [DllImport("user32.dll", EntryPoint = "SetCursorPos")]
        private static extern bool SetCursorPos(int X, int Y);

        /// <summary>
        /// Returns the value given as name=value on the command line, or defaultValue when the name
        /// is absent; for example, "-ai=2" makes getArgument("ai", "OFF") return "2".
        /// </summary>
        public string getArgument(string name, string defaultValue = "")
        {
            string result = defaultValue;

            if (cmdArgs.ContainsKey(name)) {
               result = cmdArgs[name];
            }
            return result;
        }

        // the controller/context
        public AppController()
        {
            // extract any command line parameters
            cmdArgs = new Dictionary<string, string>();
            string[] args = Environment.GetCommandLineArgs();

            if (args.Length > 1)
            {
                // the first one, we assume, is always the path
                bool firstOne = true;
                foreach (string arg in args) {
                    if (firstOne) {
                        firstOne = false;
                    }
                    else
                    {
                        // An argument is kept only with exactly one '=': "--ac=x" becomes key ac
                        // with value x, because TrimStart removes every leading dash, while "flag"
                        // and "a=b=c" are dropped.
                        string[] arrArg = arg.Split('=');
                        if (arrArg.Length == 2) { 
                            cmdArgs.Add(arrArg[0].TrimStart('-'), arrArg[1]);
                        }
                    }
                }
            }
            _defaultFolderToBundleRessources = "teldavik.dns";
            _canClose = false;
            // Published before any service is created, because run() is called from this
            // constructor and getInstance must already return this object while startup runs.
            _appController = this;

            _profileManager = ProfileManager.getInstance();
            _profileManager.RessourceStrings = this.initializeResources();
            _profileManager.OnProfileChangedEvent += new EventHandler<ProfileChangedEventArgs>(_profileManager_OnProfileChangedEvent);
            _profileManager.OnSilentModeChangedEvent += new EventHandler<SilentModeChangedEventArgs>(_profileManager_OnSilentModeChangedEvent);
            // ProfileManager is given this class's domain and network test as a delegate.
            _profileManager.ddDelegate = new needDomainDeactivationDelegate(this.needDomainDeactivation);
            _accessibilityHelper = AccessibilityHelper.getInstance();
            _globalKeyboardHook = new GlobalKeyboardHook();
            _globalKeyboardHook.KeyboardPressed += this.GlobalKeyboardHook_KeyboardPressed;
            _dnsConfigManager = DnsConfigManagerWin.getInstance(DnsConfigManager.RunMode.Client, _logger);
            _dnsChangeWatcher = DnsChangeWatcherWin.getInstance(_dnsConfigManager);
            _dnsChangeWatcher.OnDnsChangedEvent += new EventHandler<DnsChangedEventArgs>(_dnsChangeWatcher_OnDnsChangedEvent);
            
            _dynDnsTeldavik = DynDnsTeldavik.getInstance();

            _msgPump = new frmMessagePump();
            _msgPump.Visible = false;
            _msgPump.Show();
           
            // The whole startup sequence, including any setup dialog, runs here inside the
            // constructor, before Program passes this context to Application.Run.
            run();
        }

        /// <summary>
        /// Tracks whether a Control key is held, using the hook's own key events.
        /// </summary>
        private bool ctrlDown = false;
        /// <summary>
        /// Opens the tray menu on Ctrl+J from anywhere: only events for J or either Control key are
        /// examined, and all others return at once.
        /// </summary>
        private void GlobalKeyboardHook_KeyboardPressed(object sender, GlobalKeyboardHookEventArgs e)
        {
            int iJKey = (int)System.Windows.Forms.Keys.J;
            int iCtrlKeyL = (int)System.Windows.Forms.Keys.LControlKey;
            int iCtrlKeyR = (int)System.Windows.Forms.Keys.RControlKey;
            int vkCode = e.KeyboardData.VirtualCode;

            if (vkCode != iJKey && vkCode != iCtrlKeyL && vkCode != iCtrlKeyR)
                return;
                
            // A Control key-down sets the flag and any other state of a Control key clears it, so
            // releasing one Control key clears the flag even while the other is still held.
            if (vkCode == iCtrlKeyR || vkCode == iCtrlKeyL)
            { 
                if (e.KeyboardState == GlobalKeyboardHook.KeyboardState.KeyDown)
                {
                    ctrlDown = true;
                }
                else
                { 
                ctrlDown = false;
                }
            }

            if (vkCode == iJKey && ctrlDown)
            {
                // NotifyIcon has no public way to open its menu, so its non-public ShowContextMenu
                // is found by reflection and invoked; the cursor is then moved to the top-left
                // corner of the icon's rectangle as given by TrayHelper.
                var mi = typeof(NotifyIcon).GetMethod("ShowContextMenu", BindingFlags.Instance | BindingFlags.NonPublic);
                mi.Invoke(_trayIcon, null);
                TrayHelper.RG r = TrayHelper.GetIconRect(_trayIcon);
                SetCursorPos(r.Left, r.Top);
            }
        }

        /// <summary>
        /// Fills only the default child name and the security question texts from the embedded
        /// resources.
        /// </summary>
        private i18nStrings initializeResources()
        {
            i18nStrings ress = new i18nStrings();
            ress.default_new_child = teldavik.dns.Properties.Resources.default_name_children_account;
            ress.sec_question_own = teldavik.dns.Properties.Resources.sec_question_own;
            ress.sec_question_1 = teldavik.dns.Properties.Resources.sec_question_1;
            ress.sec_question_2 = teldavik.dns.Properties.Resources.sec_question_2;
            ress.sec_question_3 = teldavik.dns.Properties.Resources.sec_question_3;
            ress.sec_question_4 = teldavik.dns.Properties.Resources.sec_question_4;
            ress.sec_question_5 = teldavik.dns.Properties.Resources.sec_question_5;
            return ress;
        }

        /// <summary>
        /// Returns the Active Directory domain of the current user, or an empty string when the
        /// lookup throws, as GetCurrentDomain does for a machine or account outside a domain.
        /// </summary>
        protected string findDomainForLoggedUser()
        {
            string domainName = "";
            try
            {
                Domain domain = Domain.GetCurrentDomain();
                if (domain != null)
                {
                    domainName = domain.Name;
                }
            }
            catch (Exception) { }
            return domainName;
        }
        protected System.Diagnostics.EventLog getLogger()
        {
            return new System.Diagnostics.EventLog("TeldaVik", ".", "TeldaVik");
        }

        /// <summary>
        /// Decides whether filtering pauses. It returns true when the user's domain equals
        /// domainToDeactivate exactly, with case counting. Otherwise it returns true when any
        /// address on an active interface has the same network address as ipNetworkToDeactivate,
        /// and false if neither matches. The domain test comes first and the first match wins.
        /// </summary>
        protected bool needDomainDeactivation(string domainToDeactivate, string ipNetworkToDeactivate, DnsConfigManager dnsConfigManager)
        {
            System.Diagnostics.EventLog eventLog = this.getLogger();
            string domainName = this.findDomainForLoggedUser();
            eventLog?.WriteEntry("domainName: " + domainName);
            eventLog?.WriteEntry("testdomainToDeactivate: " + domainToDeactivate);
            // if the user is known to a domain and the current domain-name matches with the shall
            // be deactivated domain
            if (domainName.Length > 0 && domainToDeactivate.Length > 0 && domainToDeactivate == domainName)
            {
                eventLog?.WriteEntry("ddf: matched domain-name");
                this.ShowDeactivationTooltip(teldavik.dns.Properties.Resources.admin_welcome_n, "Sicheres Netzwerk erkannt");
                return true;
            }
            // An empty network string skips the network test entirely.
            if (ipNetworkToDeactivate.Length > 0)
            {
                eventLog?.WriteEntry("ddf ipNetworkToDeactivate: " + ipNetworkToDeactivate);
                IPNetwork ipNetwork = IPNetwork.Parse(ipNetworkToDeactivate);
                string testNetworkIp = ipNetwork.Network.ToString();

                string[] interfaces = dnsConfigManager.findActiveInterfaces();
                foreach (string interfaceName in interfaces)
                {
                    string[] interfaceIps = dnsConfigManager.getIpByNamedInterface(interfaceName);
                    foreach (string interfaceIp in interfaceIps)
                    {
                        IPNetwork localNetwork = IPNetwork.Parse(interfaceIp);
                        string localNetworkIp = localNetwork.Network.ToString();
                        if (testNetworkIp == localNetworkIp)
                        {
                            eventLog?.WriteEntry("ddf: matched network: " + testNetworkIp + " = localNetwork: " + localNetwork);
                            this.ShowDeactivationTooltip(teldavik.dns.Properties.Resources.admin_welcome_i, "Sicheres Netzwerk erkannt");
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Silent mode hides the tray icon and leaving it shows the icon again; _trayIcon exists
        /// only after setupTrayIcon has run.
        /// </summary>
        private void _profileManager_OnSilentModeChangedEvent(object sender, SilentModeChangedEventArgs e)
        {
            this._trayIcon.Visible = !e.Mode;
        }

        /// <summary>
        /// On a trusted domain or network, enters silent mode and sets the FromYear99 servers once,
        /// skipping that reset while already silent. Otherwise it leaves silent mode and reapplies
        /// the servers for the current child's age, or FromYear99 while a parent is logged in. That
        /// branch reads CurrentProfile, so a profile must be current whenever the watcher fires.
        /// </summary>
        void _dnsChangeWatcher_OnDnsChangedEvent(object sender, DnsChangedEventArgs e)
        {
            ProfileManager profileManager = ProfileManager.getInstance();
            Profile curProfile = profileManager.CurrentProfile;
            if (profileManager.needDomainDeactivation(this._dnsConfigManager))
            {
                if (!profileManager.silentMode)
                {
                    profileManager.silentMode = true;
                    this._dnsConfigManager.setDnsForAge(Profile.AgeDefinition.FromYear99, _defaultFolderToBundleRessources, profileManager.strDnsSet);
                }
            }
            else
            {
                profileManager.silentMode = false;
                if (curProfile.isParentMode == false)
                {
                    this._dnsConfigManager.setDnsForAge(curProfile.age, _defaultFolderToBundleRessources, profileManager.strDnsSet);
                }
                else
                {
                    this._dnsConfigManager.setDnsForAge(Profile.AgeDefinition.FromYear99, _defaultFolderToBundleRessources, profileManager.strDnsSet);
                }
            }
        }

        public void run()
        {
            this.onReady(TReadyMode.NormalStartup);
        }

        /// <summary>
        /// Silent mode is decided before the dynamic DNS updater, the DNS watcher and the profile
        /// manager start, so all of them start with that mode already set.
        /// </summary>
        protected void start()
        {
            this.deleteAutostartProtection();
            if (this._profileManager.needDomainDeactivation(this._dnsConfigManager))
            {
                _profileManager.silentMode = true;
            }
            _dynDnsTeldavik.start(_profileManager.UseDynDns);
            _dnsChangeWatcher.start();
            _profileManager.start();
        }

        /// <summary>
        /// Removes one value under HKEY_CURRENT_USER. A missing key is skipped, and any error, such
        /// as DeleteValue throwing for a missing value, is swallowed.
        /// </summary>
        private void deleteRegKeysCurrentUser(string path, string valueName)
        {
            try
            {
                using (RegistryKey regAutoJustprog = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(path, true))
                {
                    if (regAutoJustprog != null)
                    {
                        regAutoJustprog.DeleteValue(valueName);
                    }
                }
            } catch (Exception) { }
        }

        /// <summary>
        /// Deletes the program's entries under Explorer's StartupApproved Run and Run32 keys, where
        /// Windows records that a user turned a startup entry off, so the autostart entry is not
        /// left disabled.
        /// </summary>
        private void deleteAutostartProtection()
        {
            this.deleteRegKeysCurrentUser("Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\StartupApproved\\Run", "SydaDor");
            this.deleteRegKeysCurrentUser("Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\StartupApproved\\Run32", "SydaDor");
        }

        public void ShowNoAutostartWarning()
        {
            MessageBox.Show(teldavik.dns.Properties.Resources.network_warning,teldavik.dns.Properties.Resources.teldavik_dns);
        }

        public static AppController getInstance()
        {
            return _appController;
        }

        /// <summary>
        /// Switches DNS and menu rights on login. For a parent, the DNS watcher is turned off
        /// before the default configuration is restored. For a child, the age servers are set first
        /// and only then is the watcher turned on, so the program's own DNS change always happens
        /// with the watcher disabled. A child login also refreshes the external address when
        /// dynamic DNS is enabled.
        /// </summary>
        protected void _profileManager_OnProfileChangedEvent(object sender, ProfileChangedEventArgs e)
        {
            if (e.ParentMode == true)
            {
                this._dnsChangeWatcher.setEnabledEvent(false);
                // These menu items exist only after setupTrayIcon, so a profile change must not be
                // raised before startup reaches it.
                this._logAdminItem.Enabled = false;
                this._logChildItem.Enabled = true;
                this._quitItem.Enabled = true;
                this._settingsItem.Enabled = true;
                this.ShowTooltip(teldavik.dns.Properties.Resources.login_msg, teldavik.dns.Properties.Resources.login_parent);
                this._dnsConfigManager.restoreDefaultConfiguration(false);
            }
            else
            {
                this._logAdminItem.Enabled = true;
                this._logChildItem.Enabled = true;
                this._quitItem.Enabled = false;
                this._settingsItem.Enabled = false;
                this.ShowTooltip(teldavik.dns.Properties.Resources.login_msg, teldavik.dns.Properties.Resources.login_child + " " + e.Profile.login);
                this._dnsConfigManager.setDnsForAge(e.Profile.age, this._defaultFolderToBundleRessources, _profileManager.strDnsSet);
                _dnsChangeWatcher.setEnabledEvent(true);
                if (_dynDnsTeldavik.Enabled)
                {
                    _dynDnsTeldavik.RetrieveExternalIp(true, true);
                }
            }
        }

        public enum TReadyMode {
            NormalStartup = 0,
            SetupCancelled =1,
            SetupDataConfirmed = 2
        };

        /// <summary>
        /// Becomes true only in mnuQuit, just before Application.Exit, and is read from outside
        /// through canClose.
        /// </summary>
        private bool _canClose;
        public bool canClose
        {
            get { return _canClose;  }
        }

        protected MenuItem _logAdminItem;
        protected MenuItem _logChildItem;
        protected MenuItem _quitItem;
        private MenuItem _accessItem;
        protected MenuItem _settingsItem;
        protected ContextMenu _contextMenu;

        /// <summary>
        /// Builds the menu in the order settings, parent login, child login, separator,
        /// accessibility, quit, then shows the icon with the not-logged-in text; the items are kept
        /// in fields so that profile changes can enable or disable them.
        /// </summary>
        protected void setupTrayIcon()
        {
            this._settingsItem = new MenuItem(teldavik.dns.Properties.Resources.mnu_settings, new EventHandler(this.mnuSettings));
            this._logAdminItem = new MenuItem(teldavik.dns.Properties.Resources.mnu_login_parent, new EventHandler(this.mnuLoginAdmin));
            this._logChildItem = new MenuItem(teldavik.dns.Properties.Resources.mnu_child, new EventHandler(this.mnuLoginChild));
            this._quitItem = new MenuItem(teldavik.dns.Properties.Resources.mnu_quit, new EventHandler(this.mnuQuit));
            this._accessItem = new MenuItem(teldavik.dns.Properties.Resources.mnu_access, new EventHandler(this.mnuAccess));
            MenuItem mnuItemSeparator = new MenuItem("-");
            _contextMenu = new ContextMenu(new MenuItem[] { this._settingsItem, this._logAdminItem, this._logChildItem, mnuItemSeparator, this._accessItem, this._quitItem });
            // tray icon
            this._trayIcon = new NotifyIcon()
            {
                Text = teldavik.dns.Properties.Resources.tray_not_logged,
                ContextMenu = this._contextMenu,
                Visible = true,
                Icon = teldavik.dns.Properties.Resources.teldaVik
            };
        }

        private void mnuAccess(object sender, EventArgs e)
        {
            frmAccess aw = new frmAccess();
            aw.ShowDialog();
            aw.Dispose();
        }

        /// <summary>
        /// With a screen reader active, the title and text are spoken as one line with newlines
        /// turned into spaces. Otherwise the tray text is updated and a balloon is shown for
        /// NotificationsDuration seconds; for example, 5 becomes 5000 ms.
        /// </summary>
        public void ShowTooltip(string tipTitle, string tipText)
        {
            if (this._accessibilityHelper.IsScreenreaderActive)
            {
                string ansage = "TeldaVik Benachrichtigung!  " + tipTitle + " " + tipText.Replace("\n", " ");
                this._accessibilityHelper.readTextToSpeech(ansage);
            }
            else
            {
                int currentTimeout = AccessibilityHelper.NotificationsDuration;
                currentTimeout *= 1000;
                // NotifyIcon.Text accepts at most 63 characters in .NET Framework and throws
                // beyond that, so the prefix plus tipText must stay within it.
                this._trayIcon.Text = teldavik.dns.Properties.Resources.tray_logged_in_as + " " + tipText;
                this._trayIcon.ShowBalloonTip(currentTimeout, tipTitle, tipText, ToolTipIcon.Info);
            }
        }

        public void ShowDeactivationTooltip(string tipText, string tipTitle = "Sicheres Netzwerk erkannt")
        {
            if (this._accessibilityHelper.IsScreenreaderActive)
            {
                this._accessibilityHelper.readTextToSpeech("TeldaVik Benachrichtigung!  " + tipTitle + " " + tipText.Replace("\n", " "));
            }
            else
            {
                this._trayIcon.ShowBalloonTip(AccessibilityHelper.NotificationsDuration * 1000, tipTitle, tipText, ToolTipIcon.Info);
            }
        }

        private void mnuLoginChild(object sender, EventArgs e)
        {
            frmLogin login = new frmLogin();
            login.ShowDialog();
        }

        private void mnuLoginAdmin(object sender, EventArgs e)
        {
            frmAdminLogin login = new frmAdminLogin();
            login.ShowDialog();
        }

        /// <summary>
        /// Saves under the key "_default_" only when the dialog closes with OK; for any other
        /// result nothing is saved here.
        /// </summary>
        private void mnuSettings(object sender, EventArgs e)
        {
            frmSettings settings = frmSettings.getInstance();
            DialogResult result = settings.ShowDialog();

            if (result == DialogResult.OK)
            {
                ProfileManager.getInstance().save_serialized("_default_");
            }
        }

        /// <summary>
        /// Only a parent, or a state with no current profile, may quit; during a child login this
        /// returns at once, in addition to the Quit item being disabled.
        /// </summary>
        private void mnuQuit(object sender, EventArgs e)
        {
            Profile curProfile = ProfileManager.getInstance ().CurrentProfile;
            if (curProfile != null && curProfile.isParentMode == false)
                return;
            
            // The icon is hidden before Exit so that it leaves the notification area with the
            // process.
            _canClose = true;
            _trayIcon.Visible = false;
            Application.Exit();
        }

        /// <summary>
        /// Runs the startup steps in order. On first run, the current DNS configuration is backed
        /// up before anything changes it, then either an unattended install runs or the setup
        /// dialog opens. Next come the exit and session handlers, the DNS integrity check, the tray
        /// icon and finally start().
        /// </summary>
        public void onReady(TReadyMode startMode = TReadyMode.NormalStartup)
        {
            if (_profileManager.FirstRun)
            {          
                _dnsChangeWatcher.backupDnsConfiguration(_profileManager);

                // Without an "ai" argument the value reads as OFF. When it is given, its value and
                // the "ac" value, which defaults to empty, go to setupAdminInstall.
                if (this.getArgument("ai", "OFF") != "OFF")
                {
                    _profileManager.setupAdminInstall(this._dnsConfigManager, Application.ExecutablePath, this.getArgument("ai", "1"), this.getArgument("ac", ""));
                }
                else
                {
                    frmSetup f = new frmSetup(this._dnsConfigManager);
                    // Abort ends the program. The tray icon is hidden only if it already exists,
                    // which on the constructor's pass it does not, since setupTrayIcon comes
                    // later. Program starts the message loop only after this constructor, so the
                    // loop's end is posted to it.
                    if (DialogResult.Abort == f.ShowDialog())
                    {
                        if (_trayIcon != null)
                        {
                            _trayIcon.Visible = false;
                        }
                        _msgPump.BeginInvoke(new Action(this.ExitThread));
                        return;
                    }
                }
            }
            Application.ApplicationExit += new EventHandler(this.Application_ApplicationExit);
            SystemEvents.SessionEnding += new SessionEndingEventHandler(this.SystemEvents_SessionEnding);
            SystemEvents.SessionEnded += new SessionEndedEventHandler(this.SystemEvents_SessionEnded);
            SystemEvents.UserPreferenceChanged += new UserPreferenceChangedEventHandler(this.SystemEvents_UserPreferenceChanged);

            // When the DNS configuration check fails, the user is asked, and only Yes restores the
            // backed-up configuration.
            if (_dnsChangeWatcher.checkForNonBrokenDnsConfiguration(_profileManager) == false)
            {
                DialogResult userResponse = System.Windows.Forms.MessageBox.Show(teldavik.dns.Properties.Resources.config_has_changed_msg, teldavik.dns.Properties.Resources.config_has_changed_title, System.Windows.Forms.MessageBoxButtons.YesNo);
                if (userResponse == DialogResult.Yes)
                { 
                    _dnsChangeWatcher.restoreDnsConfiguration(_profileManager);
                }
            }

            setupTrayIcon();
            start();
        }

        /// <summary>
        /// Only accessibility changes are forwarded to the helper; other categories are ignored.
        /// </summary>
        public void SystemEvents_UserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            if (e.Category == UserPreferenceCategory.Accessibility)
            {
                this._accessibilityHelper.informUserPreferenceChanged(e.Category);
            }
        }

        private void SystemEvents_SessionEnded(object sender, SessionEndedEventArgs e)
        {
            if (Environment.HasShutdownStarted)
            {
                this.writeToEventLog("SessionENDED ShutdownStarted - " + e.Reason.ToString());
            }
            else { 
                this.writeToEventLog("SessionENDED NOT ShutdownStarted - " + e.Reason.ToString());
            }
        }

        /// <summary>
        /// Only logoff and system shutdown are logged; other reasons pass without an entry.
        /// </summary>
        private void SystemEvents_SessionEnding(object sender, SessionEndingEventArgs e)
        {
            if (e.Reason == SessionEndReasons.Logoff)
            { 
                this.writeToEventLog("SessionEnding Logoff");
            }
            else if (e.Reason == SessionEndReasons.SystemShutdown)
            {
                this.writeToEventLog("SessionEnding SystemShutdown");
            }
        }

        private void Application_ApplicationExit(object sender, EventArgs e)
        {
            this.writeToEventLog("ApplicationExit");
        }

        public void writeToEventLog(string message)
        {
            this.getLogger().WriteEntry(message);
        }
    }
}
