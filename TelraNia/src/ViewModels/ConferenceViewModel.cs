/*
 * Backs a team selection screen for either positioning or a conference. Init picks the icon and
 * heading from the action name passed in, and each appearance restyles the navigation bar and
 * reloads the user's teams through ApiManager. Selecting a team opens TeamDetailsViewModel with
 * its id, and the reload command refreshes the list while showing a busy state.
 */
using Acr.UserDialogs;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Threading.Tasks;
using TelraNia.Models;
using Newtonsoft.Json;
using TelraNia.Models.Responses;
using System.IO;
using TelraNia.Models.Requests;
using TelraNia.Helpers;
using Device = Xamarin.Forms.Device;

namespace TelraNia.ViewModels
{
    public class ConferenceViewModel : BaseViewModel
    {
        #region Properties
        private string _iconUrl;
        public string IconUrl
        {
            get => _iconUrl;
            set
            {
                if (string.Equals(_iconUrl, value, System.StringComparison.Ordinal)) return;
                _iconUrl = value;
                RaisePropertyChanged();
            }
        }

        private string _headerText;
        public string HeaderText
        {
            get => _headerText;
            set
            {
                if (string.Equals(_headerText, value, System.StringComparison.Ordinal)) return;
                _headerText = value;
                RaisePropertyChanged();
            }
        }

        private string _actionName;
        public string ActionName
        {
            get => _actionName;
            set
            {
                if (string.Equals(_actionName, value, System.StringComparison.Ordinal)) return;
                _actionName = value;
                RaisePropertyChanged();
            }
        }

        private List<Team> _myTeams;
        public List<Team> MyTeams
        {
            get => _myTeams;
            set
            {
                if (Equals(_myTeams, value)) return;
                _myTeams = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// One serializer reads every teams response straight from the stream.
        /// </summary>
        private JsonSerializer _serializer = new JsonSerializer();
        #endregion

        #region Constructor
        public ConferenceViewModel(IUserDialogs userDialogs) : base(userDialogs)
        {
        }
        #endregion


        #region Overrides
        public override void Init(object initData)
        {
            base.Init(initData);
            // Without init data, ActionName, IconUrl and HeaderText stay null.
            if (initData != null)
            {
                // ToString is used, so any object type is accepted as the action.
                ActionName = initData.ToString();
                // Matching ignores case, so "Conference" works too; any other action keeps its
                // name but gets no icon or header.
                if (ActionName.Equals("positioning", System.StringComparison.OrdinalIgnoreCase))
                {
                    IconUrl = "resource://TelraNia.Svg.teamPosition_selected.svg";
                    HeaderText = TranslationManager.Translate("SelectTeamForPositioning");
                }
                if (ActionName.Equals("conference", System.StringComparison.OrdinalIgnoreCase))
                {
                    IconUrl = "resource://TelraNia.Svg.conference.svg";
                    HeaderText = TranslationManager.Translate("SelectTeamForConference");
                }
            }
        }

        protected override void ViewIsAppearing(object sender, System.EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            // Colors apply only when the page sits inside a NavigationPage. The lookups throw if
            // either resource key is missing, and the casts throw if it holds something other than
            // a Color.
            if (CurrentPage.Parent is NavigationPage page)
            {
                page.BarBackgroundColor = (Color)Application.Current.Resources["PageBackground"];
                page.BarTextColor = (Color)Application.Current.Resources["BodyColor"];
            }
            // Teams reload on every appearance, so returning from team details shows current data.
            GetTeams();
        }

        private async Task GetTeams()
        {
            using var response = await ApiManager.GetMyTeams(new TeamsRequest { ProfilePhotosCount = 3 });
            // On a failed status, MyTeams keeps its previous list.
            if (response.IsSuccessStatusCode)
            {
                using var streamResponse = await response.Content.ReadAsStreamAsync();

                using var sr = new StreamReader(streamResponse);
                using var jsonTextReader = new JsonTextReader(sr);
                var result = _serializer.Deserialize<TeamsResult>(jsonTextReader);
                MyTeams = result.Teams;
            }
        }
        #endregion

        #region Comamnds
        public Command ViewTeamDetails => new Command(async team =>
        {
            var teamDetails = team as Team;
            // The selected team's id becomes the init data for TeamDetailsViewModel.
            await CoreMethods.PushPageModel<TeamDetailsViewModel>(teamDetails.TeamId);
        });
        
        public Command ReloadTeams => new Command(async () =>
        {
            // IsBusy is set before the request and cleared on the main thread once it finishes,
            // which drives the refresh indicator.
            IsBusy = true;
            await GetTeams();
            Device.BeginInvokeOnMainThread(() =>
            {
                IsBusy = false;
            });
        });
        #endregion
    }
}
