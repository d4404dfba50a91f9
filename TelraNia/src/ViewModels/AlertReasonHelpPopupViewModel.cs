/*
 * Fills a help popup that explains one alert target kind. The constructor maps a reason key to a
 * translated title, a translated description and an embedded SVG. It also hides the visibility
 * flag for the chosen kind while the other three stay true. An unrecognized or null key leaves the
 * texts and image null and all four flags true.
 */
using Xamarin.Forms;

using Acr.UserDialogs;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using Rg.Plugins.Popup.Services;
using TelraNia.Helpers;
using TelraNia.Interfaces;

namespace TelraNia.ViewModels
{
    public class AlertReasonHelpPopupViewModel : BaseViewModel
    {
        private string target;
        private string reason;
        private string reasonImageUrl;
        /// <summary>
        /// All four flags start true, and a known reason key clears exactly one of them.
        /// </summary>
        private bool companyVisible = true;
        private bool teamVisible = true;
        private bool locationVisible = true;
        private bool usersVisible = true;

        public string Target
        {
            get { return target; }
            set
            {
                // The static string.Equals is an ordinal comparison that also handles null on
                // either side without throwing.
                if (string.Equals(target, value)) return;
                target = value;
                RaisePropertyChanged(nameof(Target));
            }
        }
        
        public string Reason
        {
            get { return reason; }
            set
            {
                if (string.Equals(reason, value)) return;
                reason = value;
                RaisePropertyChanged(nameof(Reason));
            }
        }
        
        public string ReasonImageUrl
        {
            get { return reasonImageUrl; }
            set
            {
                if (string.Equals(reasonImageUrl, value)) return;
                reasonImageUrl = value;
                RaisePropertyChanged(nameof(ReasonImageUrl));
            }
        }
        
        public bool CompanyVisible
        {
            get => companyVisible;
            set
            {
                if (companyVisible == value) return;
                companyVisible = value;
                RaisePropertyChanged(nameof(CompanyVisible));
            }
        }

        public bool TeamVisible
        {
            get => teamVisible;
            set
            {
                if (teamVisible == value) return;
                teamVisible = value;
                RaisePropertyChanged(nameof(TeamVisible));
            }
        }

        public bool LocationVisible
        {
            get => locationVisible;
            set
            {
                if (locationVisible == value) return;
                locationVisible = value;
                RaisePropertyChanged(nameof(LocationVisible));
            }
        }

        public bool UsersVisible
        {
            get => usersVisible;
            set
            {
                if (usersVisible == value) return;
                usersVisible = value;
                RaisePropertyChanged(nameof(UsersVisible));
            }
        }


        public AlertReasonHelpPopupViewModel(IUserDialogs userDialogs, string reason) : base(userDialogs)
        {
            // Keys must match exactly, with case. There is no default branch, so any other value
            // falls through with nothing set.
            switch (reason)
            {
                case "company":
                    Target = TranslationManager.Translate("TargetCompanyTitle");
                    Reason = TranslationManager.Translate("TargetCompanyDescription");
                    ReasonImageUrl = "resource://TelraNia.Svg.companyTarget.svg";
                    CompanyVisible = false;
                    break;
                case "team":
                    Target = TranslationManager.Translate("TargetTeamTitle");
                    Reason = TranslationManager.Translate("TargetTeamDescription");
                    ReasonImageUrl = "resource://TelraNia.Svg.teamTarget.svg";
                    TeamVisible = false;
                    break;
                case "location":
                    Target = TranslationManager.Translate("TargetLocationTitle");
                    Reason = TranslationManager.Translate("TargetLocationDescription");
                    ReasonImageUrl = "resource://TelraNia.Svg.personPin.svg";
                    LocationVisible = false;
                    break;
                    
                case "users":
                    Target = TranslationManager.Translate("TargetUsersTitle");
                    Reason = TranslationManager.Translate("TargetUsersDescription");
                    // The users case reuses the team image; only its texts and its hidden flag
                    // differ.
                    ReasonImageUrl = "resource://TelraNia.Svg.teamTarget.svg";
                    UsersVisible = false;
                    break;
            }
        }

    }
}
