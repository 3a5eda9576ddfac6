/*
 * Wraps one Profile for editing and passes the login, domain account, password and age straight
 * through to it. The age is offered three ways over the same field: the enum itself, a display
 * string and a list index. Each form falls back to FromYear6 for anything it does not recognise.
 * Changing the login also asks an open settings window, if there is one, to reload its data so
 * that it shows the new name.
 */
using teldavik.dns.Profile;
using System;

namespace SydaDor.DataModel
{
    public class ProfileModel
    {
        /// <summary>
        /// The wrapped profile is changed in place; no copy is kept here.
        /// </summary>
        Profile _innerProfile;
        public ProfileModel(Profile profile)
        {
            this._innerProfile = profile;
        }

        public string login
        {
            get { return _innerProfile.login; }
            set
            {
                _innerProfile.login = value;
                // The null-conditional call skips the reload when getInstance gives no window.
                BrisaNex.UI.frmSettings frm = BrisaNex.UI.frmSettings.getInstance();
                frm?.reloadData();
            }
        }

        public string DomainAccount
        {
            get { return _innerProfile.domainAccount; }
            set { _innerProfile.domainAccount = value; }
        }

        public string password
        {
            get { return _innerProfile.password; }
            set { _innerProfile.password = value; }
        }
        public Profile.AgeDefinition age
        {
            get { return _innerProfile.age; }
            set { _innerProfile.age = value; }
        }

        /// <summary>
        /// The display text comes from the ProfileManager singleton's resource strings, not from
        /// anything passed to this model.
        /// </summary>
        public string ageValue
        {
            get
            {
                switch (_innerProfile.age)
                {
                    case Profile.AgeDefinition.FromYear0:
                        return ProfileManager.getInstance().RessourceStrings.year0;
                    case Profile.AgeDefinition.FromYear6:
                        return ProfileManager.getInstance().RessourceStrings.year6;
                    case Profile.AgeDefinition.FromYear12:
                        return ProfileManager.getInstance().RessourceStrings.year12;
                    case Profile.AgeDefinition.FromYear16:
                        return ProfileManager.getInstance().RessourceStrings.year16;
                    default:
                        return ProfileManager.getInstance().RessourceStrings.year6;
                }
            }
            set
            {
                // Only the first space-separated token is read, so "12 years" gives "12" and
                // FromYear12, while text without a recognised leading number, such as "teen",
                // gives FromYear6. The getter's strings round-trip only if each begins with its
                // number and a space.
                string[] parts = value.Split(' ');

                switch (parts[0])
                {
                    case "0":
                        _innerProfile.age = Profile.AgeDefinition.FromYear0;
                        break;
                    case "6":
                        _innerProfile.age = Profile.AgeDefinition.FromYear6;
                        break;
                    case "12":
                        _innerProfile.age = Profile.AgeDefinition.FromYear12;
                        break;
                    case "16":
                        _innerProfile.age = Profile.AgeDefinition.FromYear16;
                        break;
                    default:
                        _innerProfile.age = Profile.AgeDefinition.FromYear6;
                        break;
                }
            }
        }
        /// <summary>
        /// Positions 0 to 3 follow the ages in ascending order. Both directions fall back to
        /// position 1 and FromYear6, so an unknown enum value reads as 1 and an index of 9 stores
        /// FromYear6.
        /// </summary>
        public int ageIndex
        {
            get
            {
                switch (_innerProfile.age)
                {
                    case Profile.AgeDefinition.FromYear0:
                        return 0;
                    case Profile.AgeDefinition.FromYear6:
                        return 1;
                    case Profile.AgeDefinition.FromYear12:
                        return 2;
                    case Profile.AgeDefinition.FromYear16:
                        return 3;
                    default:
                        return 1;
                }
            }
            set
            {
                switch (value)
                {
                    case 0:
                        _innerProfile.age = Profile.AgeDefinition.FromYear0;
                        break;
                    case 1:
                        _innerProfile.age = Profile.AgeDefinition.FromYear6;
                        break;
                    case 2:
                        _innerProfile.age = Profile.AgeDefinition.FromYear12;
                        break;
                    case 3:
                        _innerProfile.age = Profile.AgeDefinition.FromYear16;
                        break;
                    default:
                        _innerProfile.age = Profile.AgeDefinition.FromYear6;
                        break;
                }
            }
        }
    }
}
