/*
 * Shows the user's active missions with a client-side text filter. AllMissions holds the full set
 * and Missions the filtered subset; both are seeded from a List<Mission> passed to Init and
 * refilled together when ReloadMissions queries the active-missions endpoint. Selecting an item
 * opens the details page for the matching mission.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using TelraNia.Helpers;
using TelraNia.Interfaces;
using TelraNia.Models;
using TelraNia.Models.Requests;
using TelraNia.Models.Responses;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace TelraNia.ViewModels
{
    public class MissionListViewModel : BaseViewModel
    {
        private readonly IUserSession _userSession;
        private ObservableRangeCollection<Mission> _missions = new ObservableRangeCollection<Mission>();
        private ObservableRangeCollection<Mission> _allMissions = new ObservableRangeCollection<Mission>();

        public ObservableRangeCollection<Mission> Missions
        {
            get => _missions;
            set
            {
                if (Equals(_missions, value))
                {
                    return;
                }

                _missions = value;
                // SearchMissions is reported as changed too, so a binding to it reads the property
                // again and receives a new Command instance.
                RaisePropertyChanged(nameof(SearchMissions));      
                RaisePropertyChanged(nameof(Missions));              
            }
        }

        public ObservableRangeCollection<Mission> AllMissions
        {
            get => _allMissions;
            set
            {
                if (Equals(_allMissions, value))
                {
                    return;
                }

                _allMissions = value;
                RaisePropertyChanged(nameof(SearchMissions));       
                RaisePropertyChanged(nameof(AllMissions));               
            }
        }

        /// <summary>
        /// Write-only. Null is ignored, so nothing is opened when the selection is cleared.
        /// </summary>
        public Mission SelectedMission
        {
            set
            {
                if (value == null)
                {
                    return;
                }
                // Looks the mission up by Id in Missions and passes that instance on. If none
                // matches, null is pushed, and the details page's Init takes neither of its
                // branches.
                var selectedMission = Missions.FirstOrDefault(x => x.Id.Equals(value.Id));
                CoreMethods.PushPageModel<MissionDetailsViewModel>(selectedMission, false, true);
                // Needs the page to define a ListView named MissionList. Clearing its selection
                // lets the same row be tapped again.
                CurrentPage.FindByName<ListView>("MissionList").SelectedItem = null;
            }
        }

        private readonly JsonSerializer _serializer = new JsonSerializer();

        public MissionListViewModel(IUserSession userSession, IUserDialogs userDialogs) : base(userDialogs)
        {
            _userSession = userSession;
        }

        public override async void Init(object initData)
        {
            base.Init(initData);
            if (initData != null)
            {
                // Init data that is not a List<Mission> becomes null here.
                var initMissions = initData as List<Mission>;
                Missions.ReplaceRange(initMissions);
                AllMissions.ReplaceRange(initMissions);
            }
        }

        public async Task GetMissions()
        {
            try
            {
                using (HttpResponseMessage response = await ApiManager.GetMyActiveMissions())
                {
                    if (response.IsSuccessStatusCode)
                    {
                        using (var stream = await response.Content.ReadAsStreamAsync())
                        using (var reader = new StreamReader(stream))
                        using (var json = new JsonTextReader(reader))
                        {
                            ActiveMissionsResponse result = _serializer.Deserialize<ActiveMissionsResponse>(json);
                            // A failed response leaves both lists as they were.
                            if (result?.Missions != null)
                            {
                                // Missions gets a new collection, which raises change
                                // notifications, while AllMissions keeps its instance and has its
                                // contents replaced with the same missions. An empty result clears
                                // both.
                                Missions = new ObservableRangeCollection<Mission>(result.Missions);
                                AllMissions.ReplaceRange(Missions);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        public Command ReloadMissions => new Command(async () =>
        {
            // GetMissions catches its own errors, so IsBusy is always reset after the await.
            IsBusy = true;
            await GetMissions();
            IsBusy = false;
        });

        /// <summary>
        /// Empty or null text restores the full list as a new collection. Otherwise it keeps
        /// missions whose Title or Description contains the text, ignoring case, so "pump" matches
        /// a title of "Water Pump Check". The filter replaces the current Missions contents in
        /// place.
        /// </summary>
        public ICommand SearchMissions => new Command<string>((string searchText) =>
        {
            try
            {
                if (string.IsNullOrEmpty(searchText))
                {
                    Missions = new ObservableRangeCollection<Mission>(AllMissions);
                }
                else
                {
                    searchText = searchText.ToLower();
                    Missions.ReplaceRange(AllMissions.Where(x =>
                       (x.Title != null && x.Title.ToLower().Contains(searchText))
                       || (x.Description != null && x.Description.ToLower().Contains(searchText))
                       ));
                }

            }
            catch (Exception)
            {
            }
        });
    }
}
