/*
 * Holds one user profile: an age band, a login, a password hash, an optional domain account and a
 * parent-mode flag. Passwords are hashed through ProfileManager.hashPassword on the way in.
 * checkPassword compares by hashing the candidate the same way. toJson and fromJson round-trip the
 * login, the hash, the age as its enum name and the domain account; parent mode is not serialized.
 */
using System.Json;
namespace teldavik.dns.Profile
{
    public class Profile
    {
        /// <summary>
        /// Each value equals the age in years, so casting 12 gives FromYear12.
        /// </summary>
        public enum AgeDefinition
        {
            FromYear0 = 0,
            FromYear6 = 6,
            FromYear12 = 12,
            FromYear16 = 16,
            FromYear99 = 99
        }

        protected bool _isParentMode;
        protected string _login;
        protected string _password_hash;
        protected AgeDefinition _age;
        protected string _domainAccount;

        public bool isParentMode
        {
            get { return _isParentMode; }
            set { _isParentMode = value; }
        }

        public string domainAccount
        {
            get { return _domainAccount; }
            set { _domainAccount = value; }
        }

        public string login { get { return _login; } set { _login = value; } }

        /// <summary>
        /// Setting hashes the value; reading never hands back the stored hash.
        /// </summary>
        public string password
        {
            get  
            {
                return "";
            }
            set { _password_hash = hashPassword(value); }
        }

        public AgeDefinition age { get { return _age; } set { _age = value; } }

        /// <summary>
        /// With toHashing false, password is stored as given, as an already computed hash.
        /// </summary>
        public Profile(AgeDefinition age, string login, string password, string domainAccount, bool toHashing = true, bool isParent = false)
        {
            _age = age;
            _isParentMode = isParent;
            _domainAccount = domainAccount;
            setCredentials(login, password, toHashing);
        }


        /// <summary>
        /// The fromJson result is ignored; fields read before the first missing required key keep
        /// their values and the rest stay at defaults.
        /// </summary>
        public Profile(JsonObject obj)
        {
            fromJson(obj);
        }

        public void setCredentials(string login, string password, bool toHashing = true)
        {
            _login = login;
            if (toHashing)
            {
                _password_hash = hashPassword(password);
            }
            else
            {
                _password_hash = password;
            }
        }

        protected string hashPassword(string clearPassword)
        {
            return ProfileManager.hashPassword(clearPassword);
        }

        /// <summary>
        /// True only when ProfileManager.hashPassword produced the stored hash from the same text.
        /// </summary>
        public bool checkPassword(string clearPassword)
        {
            return hashPassword(clearPassword) == _password_hash;
        }

        public JsonObject toJson()
        {
            JsonObject o = new JsonObject();

            o.Add("login", _login);
            o.Add("passw", _password_hash);
            // Stores the enum name, such as FromYear12, which ageToEnum reads back.
            o.Add("age", _age.ToString());
            // _domainAccount must not be null here; fromJson sets it to an empty string when the
            // key is absent.
            if (_domainAccount.Trim() != "")
            {
                o.Add("domainAccount", _domainAccount.ToString());
            }
            return o;
        }
        /// <summary>
        /// ToString on a JSON string value includes its quotes, hence each Trim of '"'; returns
        /// false at the first missing login, passw or age.
        /// </summary>
        public bool fromJson(JsonObject o)
        {
            if (o.ContainsKey("login"))
                _login = o["login"].ToString().Trim(new char[] { '\"' });
            else
                return false;

            if (o.ContainsKey("passw"))
                _password_hash = o["passw"].ToString().Trim(new char[]{'\"'});
            else
                return false;
            
            if (o.ContainsKey("age"))
                _age = ageToEnum(o["age"].ToString().Trim(new char[] { '\"' }));
            else
                return false;
            
            if (o.ContainsKey("domainAccount"))
                _domainAccount = o["domainAccount"].ToString().Trim(new char[] { '\"' });
            else
                _domainAccount = "";

            return true;
        }

        /// <summary>
        /// Any unknown text, including a numeric "12", maps to FromYear0.
        /// </summary>
        protected AgeDefinition ageToEnum(string txt)
        {
            if (txt == "FromYear0")
            {
                return AgeDefinition.FromYear0;
            }
            if (txt == "FromYear6")
            {
                return AgeDefinition.FromYear6;
            }
            if (txt == "FromYear12")
            {
                return AgeDefinition.FromYear12;
            }
            if (txt == "FromYear16")
            {
                return AgeDefinition.FromYear16;
            }
            if (txt == "FromYear99")
            {
                return AgeDefinition.FromYear99;
            }
            return AgeDefinition.FromYear0;
        }
    }
}
