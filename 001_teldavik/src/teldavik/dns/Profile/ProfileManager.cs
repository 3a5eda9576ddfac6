/*
 * Keeps the program's persistent state in one process-wide object: child profiles, the salted
 * admin password hash, DNS set, dynamic DNS, recovery question, admin-install and
 * domain-deactivation settings, and a backup of the machine's DNS interfaces. The constructor
 * loads the encrypted JSON file, and every change is written back by save_serialized, which stores
 * a SHA-256 digest of the data object that load_serialized checks before trusting the file. Setup
 * either runs createInitialProfilFromSetup directly or goes through setupAdminInstall, which reads
 * an INI file first. After loading, start or one of the login methods picks the current profile
 * and raises OnProfileChangedEvent, which stays silent while silentMode is on.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using teldavik.dns.Profile;
using System.Json;
using System.IO;
using teldavik.dns.Config;
using teldavik.dns.Utils;
using Microsoft.Win32;
using System.Management;

namespace teldavik.dns.Profile
{
    public class ProfileManager
    {
        public event EventHandler<ProfileChangedEventArgs> OnProfileChangedEvent;
        public event EventHandler<SilentModeChangedEventArgs> OnSilentModeChangedEvent;
        /// <summary>
        /// Called by needDomainDeactivation with the configured domain and IP network; it stays
        /// null until a caller assigns it.
        /// </summary>
        public needDomainDeactivationDelegate ddDelegate;

        /// <summary>
        /// Filled on first access to SecurityQuestions. RessourceStrings must be set before then.
        /// </summary>
        protected List<string> _listSecurityQuestions;
        protected string _securityToken = "";
        protected string _securityTokenSalted = "";
        protected String _dnsPremiumSet = "public";

        protected Profile _currentProfile;
        protected List<Profile> _profiles;
        protected String _profile_storage_file;
        public i18nStrings RessourceStrings { get; set; }

        protected static ProfileManager s_profileManager;

        /// <summary>
        /// Index into _profiles of the profile to start into; -1 means none, and start() then falls
        /// back to StandardProfile.
        /// </summary>
        protected short _startAsChildIndex;

        /// <summary>
        /// Backup of the machine's DNS interface settings, filled by
        /// loadDefaultMaschineDnsConfiguration and stored in the same file under the "data" object,
        /// so the digest covers it.
        /// </summary>
        protected Config.DnsConfiguration _dnsConfiguration;

        // security-question
        protected int _questionIndex;
        protected string _ownQuestion;
        protected string _answer;

        // maschine settings
        protected bool _hasDomainDeactivationFeature;

        protected string _domainToDeactivate;
        protected string _ipNetworkToDeactivate;


        // remote settings
        protected bool _isAdminInstall;
        /// <summary>
        /// Holds the "pin" value from the setup INI file, exposed as uninstallHash and saved under
        /// adminConfig.
        /// </summary>
        protected string _uninstallPin;
        /// <summary>
        /// Read through DeinstallOverrule, which uses it only when _isAdminInstall is set.
        /// </summary>
        protected string _deinstallSet;

        // non modifiable
        protected bool _silentMode;

        // constants
        protected const int hoursValid = 2 * 60 * 60;
        protected const int tokenLength = 6;

        /// <summary>
        /// The fields are set to defaults first and load_serialized runs last, so any value found
        /// in the file overrides them. Its result is ignored, so a missing, corrupted or tampered
        /// file leaves the defaults in place.
        /// </summary>
        protected ProfileManager()
        {
            _silentMode = false;
            _isAdminInstall = false;
            _uninstallPin = "";
            _deinstallSet = "default";
            _domainToDeactivate = "";
            _ipNetworkToDeactivate = "";
            _hasDomainDeactivationFeature = false;
            _securityToken = "";
            _profiles = new List<Profile>();
            _currentProfile = null;
            // The storage path is the per-user application data folder that SpecialFolder returns,
            // with "config.dat" appended.
            _profile_storage_file = SpecialFolder.appDataFolder("dns", "teldavik") + "config.dat";
            _useDynDns = false;
            _dynDnsLogin = "";
            _dynDnsPassword = "";
            _dynDnsDomain = "";
            _dynDnsInterval = 0;
            _startAsChildIndex = -1;
            _dnsConfiguration = new DnsConfiguration();
            _dnsPremiumSet = "public";
            load_serialized();
        }

        public String strDnsSet
        {
            get
            {
                return _dnsPremiumSet;
            }
        }

        public bool silentMode
        {
            get
            {
                return _silentMode;
            }
            // The event is raised on every assignment, even when the value does not change.
            set
            {
                _silentMode = value;
                RaiseSilentModeChangedEvent(new SilentModeChangedEventArgs(value));
            }
        }



        public bool needDomainDeactivation(DnsConfigManager dnsConfigManager)
        {
            // Short-circuits, so the delegate runs only when the feature is on and a handler is
            // assigned. The delegate decides, from the domain, the IP network and the current DNS
            // configuration, whether deactivation applies.
            return hasDomainDeactivationFeature && ddDelegate != null && ddDelegate(this.domainToDeactivate, this.ipNetworkToDeactivate, dnsConfigManager);
        }

        public bool hasDomainDeactivationFeature
        {
            get
            {
                return _hasDomainDeactivationFeature;
            }
            set
            {
                _hasDomainDeactivationFeature = value;
            }
        }

        public String domainToDeactivate
        {
            get
            {
                return _domainToDeactivate;
            }
            set
            {
                _domainToDeactivate = value;
            }
        }

        public String ipNetworkToDeactivate
        {
            get
            {
                return _ipNetworkToDeactivate;
            }
            set
            {
                _ipNetworkToDeactivate = value;
            }
        }

        public bool isAdminInstall
        {
            get
            {
                return _isAdminInstall;
            }
            set
            {
                _isAdminInstall = value;
            }
        }

        public String uninstallHash
        {
            get
            {
                return _uninstallPin;
            }
            set
            {
                _uninstallPin = value;
            }
        }

        public String deinstallSet
        {
            get
            {
                return _deinstallSet;
            }
            set
            {
                _deinstallSet = value;
            }
        }

        public List<String> SecurityQuestions
        {
            get
            {
                if (_listSecurityQuestions == null)
                {
                    setupSecurityQuestions();
                }
                return _listSecurityQuestions;
            }
        }

        /// <summary>
        /// Order matters: index 0 is the user's own question, and 1 to 5 are the fixed ones that
        /// questionIndex refers to.
        /// </summary>
        public void setupSecurityQuestions()
        {
            _listSecurityQuestions = new List<string>();
            _listSecurityQuestions.Add(RessourceStrings.sec_question_own);
            _listSecurityQuestions.Add(RessourceStrings.sec_question_1);
            _listSecurityQuestions.Add(RessourceStrings.sec_question_2);
            _listSecurityQuestions.Add(RessourceStrings.sec_question_3);
            _listSecurityQuestions.Add(RessourceStrings.sec_question_4);
            _listSecurityQuestions.Add(RessourceStrings.sec_question_5);
        }

        private String addSaltToToken(String token)
        {
            var sb = new StringBuilder(token);
            sb.Replace("1", "A").Replace("2", "B").Replace("3", "C").Replace("4", "D").Replace("5", "E").Replace("6", "F").Replace("7", "G").Replace("8", "H").Replace("9", "I").Replace("0", "J");
            var token_salted = "TELDAVIK" + token + "FLSEL";
            return token_salted;
        }

        /// <summary>
        /// Any exception from ComputeTotp, such as a token that is not a number, yields false
        /// instead of propagating.
        /// </summary>
        public bool verifyTotp(String testValue)
        {
            try
            {
                var s = this.ComputeTotp(_securityToken);
                return s == testValue;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Combines the PIN with the local date, yyMMdd read as a number, and with the four-digit
        /// year: floor(pin * (yyMMdd / π) * 0.00014805 - year / 2). The result changes at local
        /// midnight and the PIN must parse as a number, otherwise double.Parse throws.
        /// </summary>
        public String ComputeTotp(String externalPin)
        {
            DateTime myDateTime = DateTime.Now;
            var fourDigits_A = double.Parse(externalPin);
            var todayAsNumber = double.Parse(myDateTime.ToString("yyMMdd"));
            var fourDigits_B = double.Parse(myDateTime.ToString("yyyy"));
            var bz_one = Math.PI;
            var bz_two = 0.00014805;
            var temp_number = Math.Floor(((fourDigits_A * (todayAsNumber / bz_one)) * bz_two) - (fourDigits_B / 2));
            return temp_number.ToString();
        }

        public DnsConfiguration BackupConfiguration
        {
            get { return _dnsConfiguration; }
        }

        /// <summary>
        /// Creates the single instance on first call, which loads the file right away.
        /// </summary>
        public static ProfileManager getInstance()
        {
            if (s_profileManager == null)
            {
                s_profileManager = new ProfileManager();
            }
            return s_profileManager;
        }

        /// <summary>
        /// Logins are returned in the same order as _profiles, so an index chosen from this list
        /// addresses the same profile in removeProfile or StartAsChildIndex.
        /// </summary>
        public List<String> ProfilesSelectList
        {
            get
            {
                List<String> profilesSelectList = new List<String>();
                foreach (Profile p in _profiles)
                {
                    profilesSelectList.Add(p.login);
                }
                return profilesSelectList;
            }
        }

        /// <summary>
        /// Returns the internal list itself, so changes made by callers alter the manager's
        /// profiles.
        /// </summary>
        public List<Profile> ProfilesList
        {
            get
            {
                return _profiles;
            }
        }

        protected virtual void RaiseSilentModeChangedEvent(SilentModeChangedEventArgs e)
        {
            OnSilentModeChangedEvent?.Invoke(this, e);
        }

        /// <summary>
        /// All profile-change notifications pass through here, which is how silent mode suppresses
        /// them.
        /// </summary>
        protected virtual void RaiseProfileChangedEvent(ProfileChangedEventArgs e)
        {
            if (!silentMode)
            {
                OnProfileChangedEvent?.Invoke(this, e);
            }
        }

        /// <summary>
        /// Picks the startup profile. In silent mode it is always the parent profile. Otherwise,
        /// with StartAsChild set, it uses the stored index when it lies within 0 to Count-1, or
        /// else StandardProfile (for example with the default -1). Without StartAsChild it uses the
        /// parent profile.
        /// </summary>
        public bool start()
        {
            if (silentMode)
            {
                _currentProfile = makeParentProfile();
            }
            else
            {
                if (this.StartAsChild)
                {
                    int i = this._startAsChildIndex;
                    if (i >= 0 && i < this._profiles.Count)
                    {
                        _currentProfile = this._profiles[i];
                    }
                    else
                    {
                        _currentProfile = this.StandardProfile;
                    }
                }
                else
                {
                    _currentProfile = makeParentProfile();
                }
            }
            RaiseProfileChangedEvent(new ProfileChangedEventArgs(false, _currentProfile));
            return true;
        }

        public void loadDefaultMaschineDnsConfiguration(DnsConfigManager dnsConfigManager)
        {
            // Replaces the DNS backup with the current list of all interfaces; it is persisted
            // only on the next save_serialized.
            _dnsConfiguration.config = dnsConfigManager.listAllInterfaces(true);
        }

        /// <summary>
        /// Returns true for an empty string, so callers must check emptiness themselves, as the
        /// security-token check does.
        /// </summary>
        private bool DigitsOnly(string s)
        {
            foreach (char r in s)
            {
                if (r < '0' || r > '9')
                {
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Returns false when the JSON does not parse or the digest does not match, leaving fields
        /// as they were. A missing file sets first-run defaults instead and returns true. Any other
        /// failure, such as a missing "data", "config" or "profiles" key, propagates as an
        /// exception.
        /// </summary>
        public bool load_serialized(String filename = "_default_")
        {
            var needsUpdate = false;
            if (filename == "_default_")
            {
                filename = _profile_storage_file;
            }

            if (File.Exists(filename))
            {
                // Open the stream and read it back.
                StringBuilder sb = new StringBuilder();
                using (FileStream fs = File.OpenRead(filename))
                {
                    byte[] b = new byte[1024];
                    // Decodes in 1024-byte blocks with a stateful Decoder, so a multi-byte UTF-8
                    // character split across two blocks is still joined correctly.
                    Decoder decoder = new UTF8Encoding(true).GetDecoder();
                    // one more for a character begun at the end of the block before
                    char[] chars = new char[b.Length + 1];

                    // The bytes are read through Crypto's stream reader rather than straight from
                    // the file, so the reader must match the writer used in save_serialized.
                    BinaryReader fss = teldavik.dns.Utils.Crypto.getStreamReader(fs);
                    int c = 0;
                    while ((c = fss.Read(b, 0, b.Length)) > 0)
                    {
                        sb.Append(chars, 0, decoder.GetChars(b, 0, c, chars, 0));
                    }
                    fss.Close();
                    fs.Close();
                }


                JsonObject obj = null;
                try
                {
                    obj = (JsonObject)JsonValue.Parse(sb.ToString());
                }
                catch (Exception ex)
                {
                    // corrupted
                    return false;
                }

                if (obj != null)
                {
                    // "data", "config" and "profiles" are read without a fallback. adminConfig is
                    // optional and replaced by an empty object, so later ContainsKey checks simply
                    // fail.
                    JsonObject objDataRoot = (JsonObject)obj["data"];
                    JsonObject objConfig = (JsonObject)objDataRoot["config"];
                    JsonObject objAdminConfig = null;

                    if (objDataRoot.ContainsKey("adminConfig"))
                    {
                        objAdminConfig = (JsonObject)objDataRoot["adminConfig"];
                    }
                    else
                    {
                        objAdminConfig = new JsonObject();
                    }
                    JsonArray objProfiles = (JsonArray)objDataRoot["profiles"];

                    var version = obj["version"].ToString();

                    // JsonValue.ToString on a string primitive returns it in JSON quotes, hence
                    // the Trim of '"' here and on every value read below.
                    string savedDigest = obj["digest"].ToString().Trim(new char[1] { '\"' });
                    string rawData = objDataRoot.ToString();
                    // The digest is recomputed over the serialized "data" object, so the file is
                    // accepted only if this serialization reproduces exactly the text that was
                    // hashed on save.
                    string computedDigest = Crypto.computeSha256Hash(rawData, "<config-digest-salt>");
                    if (savedDigest != computedDigest)
                    {
                        return false;
                    }
                    // DNS backup data is loaded only after the digest check passes.
                    _dnsConfiguration.loadFromJson(objDataRoot);

                    try
                    {
                        _dnsPremiumSet = Config.SydaDorConfiguration.ReduceDnsSetName(objConfig["dns_premium_set"].ToString().Trim(new char[1] { '\"' }).Trim());
                    }
                    catch (Exception e)
                    {
                        _dnsPremiumSet = "public";
                    }

                    try
                    {
                        _securityToken = objConfig["security_token"].ToString().Trim(new char[1] { '\"' }).Trim();
                    }
                    catch (Exception e)
                    {
                        _securityToken = "";
                    }
                    // A new token is generated when the stored one is empty, contains a non-digit,
                    // or is not exactly four characters long, for example "123" or "12a4".
                    if (_securityToken == "" || !this.DigitsOnly(_securityToken) || _securityToken.Length != 4)
                    {
                        byte[] randomBytes = new byte[4];
                        using (var rng = System.Security.Cryptography.RandomNumberGenerator.Create())
                        {
                            rng.GetBytes(randomBytes);
                        }

                        // The random UInt32 modulo 8999 gives 0 to 8998, so the token lies between
                        // 1000 and 9998. For example, 20000 % 8999 = 2002 gives "3002".
                        // needsUpdate makes the method save the new token at the end.
                        _securityToken = (1000 + (BitConverter.ToUInt32(randomBytes, 0) % 8999)).ToString("D4");
                        needsUpdate = true;
                    }

                    _adminpwd_hash = objConfig["adminpwd"].ToString().Trim(new char[1] { '\"' });
                    try
                    {
                        // Values are stored as "True"/"False" by save_serialized, which
                        // Boolean.Parse accepts. A missing or unreadable value falls back to the
                        // default in the catch.
                        _useIpv6 = Boolean.Parse(objConfig["use_ipv6"].ToString().Trim(new char[1] { '\"' }));
                    }
                    catch (Exception e)
                    {
                        _useIpv6 = false;
                    }

                    try
                    {
                        _firstRun = Boolean.Parse(objConfig["first_run"].ToString().Trim(new char[1] { '\"' }));
                    }
                    catch (Exception e)
                    {
                        _firstRun = true;
                    }

                    try
                    {
                        _autostart = Boolean.Parse(objConfig["autostart"].ToString().Trim(new char[1] { '\"' }));
                    }
                    catch (Exception e)
                    {
                        _autostart = false;
                    }

                    try
                    {
                        _startIntoChildProfile = Boolean.Parse(objConfig["start_as_child"].ToString().Trim(new char[1] { '\"' }));
                    }
                    catch (Exception e)
                    {
                        _startIntoChildProfile = false;
                    }

                    try
                    {
                        _startAsChildIndex = Int16.Parse(objConfig["start_as_child_index"].ToString().Trim(new char[1] { '\"' }));
                    }
                    catch (Exception e)
                    {
                        _startAsChildIndex = -1;
                    }

                    // dynamic DNS
                    try
                    {
                        // One try covers all five dynamic DNS fields, so a single bad field resets
                        // every one of them, including those already read, and the interval
                        // becomes 120.
                        JsonObject objDynDnsContainer = (JsonObject)objConfig["dyndns"];
                        _useDynDns = Boolean.Parse(objDynDnsContainer["use_dyn_dns"].ToString().Trim(new char[1] { '\"' }));
                        _dynDnsDomain = objDynDnsContainer["dyn_dns_domain"].ToString().Trim(new char[1] { '\"' });
                        _dynDnsLogin = objDynDnsContainer["dyn_dns_login"].ToString().Trim(new char[1] { '\"' });
                        _dynDnsPassword = objDynDnsContainer["dyn_dns_password"].ToString().Trim(new char[1] { '\"' });
                        _dynDnsInterval = int.Parse(objDynDnsContainer["use_dyn_interval"].ToString().Trim(new char[1] { '\"' }));
                    }
                    catch (Exception e)
                    {
                        _useDynDns = false;
                        _dynDnsDomain = "";
                        _dynDnsInterval = 120;
                        _dynDnsLogin = "";
                        _dynDnsPassword = "";
                    }

                    // password forgot info
                    try
                    {
                        // Any failure resets the recovery data to questionIndex -1 with an empty
                        // question and answer.
                        JsonObject objPasswordForgotContainer = (JsonObject)objConfig["passwordforgot"];
                        _questionIndex = int.Parse(objPasswordForgotContainer["quest_index"].ToString().Trim(new char[1] { '\"' }));
                        _ownQuestion = objPasswordForgotContainer["own_quest"].ToString().Trim(new char[1] { '\"' });
                        _answer = objPasswordForgotContainer["answer"].ToString().Trim(new char[1] { '\"' });
                    }
                    catch (Exception e)
                    {
                        _questionIndex = -1;
                        _ownQuestion = "";
                        _answer = "";
                    }

                    // remote settings
                    try
                    {
                        if (objAdminConfig.ContainsKey("adminInstall"))
                        {
                            var tempValue = objAdminConfig["adminInstall"].ToString().Trim(new char[1] { '\"' });
                            // Compared after ToLower, so both "True" as written by save_serialized
                            // and "true" count.
                            _isAdminInstall = tempValue.ToLower() == "true";

                            tempValue = objAdminConfig["uninstallHash"].ToString().Trim(new char[1] { '\"' });
                            _uninstallPin = tempValue;

                            tempValue = objAdminConfig["deinstallSet"].ToString().Trim(new char[1] { '\"' });
                            _deinstallSet = tempValue;
                        }
                        else
                        {
                            // Without the adminInstall key, all three admin values are cleared,
                            // including the deinstall set, which the constructor had set to
                            // "default".
                            _isAdminInstall = false;
                            _uninstallPin = "";
                            _deinstallSet = "";
                        }
                    }
                    catch (Exception e)
                    {
                        _isAdminInstall = false;
                        _uninstallPin = "";
                    }

                    // maschine deativation
                    try
                    {
                        if (objAdminConfig.ContainsKey("domainDeactivateMode"))
                        {
                            var tempValue = objAdminConfig["domainDeactivateMode"].ToString().Trim(new char[1] { '\"' });
                            _hasDomainDeactivationFeature = tempValue.ToLower() == "true";

                            _domainToDeactivate = objAdminConfig["domainToDeactivate"].ToString().Trim(new char[1] { '\"' });
                            _ipNetworkToDeactivate = objAdminConfig["ipNetworkToDeactivate"].ToString().Trim(new char[1] { '\"' });
                        }
                        else
                        {
                            _hasDomainDeactivationFeature = false;
                            _domainToDeactivate = "";
                            _ipNetworkToDeactivate = "";
                        }
                    }
                    catch (Exception e)
                    {
                        _hasDomainDeactivationFeature = false;
                        _domainToDeactivate = "";
                        _ipNetworkToDeactivate = "";
                    }

                    // profiles
                    List<Profile> tempListOfProfiles = new List<Profile>();
                    // Each array element must be a JSON object. _profiles is replaced only after
                    // every entry has been built.
                    foreach (JsonObject profileJson in objProfiles)
                    {
                        tempListOfProfiles.Add(new Profile(profileJson));
                    }
                    _profiles = tempListOfProfiles;

                }
            }
            else
            {
                // With no file, the admin password is the hash of a fixed placeholder, first-run
                // is set, and startup goes into a child profile.
                _useIpv6 = false;
                _adminpwd_hash = hashPassword("not$yet$set");
                _firstRun = true;
                _startIntoChildProfile = true;
                _autostart = false;
            }

            if (needsUpdate)
            {
                save_serialized();
            }


            return true;
        }

        /// <summary>
        /// Maps the INI age values "0", "6", "12" and "16"; any other text, including an empty one,
        /// gives FromYear0.
        /// </summary>
        private Profile.AgeDefinition fromAgeString(string age)
        {
            if (age == "0")
            {
                return Profile.AgeDefinition.FromYear0;
            }
            else if (age == "6")
            {
                return Profile.AgeDefinition.FromYear6;
            }
            else if (age == "12")
            {
                return Profile.AgeDefinition.FromYear12;
            }
            else if (age == "16")
            {
                return Profile.AgeDefinition.FromYear16;
            }
            return Profile.AgeDefinition.FromYear0;
        }

        /// <summary>
        /// Plain unsalted SHA-256 rendered as 64 lowercase hex characters.
        /// </summary>
        private string ComputeSha256Hash(string rawData)
        {
            // Create a SHA256   
            using (System.Security.Cryptography.SHA256 sha256Hash = System.Security.Cryptography.SHA256.Create())
            {
                // ComputeHash - returns byte array  
                byte[] bytes = sha256Hash.ComputeHash(System.Text.Encoding.UTF8.GetBytes(rawData));

                // Convert byte array to a string   
                System.Text.StringBuilder builder = new System.Text.StringBuilder();
                for (int i = 0; i < bytes.Length; i++)
                {
                    builder.Append(bytes[i].ToString("x2"));
                }
                return builder.ToString();
            }
        }

        /// <summary>
        /// Only the exact strings "1" and "true" are true; "True", "yes" or an empty string are
        /// false.
        /// </summary>
        private bool boolParse(string inp)
        {
            return ((inp == "1") || (inp == "true"));
        }

        /// <summary>
        /// Applies an admin installation. argAi sets the admin-install flag even when no INI path
        /// is given. With a path, the INI supplies the PIN, age, dynamic DNS, DNS set, deinstall
        /// set and deactivation settings, and an initial child profile is created. The final save
        /// stores the values set after createInitialProfilFromSetup has already saved once.
        /// </summary>
        internal void setupAdminInstall(DnsConfigManager dnsConfigManager, string executablePath, string argAi = "", string argAc = "")
        {
            _isAdminInstall = boolParse(argAi);

            String filename = argAc;
            if (filename == "")
                return;

            IniFile iniFile = new IniFile(filename);
            _uninstallPin = iniFile.Read("pin", "teldavik", "");
            String adminPin = iniFile.Read("adminPin", "teldavik", "");
            string age = iniFile.Read("age", "profile", "0");


            var act_dyn_dns = boolParse(iniFile.Read("active", "dyndns", "0"));
            string dyn_login = iniFile.Read("login", "dyndns", "");
            string dyn_domain = iniFile.Read("dyndomain", "profile", "");
            string dyn_pwd = iniFile.Read("password", "dyndns", "");
            var autostart = boolParse(iniFile.Read("autostart", "teldavik", "1"));
            var autologin = boolParse(iniFile.Read("autologin", "teldavik", "1"));
            string dns_premium_set = iniFile.Read("set", "serverset", "public");
            // Kept as a guard in case IniFile.Read returns null instead of the default.
            if (dns_premium_set == null)
                dns_premium_set = "public";
            string deinstallSet = iniFile.Read("deinstallSet", "serverset", "default");
            if (deinstallSet == null)
                deinstallSet = "default";

            // hide remote hash from the wild

            int.TryParse(_uninstallPin, out int pinNumber);
            Random pinRandom = new Random(pinNumber + 314711);
            var dyn_uninstallHash = new String(Enumerable.Repeat(0, 20)
              .Select(i => (char)pinRandom.Next('@', 127))
              .ToArray());
            try
            {

                // Registry write failures are swallowed so setup continues. Only the hash of the
                // derived string is stored, and the DNS set is written only when it is not
                // "public".
                using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Wow6432Node\TeldaVik\SydaDor"))
                {
                    if (rk != null)
                    {
                        // a hash of it only: without an admin PIN, dyn_uninstallHash is the admin password
                        rk.SetValue("UninstallHash", hashPassword(dyn_uninstallHash));
                        if (dns_premium_set != "public")
                        {
                            rk.SetValue("dnsset", dns_premium_set);
                        }
                    }
                }
            }
            catch
            {

            }

            if (dns_premium_set != "public")
            {
                try
                {

                    // The DNS set is also written under LocalMachine, which may need elevated
                    // rights; a failure is ignored as well.
                    using (RegistryKey rk = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Wow6432Node\TeldaVik\SydaDor"))
                    {
                        if (rk != null)
                        {
                            rk.SetValue("dnsset", dns_premium_set);
                        }
                    }
                }
                catch
                {

                }
            }

            // A non-empty adminPin replaces the derived string as the admin password.
            if (adminPin != "")
            {
                dyn_uninstallHash = adminPin;
            }




            // The initial profile uses question index 0 with a fixed own-question text and an
            // answer hashed from text that includes the current time, so the recovery answer
            // cannot be known in advance.
            var profile = this.createInitialProfilFromSetup(dnsConfigManager, dyn_uninstallHash, this.fromAgeString(age), autostart, autologin, dns_premium_set, 0, "magic one", this.ComputeSha256Hash("2233445566$$kkoollpp" + DateTime.Now.ToString()), executablePath, deinstallSet);
            if (act_dyn_dns)
            {
                this.UseDynDns = true;
                // The password and domain are applied only when a login is given. The domain goes
                // to the new profile's domainAccount, not to DynDnsDomain.
                if (dyn_login.Length > 0)
                {
                    this.DynDnsLogin = dyn_login;
                    if (dyn_pwd.Length > 0)
                    {
                        this.DynDnsPassword = dyn_pwd;
                    }
                    if (dyn_domain.Length > 0)
                    {
                        profile.domainAccount = dyn_domain;
                    }
                }
            }
            else
            {
                this.UseDynDns = false;
            }

            this._hasDomainDeactivationFeature = boolParse(iniFile.Read("active", "deactivation", "0"));
            this._domainToDeactivate = iniFile.Read("domain", "deactivation", "");
            this._ipNetworkToDeactivate = iniFile.Read("ipnetwork", "deactivation", "");
            // save data
            this.save_serialized();
        }

        /// <summary>
        /// Snapshots the machine's DNS interfaces, stores the admin password hash and startup
        /// options, registers or unregisters autostart, adds one child profile named from the
        /// resource strings, and clears first-run before saving. Enables IPv6 regardless of the
        /// previous value.
        /// </summary>
        public Profile createInitialProfilFromSetup(DnsConfigManager dnsConfigManager, string adminPassword, Profile.AgeDefinition age, bool autoStart, bool autoLogin, string dnsPremiumSet, int questionIndex, string ownQuestion, string answer, string executablePath = "", string deinstallSet = "")
        {
            this.loadDefaultMaschineDnsConfiguration(dnsConfigManager);

            _adminpwd_hash = hashPassword(adminPassword);
            _startIntoChildProfile = autoLogin;
            _autostart = autoStart;
            StartOptions.RegisterAsStartup(autoStart, executablePath);

            string login = RessourceStrings.default_new_child;
            // addProfile appends a numbered suffix if that login already exists, so the returned
            // profile's login can differ from the resource string.
            var retProfile = addProfile(login, "", age);

            _firstRun = false;
            _useIpv6 = true;

            _questionIndex = questionIndex;
            _ownQuestion = ownQuestion;
            _answer = answer;

            _dnsPremiumSet = dnsPremiumSet;
            _deinstallSet = deinstallSet;

            save_serialized();
            return retProfile;
        }

        /// <summary>
        /// Deletes the file and then, recursively, the parent of the file's folder, which removes
        /// everything beneath that folder as well.
        /// </summary>
        public void remove_profile_storage(String filename = "_default_")
        {
            if (filename == "_default_")
            {
                filename = _profile_storage_file;
            }

            string folder = System.IO.Directory.GetParent(System.IO.Path.GetDirectoryName(filename).ToString()).FullName;
            File.Delete(filename);
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Builds the whole state as JSON: "profiles", "config" and "adminConfig" under a data
        /// object, plus the DNS backup. It wraps that with "version" and a digest of the data
        /// object's text, then writes it through Crypto's stream writer. Booleans and numbers are
        /// stored as strings, which load_serialized parses back.
        /// </summary>
        public void save_serialized(String filename = "_default_")
        {
            try
            {
                if (filename == "_default_")
                {
                    filename = _profile_storage_file;
                }

                JsonArray jsonProfiles = new JsonArray();
                foreach (Profile p in _profiles)
                {
                    jsonProfiles.Add(p.toJson());
                }

                JsonObject jsonConfig = new JsonObject();
                jsonConfig.Add("dns_premium_set", _dnsPremiumSet);
                jsonConfig.Add("security_token", _securityToken);
                jsonConfig.Add("adminpwd", _adminpwd_hash);
                jsonConfig.Add("use_ipv6", _useIpv6.ToString());
                jsonConfig.Add("first_run", _firstRun.ToString());
                jsonConfig.Add("autostart", _autostart.ToString());
                jsonConfig.Add("start_as_child", _startIntoChildProfile.ToString());
                jsonConfig.Add("start_as_child_index", _startAsChildIndex.ToString());


                JsonObject jdynDns = new JsonObject();
                jdynDns.Add("use_dyn_dns", _useDynDns.ToString());
                jdynDns.Add("dyn_dns_domain", _dynDnsDomain.ToString());
                jdynDns.Add("dyn_dns_login", _dynDnsLogin.ToString());
                jdynDns.Add("dyn_dns_password", _dynDnsPassword.ToString());
                jdynDns.Add("use_dyn_interval", _dynDnsInterval.ToString());
                jsonConfig.Add("dyndns", jdynDns);


                JsonObject jpasswordforgot = new JsonObject();
                jpasswordforgot.Add("quest_index", _questionIndex.ToString());
                jpasswordforgot.Add("own_quest", _ownQuestion);
                jpasswordforgot.Add("answer", _answer);
                jsonConfig.Add("passwordforgot", jpasswordforgot);

                JsonObject jmaschineOptions = new JsonObject();
                jmaschineOptions.Add("domainDeactivateMode", _hasDomainDeactivationFeature.ToString());
                jmaschineOptions.Add("domainToDeactivate", _domainToDeactivate);
                jmaschineOptions.Add("ipNetworkToDeactivate", _ipNetworkToDeactivate);
                jmaschineOptions.Add("adminInstall", _isAdminInstall.ToString());
                jmaschineOptions.Add("uninstallHash", _uninstallPin);
                jmaschineOptions.Add("deinstallSet", _deinstallSet);



                JsonObject objRoot = new JsonObject();
                objRoot.Add("profiles", jsonProfiles);
                objRoot.Add("config", jsonConfig);
                objRoot.Add("adminConfig", jmaschineOptions);

                // The DNS backup is added before the digest is computed, so the digest covers it
                // too.
                this._dnsConfiguration.saveToJson(objRoot);

                JsonObject objRootWithDigest = new JsonObject();
                objRootWithDigest.Add("data", objRoot);
                objRootWithDigest.Add("version", "1");
                objRootWithDigest.Add("digest", Crypto.computeSha256Hash(objRoot.ToString(), "<config-digest-salt>"));

                using (FileStream fs = File.Create(filename))
                {
                    // GetBytes writes no byte-order mark even though the encoding is created with
                    // one enabled, so the file holds only the JSON text passed through the writer.
                    Byte[] info = new UTF8Encoding(true).GetBytes(objRootWithDigest.ToString());
                    BinaryWriter fss = teldavik.dns.Utils.Crypto.getStreamWriter(fs);
                    fs.Lock(0, 0);
                    fss.Write(info, 0, info.Length);
                    fs.Unlock(0, 0);
                    fss.Close();
                    fs.Close();
                }




            }
            catch (System.Exception e)
            {
                // Rethrows unchanged, so callers see every write or serialization failure.
                throw;
            }
        }

        public String securityToken
        {
            get
            {
                return _securityToken;
            }
        }
        public int questionIndex
        {
            get
            {
                return _questionIndex;
            }
            set
            {
                _questionIndex = value;
            }
        }

        public String ownQuestion
        {
            get
            {
                return _ownQuestion;
            }
            set
            {
                _ownQuestion = value;
            }
        }

        public String answer
        {
            get
            {
                return _answer;
            }
            set
            {
                _answer = value;
            }
        }

        protected bool _useDynDns;
        protected String _dynDnsLogin;
        protected String _dynDnsPassword;
        protected String _dynDnsDomain;
        protected int _dynDnsInterval;

        public bool UseDynDns
        {
            get
            {
                return _useDynDns;
            }
            set
            {
                _useDynDns = value;
            }
        }

        public String DynDnsDomain
        {
            get
            {
                return _dynDnsDomain;
            }
            set
            {
                _dynDnsDomain = value;
            }
        }

        public String DynDnsLogin
        {
            get
            {
                return _dynDnsLogin;
            }
            set
            {
                _dynDnsLogin = value;
            }
        }

        public String DynDnsPassword
        {
            get
            {
                return _dynDnsPassword;
            }
            set
            {
                _dynDnsPassword = value;
            }
        }

        public int DynDnsInterval
        {
            get
            {
                return _dynDnsInterval;
            }
            set { _dynDnsInterval = value; }
        }

        public bool FirstRun
        {
            get
            {
                return _firstRun;
            }
            set
            {
                _firstRun = value;
            }
        }

        /// <summary>
        /// The getter always returns a fixed mask; only the hash is kept, so the clear password
        /// cannot be read back.
        /// </summary>
        public String adminPassword
        {
            get
            {
                return "******";
            }
            set
            {
                _adminpwd_hash = hashPassword(value);
            }
        }

        public bool useIPv6
        {
            get
            {
                return _useIpv6;
            }
            set
            {
                _useIpv6 = value;
            }
        }

        public bool Autostart
        {
            get
            {
                return _autostart;
            }
            set
            {
                _autostart = value;
            }
        }

        public bool StartAsChild
        {
            get
            {
                return _startIntoChildProfile;
            }
            set
            {
                _startIntoChildProfile = value;
            }
        }

        public Int16 StartAsChildIndex
        {
            get
            {
                return _startAsChildIndex;
            }
            set
            {
                _startAsChildIndex = value;
            }
        }

        protected bool _useIpv6;
        protected string _adminpwd_hash;
        protected bool _autostart;
        protected bool _startIntoChildProfile;
        protected bool _firstRun;
        //profiles
        public static string hashPassword(string clearPassword)
        {
            return Crypto.computeSha256Hash(clearPassword, "<config-digest-salt>");
        }

        /// <summary>
        /// Keeps logins unique by appending a counter: with "Kid" and "Kid - 1" taken, a new "Kid"
        /// becomes "Kid - 2". The profile is added to the list but not saved.
        /// </summary>
        public Profile addProfile(string login, string password, Profile.AgeDefinition age, string domainAccount = "")
        {
            var potentialNewName = login;
            int counter = 1;
            var findProfile = _profiles.FirstOrDefault(itm => itm.login == potentialNewName);
            while (findProfile != null)
            {
                potentialNewName = login + " - " + counter.ToString();
                counter++;
                findProfile = _profiles.FirstOrDefault(itm => itm.login == potentialNewName);
            }

            Profile retProfile = new Profile(age, potentialNewName, password, domainAccount, true, false);
            _profiles.Add(retProfile);
            return retProfile;
        }
        // return true if last one is not removed
        public bool removeProfile(int index)
        {
            if ((_profiles.Count > 1) && (_profiles.Count > index))
            {
                _profiles.RemoveAt(index);
                return true;
            }
            return false;
        }
        public int ProfileCount
        {
            get
            {
                return _profiles.Count;
            }
        }

        public Profile CurrentProfile
        {
            get
            {
                return _currentProfile;
            }
        }

        /// <summary>
        /// Returns the profile with the lowest age definition. On a tie the later one wins because
        /// of &lt;=. An empty list yields null.
        /// </summary>
        public Profile StandardProfile
        {
            get
            {
                if (_profiles.Count == 1)
                {
                    return _profiles[0];
                }
                else
                {
                    Profile max = null;
                    foreach (Profile item in _profiles)
                    {
                        if (max == null)
                        {
                            max = item;
                        }
                        if (item.age <= max.age)
                        {
                            max = item;
                        }
                    }
                    return max;
                }
            }
        }

        /// <summary>
        /// Returns the stored deinstall set in lower case only for admin installs; otherwise always
        /// "default".
        /// </summary>
        public String DeinstallOverrule
        {
            get
            {
                if (this._isAdminInstall)
                {
                    return this._deinstallSet.ToLower();
                }
                else
                {
                    return "default";
                }
            }
        }

        /// <summary>
        /// On success the current profile becomes a freshly built parent profile, and the event is
        /// flagged true to mark a parent login.
        /// </summary>
        public bool parentLogin(string clearPassword)
        {
            bool retVal = false;
            if (hashPassword(clearPassword) == _adminpwd_hash)
            {
                retVal = true;
                _currentProfile = this.makeParentProfile();
                RaiseProfileChangedEvent(new ProfileChangedEventArgs(true, _currentProfile));
            }
            return retVal;
        }

        /// <summary>
        /// Built anew on each call, never added to _profiles; it carries the admin password hash
        /// and the highest age definition.
        /// </summary>
        protected Profile makeParentProfile()
        {
            return new Profile(Profile.AgeDefinition.FromYear99, "_parent_profile_", _adminpwd_hash, "", false, true);
        }

        /// <summary>
        /// Returns true only when exactly one profile exists; the profile is switched and the event
        /// raised in every case, with null as the profile when the list is empty.
        /// </summary>
        public bool loginStandard()
        {
            _currentProfile = StandardProfile;
            RaiseProfileChangedEvent(new ProfileChangedEventArgs(false, _currentProfile));
            return ProfileCount == 1;
        }

        /// <summary>
        /// If several profiles share the login, each is tried until one accepts the password.
        /// retVal keeps the last check's result, and the loop stops at the first success.
        /// </summary>
        public bool login(string login, string password)
        {
            bool retVal = false;
            foreach (Profile item in _profiles)
            {
                if (item.login == login)
                {
                    if (retVal = item.checkPassword(password))
                    {
                        _currentProfile = item;
                        RaiseProfileChangedEvent(new ProfileChangedEventArgs(false, _currentProfile));
                        break;
                    }
                }
            }
            return retVal;
        }
    }
}
