namespace teldavik.dns.Properties {
    using System;


    /// <summary>
    ///   Eine stark typisierte Ressourcenklasse zum Suchen von lokalisierten Zeichenfolgen usw.
    ///   Von Hand geschrieben in der Form, die der Ressourcen-Generator erzeugt; die Texte stehen in Resources.resx.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }

        /// <summary>
        ///   Gibt die zwischengespeicherte ResourceManager-Instanz zurück, die von dieser Klasse verwendet wird.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("teldavik.dns.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Überschreibt die CurrentUICulture-Eigenschaft des aktuellen Threads für alle
        ///   Ressourcenzuordnungen, die diese stark typisierte Ressourcenklasse verwenden.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die TeldaVik lässt sich mit der Tastatur und mit einem Bildsc... ähnelt.
        /// </summary>
        internal static string access_info {
            get {
                return ResourceManager.GetString("access_info", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Barrierefreiheit ähnelt.
        /// </summary>
        internal static string access_title {
            get {
                return ResourceManager.GetString("access_title", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Antwort prüfen ähnelt.
        /// </summary>
        internal static string admin_check_answer {
            get {
                return ResourceManager.GetString("admin_check_answer", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Code prüfen ähnelt.
        /// </summary>
        internal static string admin_check_code {
            get {
                return ResourceManager.GetString("admin_check_code", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Passwort vergessen? ähnelt.
        /// </summary>
        internal static string admin_forgot_password {
            get {
                return ResourceManager.GetString("admin_forgot_password", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Eltern-Passwort: ähnelt.
        /// </summary>
        internal static string admin_login_password {
            get {
                return ResourceManager.GetString("admin_login_password", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Eltern-Anmeldung ähnelt.
        /// </summary>
        internal static string admin_login_title {
            get {
                return ResourceManager.GetString("admin_login_title", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Neues Eltern-Passwort: ähnelt.
        /// </summary>
        internal static string admin_new_password {
            get {
                return ResourceManager.GetString("admin_new_password", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Ihre Sicherheitsfrage: ähnelt.
        /// </summary>
        internal static string admin_recovery_question {
            get {
                return ResourceManager.GetString("admin_recovery_question", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Speichern und anmelden ähnelt.
        /// </summary>
        internal static string admin_set_password {
            get {
                return ResourceManager.GetString("admin_set_password", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Oder nennen Sie dem Support diesen Code: {0} ähnelt.
        /// </summary>
        internal static string admin_support_code {
            get {
                return ResourceManager.GetString("admin_support_code", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Code vom Support: ähnelt.
        /// </summary>
        internal static string admin_unlock_code {
            get {
                return ResourceManager.GetString("admin_unlock_code", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Willkommen im sicheren Netzwerk, Filter pausiert ähnelt.
        /// </summary>
        internal static string admin_welcome_i {
            get {
                return ResourceManager.GetString("admin_welcome_i", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Willkommen in der sicheren Domäne, Filter pausiert ähnelt.
        /// </summary>
        internal static string admin_welcome_n {
            get {
                return ResourceManager.GetString("admin_welcome_n", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Die Antwort ist falsch. ähnelt.
        /// </summary>
        internal static string admin_wrong_answer {
            get {
                return ResourceManager.GetString("admin_wrong_answer", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Der Code ist ungültig. ähnelt.
        /// </summary>
        internal static string admin_wrong_code {
            get {
                return ResourceManager.GetString("admin_wrong_code", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Abbrechen ähnelt.
        /// </summary>
        internal static string btn_cancel {
            get {
                return ResourceManager.GetString("btn_cancel", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Schließen ähnelt.
        /// </summary>
        internal static string btn_close {
            get {
                return ResourceManager.GetString("btn_close", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die OK ähnelt.
        /// </summary>
        internal static string btn_ok {
            get {
                return ResourceManager.GetString("btn_ok", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Die DNS-Einstellungen dieses Computers wurden verändert. ähnelt.
        /// </summary>
        internal static string config_has_changed_msg {
            get {
                return ResourceManager.GetString("config_has_changed_msg", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die DNS-Einstellungen verändert ähnelt.
        /// </summary>
        internal static string config_has_changed_title {
            get {
                return ResourceManager.GetString("config_has_changed_title", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Kinder Profil ähnelt.
        /// </summary>
        internal static string default_name_children_account {
            get {
                return ResourceManager.GetString("default_name_children_account", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Angemeldet als Kind: ähnelt.
        /// </summary>
        internal static string login_child {
            get {
                return ResourceManager.GetString("login_child", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Anmeldung ähnelt.
        /// </summary>
        internal static string login_msg {
            get {
                return ResourceManager.GetString("login_msg", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Angemeldet als Eltern ähnelt.
        /// </summary>
        internal static string login_parent {
            get {
                return ResourceManager.GetString("login_parent", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Passwort: ähnelt.
        /// </summary>
        internal static string login_password {
            get {
                return ResourceManager.GetString("login_password", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Profil: ähnelt.
        /// </summary>
        internal static string login_profile {
            get {
                return ResourceManager.GetString("login_profile", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Kind-Anmeldung ähnelt.
        /// </summary>
        internal static string login_title {
            get {
                return ResourceManager.GetString("login_title", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Das Passwort ist falsch. ähnelt.
        /// </summary>
        internal static string login_wrong_password {
            get {
                return ResourceManager.GetString("login_wrong_password", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Mit DynDNS meldet TeldaVik die öffentliche IP-Adresse die... ähnelt.
        /// </summary>
        internal static string mb_dyndns_warning {
            get {
                return ResourceManager.GetString("mb_dyndns_warning", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Hinweis zu DynDNS ähnelt.
        /// </summary>
        internal static string mb_dyndns_warning_title {
            get {
                return ResourceManager.GetString("mb_dyndns_warning_title", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Barrierefreiheit ähnelt.
        /// </summary>
        internal static string mnu_access {
            get {
                return ResourceManager.GetString("mnu_access", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Kind-Anmeldung ähnelt.
        /// </summary>
        internal static string mnu_child {
            get {
                return ResourceManager.GetString("mnu_child", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Eltern-Anmeldung ähnelt.
        /// </summary>
        internal static string mnu_login_parent {
            get {
                return ResourceManager.GetString("mnu_login_parent", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Beenden ähnelt.
        /// </summary>
        internal static string mnu_quit {
            get {
                return ResourceManager.GetString("mnu_quit", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Einstellungen ähnelt.
        /// </summary>
        internal static string mnu_settings {
            get {
                return ResourceManager.GetString("mnu_settings", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Ohne Autostart filtert TeldaVik nach einem Neustart erst,... ähnelt.
        /// </summary>
        internal static string network_warning {
            get {
                return ResourceManager.GetString("network_warning", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Wie hieß Ihr erstes Haustier? ähnelt.
        /// </summary>
        internal static string sec_question_1 {
            get {
                return ResourceManager.GetString("sec_question_1", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die In welcher Stadt wurden Sie geboren? ähnelt.
        /// </summary>
        internal static string sec_question_2 {
            get {
                return ResourceManager.GetString("sec_question_2", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Wie lautet der Geburtsname Ihrer Mutter? ähnelt.
        /// </summary>
        internal static string sec_question_3 {
            get {
                return ResourceManager.GetString("sec_question_3", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Wie hieß Ihre erste Schule? ähnelt.
        /// </summary>
        internal static string sec_question_4 {
            get {
                return ResourceManager.GetString("sec_question_4", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Wie heißt Ihr Lieblingsbuch? ähnelt.
        /// </summary>
        internal static string sec_question_5 {
            get {
                return ResourceManager.GetString("sec_question_5", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Eigene Frage ähnelt.
        /// </summary>
        internal static string sec_question_own {
            get {
                return ResourceManager.GetString("sec_question_own", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Altersstufe des Kindes: ähnelt.
        /// </summary>
        internal static string setup_age {
            get {
                return ResourceManager.GetString("setup_age", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Antwort: ähnelt.
        /// </summary>
        internal static string setup_answer {
            get {
                return ResourceManager.GetString("setup_answer", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die TeldaVik mit Windows starten ähnelt.
        /// </summary>
        internal static string setup_autostart {
            get {
                return ResourceManager.GetString("setup_autostart", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Willkommen bei TeldaVik! Legen Sie das Eltern-Passwort un... ähnelt.
        /// </summary>
        internal static string setup_intro {
            get {
                return ResourceManager.GetString("setup_intro", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Eigene Frage: ähnelt.
        /// </summary>
        internal static string setup_own_question {
            get {
                return ResourceManager.GetString("setup_own_question", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Eltern-Passwort: ähnelt.
        /// </summary>
        internal static string setup_password {
            get {
                return ResourceManager.GetString("setup_password", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Passwort wiederholen: ähnelt.
        /// </summary>
        internal static string setup_password_confirm {
            get {
                return ResourceManager.GetString("setup_password_confirm", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Die Passwörter stimmen nicht überein. Bitte geben Sie zwe... ähnelt.
        /// </summary>
        internal static string setup_password_mismatch {
            get {
                return ResourceManager.GetString("setup_password_mismatch", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Sicherheitsfrage: ähnelt.
        /// </summary>
        internal static string setup_security_question {
            get {
                return ResourceManager.GetString("setup_security_question", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Beim Start das Kind anmelden ähnelt.
        /// </summary>
        internal static string setup_start_as_child {
            get {
                return ResourceManager.GetString("setup_start_as_child", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die TeldaVik einrichten ähnelt.
        /// </summary>
        internal static string setup_title {
            get {
                return ResourceManager.GetString("setup_title", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Icon, ähnlich wie (Symbol).
        /// </summary>
        internal static System.Drawing.Icon teldaVik {
            get {
                object obj = ResourceManager.GetObject("teldaVik", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die TeldaVik DNS ähnelt.
        /// </summary>
        internal static string teldavik_dns {
            get {
                return ResourceManager.GetString("teldavik_dns", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die TeldaVik: ähnelt.
        /// </summary>
        internal static string tray_logged_in_as {
            get {
                return ResourceManager.GetString("tray_logged_in_as", resourceCulture);
            }
        }

        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die TeldaVik: nicht angemeldet ähnelt.
        /// </summary>
        internal static string tray_not_logged {
            get {
                return ResourceManager.GetString("tray_not_logged", resourceCulture);
            }
        }
    }
}
