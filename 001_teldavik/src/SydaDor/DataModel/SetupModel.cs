/*
 * Collects the first-run setup answers in its own fields and hands them to the ProfileManager in a
 * single call, createInitialProfilFromSetup. That call must come after the answers are filled in.
 * Until then nothing set here reaches the manager.
 */
using teldavik.dns.Config;
using teldavik.dns.Profile;
using System;
using static teldavik.dns.Profile.Profile;

namespace SydaDor.DataModel
{
    public class SetupModel
    {
        protected ProfileManager _profileManager;
        protected string _adminPassword;
        protected string _adminPasswordConfirm;
        protected bool _autostart;
        protected bool _startIntoChildProfile;
        protected AgeDefinition _age;
        protected int _questionIndex;
        protected String _ownQuestion;
        protected string _answer;

        /// <summary>
        /// Defaults before the user answers: autostart on, start in the child profile, and age
        /// FromYear12. The question index starts at 0 and the question and answer texts at null.
        /// </summary>
        public SetupModel(ProfileManager profileManager)
        {
            this._profileManager = profileManager;
            _autostart = true;
            _startIntoChildProfile = true;
            _age = AgeDefinition.FromYear12;
        }
        public void createInitialProfilFromSetup(DnsConfigManager dnsConfigManager)
        {
            // Passes the answers together with the fixed value "public" and the running
            // executable's path; AdminPasswordConfirm is not passed on.
            _profileManager.createInitialProfilFromSetup(dnsConfigManager, _adminPassword, _age, _autostart, _startIntoChildProfile, "public", _questionIndex, _ownQuestion, _answer, System.Windows.Forms.Application.ExecutablePath);
        }
        public int questionIndex
        {
            get { return _questionIndex; }
            set { _questionIndex = value; }
        }
        public string ownQuestion  {
            get { return _ownQuestion; }
            set { _ownQuestion = value; }
        }
        public string answer
        {
            get { return _answer; }
            set { _answer = value; }
        }
        public string AdminPassword
        {
            get { return _adminPassword; }
            set { _adminPassword = value; }
        }
        public string AdminPasswordConfirm
        {
            get { return _adminPasswordConfirm; }
            set { _adminPasswordConfirm = value; }
        }
        public bool Autostart
        {
            get { return _autostart; }
            set { _autostart = value; }
        }
        public bool StartAsChild
        {
            get { return _startIntoChildProfile; }
            set { _startIntoChildProfile = value; }
        }

        public AgeDefinition age
        {
            get { return _age; }
            set { _age = value; }
        }
    }
}
