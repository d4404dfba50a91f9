/*
 * Drives the company screen: the user's teams, all company teams for administrators, the current
 * customer, its member count, and a picker for users who belong to several customers.
 * LazyIsAppearing loads everything through ApiManager and reads and writes the shared user
 * session. Choosing another customer in the picker stores the new id in the session and cache,
 * refreshes role and user id from the profile endpoint, reruns LazyIsAppearing and broadcasts a
 * ChangedCompanyEvent. Each loader leaves state untouched when its call fails.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using TelraNia.Models;
using TelraNia.Models.Requests;
using TelraNia.Models.Responses;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace TelraNia.ViewModels
{
    class CompanyViewModel : BaseViewModel
    {
        #region Fields
        private readonly Interfaces.IUserSession _userSession;

        private List<Team> _myTeams;
        private List<Team> _allCompanyTeams;
        private bool _showsCompanyTeams;
        private Customer _currentCustomer;
        private int _customerMemberCount;
        private bool _isAdmin;
        private List<Customer> _availableCustomers;
        private bool _hasMultipleCompanies;
        private Customer _selectedCustomer;
        private bool _showsCompanyPicker;

        /// <summary>
        /// Reused by every loader to read JSON straight from the response stream instead of
        /// buffering it into a string.
        /// </summary>
        private readonly JsonSerializer _serializer = new JsonSerializer();
        #endregion

        #region Properties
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
        public List<Team> AllTeams
        {
            get => _allCompanyTeams;
            set
            {
                if (Equals(_allCompanyTeams, value)) return;
                _allCompanyTeams = value;
                RaisePropertyChanged();
            }
        }
        public bool ShowsCompanyTeams
        {
            get => _showsCompanyTeams;
            set
            {
                if (_showsCompanyTeams == value) return;
                _showsCompanyTeams = value;
                RaisePropertyChanged();
            }
        }
        public Customer CurrentCustomer
        {
            get => _currentCustomer;
            set
            {
                if (Equals(_currentCustomer, value)) return;
                _currentCustomer = value;
                RaisePropertyChanged();
            }
        }
        public int CustomerMemberCount
        {
            get => _customerMemberCount;
            set
            {
                if (_customerMemberCount == value) return;
                _customerMemberCount = value;
                RaisePropertyChanged();
            }
        }
        public bool IsAdministrator
        {
            get => _isAdmin;
            set
            {
                if (_isAdmin == value) return;
                _isAdmin = value;
                RaisePropertyChanged();
            }
        }

        public List<Customer> AvailableCustomers
        {
            get => _availableCustomers;
            set
            {
                if (Equals(_availableCustomers, value)) return;
                _availableCustomers = value;
                RaisePropertyChanged();
            }
        }

        public bool HasMultipleCompanies
        {
            get => _hasMultipleCompanies;
            set
            {
                if (_hasMultipleCompanies == value) return;
                _hasMultipleCompanies = value;
                RaisePropertyChanged();
            }
        }
        public Customer SelectedCustomer
        {
            get => _selectedCustomer;
            set
            {
                if (Equals(_selectedCustomer, value)) return;
                // Null is ignored, so a picker that clears its selection does not reset the stored
                // customer.
                if (value == null) return;
                _selectedCustomer = value;
                RaisePropertyChanged();
                // The switch runs only when the id differs from CurrentCustomer; picking the
                // customer already shown just updates the selection.
                if (!_selectedCustomer?.Id.Equals(CurrentCustomer?.Id) == true)
                {
                    ChangeCustomer(_selectedCustomer);
                }
            }
        }

        public bool ShowsCompanyPicker
        {
            get => _showsCompanyPicker;
            set
            {
                if (_showsCompanyPicker == value) return;
                _showsCompanyPicker = value;
                // ToggleShowCompanyPicker builds a new Command on each read, so announcing it
                // makes bindings fetch it again.
                RaisePropertyChanged(nameof(ToggleShowCompanyPicker));
                RaisePropertyChanged();
            }
        }

        #endregion

        #region Constructor
        public CompanyViewModel(
            Interfaces.IUserSession userSession,
            IUserDialogs userDialogs) : base(userDialogs)
        {
            _userSession = userSession;
        }
        #endregion

        #region Overrides
        public async override Task LazyIsAppearing()
        {
            // GetMyTeams runs first and checks the role itself, because IsAdministrator is only
            // set after it. For non-administrators it also fills AllTeams with the same list.
            await GetMyTeams();
            IsAdministrator = IsAdmin(_userSession.User.Role);
            if (IsAdministrator)
            {
                await GetAllTeams();
            }

            // A stored id above zero picks that customer, and an id not in the list leaves
            // CurrentCustomer as it was. Otherwise the first customer becomes current and its id
            // is written into the session.
            if (_userSession.User.SelectedCustomerId > 0)
            {
                var userCompany = _userSession.User.Customers.FirstOrDefault(x =>x.Id == _userSession.User.SelectedCustomerId);
                if (userCompany != null) CurrentCustomer = userCompany;
            }
            else if (_userSession.User.Customers.Count > 0)
            {
                var userCompany = _userSession.User.Customers[0];
                if (userCompany != null)
                {
                    CurrentCustomer = userCompany;
                    _userSession.User.SelectedCustomerId = userCompany.Id;
                }
            }

            await GetCustomerMemberCount();

            // The picker appears only with two or more customers. With one customer,
            // AvailableCustomers keeps any earlier list, but HasMultipleCompanies hides it.
            if (_userSession.User.Customers.Count > 1)
            {
                AvailableCustomers = _userSession.User.Customers;
                HasMultipleCompanies = true;
            }
            else
            {
                HasMultipleCompanies = false;
            }

        }

        private async Task ChangeCustomer(Customer newCustomer)
        {
            // Order matters: the id must be in the session before LazyIsAppearing reruns, because
            // that is where it resolves CurrentCustomer again.
            ShowsCompanyPicker = false;
            _userSession.User.SelectedCustomerId = newCustomer.Id;
            _userSession.InsertUserIntoCache();
            await RefreshUserProfile();
            await LazyIsAppearing();
            // The event carries the current page's type name as its argument and an empty string
            // as sender.
            MessagingCenter.Send(string.Empty, "ChangedCompanyEvent", CurrentPage.GetType().Name);
        }

        private async Task RefreshUserProfile()
        {
            // A failed status leaves the session untouched; only a successful response is parsed.
            using var response = await ApiManager.GetMe();
            if (response.IsSuccessStatusCode)
            {
                using var streamResponse = await response.Content.ReadAsStreamAsync();

                using var sr = new StreamReader(streamResponse);
                using var jsonTextReader = new JsonTextReader(sr);
                try
                {
                    var result = _serializer.Deserialize<UserProfileResult>(jsonTextReader);
                    _userSession.User.UserId = result.Profile.UserId;
                    _userSession.User.Role = result.Profile.Role;
                    _userSession.InsertUserIntoCache();
                }
                catch (Exception ex)
                {
                    // A malformed profile is reported to App Center and swallowed, leaving the
                    // session's previous user id and role in place.
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                }
            }
        }

        private async Task GetMyTeams()
        {
            using var response = await ApiManager.GetMyTeams(new TeamsRequest { ProfilePhotosCount = 3 });
            if (response.IsSuccessStatusCode)
            {
                using var streamResponse = await response.Content.ReadAsStreamAsync();

                using var sr = new StreamReader(streamResponse);
                using var jsonTextReader = new JsonTextReader(sr);
                TeamsResult result = _serializer.Deserialize<TeamsResult>(jsonTextReader);
                MyTeams = result.Teams;
                if (!IsAdmin(_userSession.User.Role))
                {
                    AllTeams = MyTeams;
                }
            }
        }

        private async Task GetCustomerMemberCount()
        {
            using var response = await ApiManager.GetCustomerMemberCount();
            if (response.IsSuccessStatusCode)
            {
                using var streamResponse = await response.Content.ReadAsStreamAsync();

                using var sr = new StreamReader(streamResponse);
                using var jsonTextReader = new JsonTextReader(sr);
                CountResult result = _serializer.Deserialize<CountResult>(jsonTextReader);
                CustomerMemberCount = result.MemberCount;
            }
        }

        private async Task GetAllTeams()
        {
            // Replaces AllTeams even when GetMyTeams had set it to the user's own teams.
            using var response = await ApiManager.GetAllCompanyTeams(new TeamsRequest { ProfilePhotosCount = 3 });
            if (response.IsSuccessStatusCode)
            {
                using var streamResponse = await response.Content.ReadAsStreamAsync();

                using var sr = new StreamReader(streamResponse);
                using var jsonTextReader = new JsonTextReader(sr);
                TeamsResult result = _serializer.Deserialize<TeamsResult>(jsonTextReader);
                AllTeams = result.Teams;
            }
        }
        #endregion

        #region Commands
        /// <summary>
        /// Parameters that are not a Team are ignored; otherwise the team id is passed to
        /// TeamDetailsViewModel as its init data.
        /// </summary>
        public ICommand ViewTeamDetails => new Command(async team =>
        {
            if (team is Team teamDetails)
            {
                await CoreMethods.PushPageModel<TeamDetailsViewModel>(teamDetails.TeamId);
            }
        });

        /// <summary>
        /// Reloads both lists whatever the role, and IsBusy is cleared on the main thread after
        /// both calls finish.
        /// </summary>
        public ICommand ReloadTeams => new Command(async () =>
        {
            IsBusy = true;
            await GetMyTeams();
            await GetAllTeams();
            Device.BeginInvokeOnMainThread(() =>
            {
                IsBusy = false;
            });
        });

        public ICommand ToggleShowCustomerTeams => new Command<string>((value) => 
        { 
            // bool.Parse accepts "true" or "false" in any letter case; any other parameter throws
            // FormatException.
            ShowsCompanyTeams = bool.Parse(value);
        });

        public ICommand ToggleShowCompanyPicker => new Command<string>((value) => 
        {
            // The string parameter is ignored; each run flips the current value.
            ShowsCompanyPicker = !ShowsCompanyPicker;
        });

        #endregion

    }
}
