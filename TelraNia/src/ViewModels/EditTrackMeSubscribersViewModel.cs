/*
 * Lets the signed-in user pick which company users are tracking subscribers, using two lists that
 * together hold each user at most once. Init seeds SelectedRecipients, and every appearance
 * reloads AllCompanyUsers from the API without the selected users or the signed-in user. The two
 * commands move a user from one list to the other and sort the receiving list by Name. After each
 * move, the selected users' ids are written to the session user and the user is cached.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using TelraNia.Interfaces;
using TelraNia.Models;
using TelraNia.Models.Requests;
using TelraNia.Models.Responses;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace TelraNia.ViewModels
{
    public class EditTrackMeSubscribersViewModel : BaseViewModel
    {
        private readonly IUserSession _userSession;
        /// <summary>
        /// One serializer is kept and reused for every fetch.
        /// </summary>
        private readonly JsonSerializer _serializer = new JsonSerializer();

        public EditTrackMeSubscribersViewModel(IUserSession userSession, IUserDialogs userDialogs) : base(userDialogs)
        {
            _userSession = userSession;
        }

        /// <summary>
        /// initData is the current list of followers. Any other type leaves the selection empty.
        /// </summary>
        public override void Init(object initData)
        {
            base.Init(initData);
            // A list is wrapped in a new collection, so later changes go to that collection and
            // not to the caller's list, and the setter raises a change notice for bound views.
            if (initData is List<SimpleUser> users)
            {
                SelectedRecipients = new ObservableRangeCollection<SimpleUser>(users);
            }
        }

        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            // Bar colours are set only when the page sits in a NavigationPage, and the cast needs
            // both resource keys to hold a Color.
            if (CurrentPage.Parent is NavigationPage navPage)
            {
                navPage.BarBackgroundColor = (Color)Application.Current.Resources["PageBackground"];
                navPage.BarTextColor = (Color)Application.Current.Resources["BodyColor"];
            }

            // The user list is fetched again on every appearance.
            await GetCompanyUsers();
        }

        /// <summary>
        /// Fetches one page of up to 1000 users. A failed or empty response leaves AllCompanyUsers
        /// unchanged.
        /// </summary>
        private async Task GetCompanyUsers()
        {
            // The response is disposed when the method ends, whether or not it succeeded.
            using var response = await ApiManager.GetCompanyUsers(new PagedRequest
            {
                Page = 1,
                PageSize = 1000
            });
            if (response.IsSuccessStatusCode)
            {
                // Deserializing straight from the stream avoids loading the whole body into a
                // string first.
                using var stream = await response.Content.ReadAsStreamAsync();
                using var streamReader = new StreamReader(stream);
                using var jsonTextReader = new JsonTextReader(streamReader);

                var result = _serializer.Deserialize<GetSimplifiedUsersResponse>(jsonTextReader);
                // A null result, null Users or a count of zero all skip the update.
                if (result?.Users?.Count > 0)
                {
                    // The users are copied so the removals below do not change the deserialized
                    // response.
                    var newRecipients = new List<SimpleUser>(result.Users);
                    // Users already selected are removed, so nobody appears in both lists.
                    // SingleOrDefault throws if the response repeats a UserId.
                    foreach (var user in SelectedRecipients)
                    {
                        // With selected id 7 and response ids 3, 7 and 9, the result is 3 and 9; a
                        // selected id missing from the response gives null, and removing null
                        // changes nothing.
                        newRecipients.Remove(newRecipients.SingleOrDefault(x => x.UserId == user.UserId));
                    }
                    // The signed-in user is removed so they cannot pick themselves.
                    newRecipients.Remove(newRecipients.SingleOrDefault(x => x.UserId == _userSession.User.UserId));
                    var sortedRecipients = newRecipients.OrderBy(x => x.Name).ToList();
                    // ReplaceRange swaps the whole content in one call, so views see one update
                    // rather than one per user.
                    AllCompanyUsers.ReplaceRange(sortedRecipients);
                }
            }
        }

        public ICommand RemoveFromSelected
        {
            get
            {
                // Each read of the property builds a new Command, so no state is kept between
                // reads.
                return new Command(async (e) =>
                {
                    if (e is SimpleUser user)
                    {
                        Console.WriteLine(Tag + " Remove user" + user.Name);
                        // Remove and the later Add rely on the same SimpleUser instance that the
                        // view passed in as the parameter.
                        SelectedRecipients.Remove(user);
                        AllCompanyUsers.Add(user);
                        // The user is first appended at the end; with names Ann and Cy plus the
                        // returned Bo, the list becomes Ann, Bo, Cy.
                        var sortedRecipients = AllCompanyUsers.OrderBy(x => x.Name).ToList();
                        AllCompanyUsers.ReplaceRange(sortedRecipients);

                        // The session and its cache are updated after every change, so the
                        // selection is kept without a separate save.
                        _userSession.User.TrackingSubscriberIds = SelectedRecipients .Select(x => x.UserId).ToArray();
                        // The array is rebuilt from the full selection, so it always matches the
                        // list as it now stands.
                        _userSession.InsertUserIntoCache();
                    }
                });
            }
        }

        public ICommand AddToSelected
        {
            get
            {
                return new Command(async (e) =>
                {
                    if (e is SimpleUser user)
                    {
                        Console.WriteLine(Tag + " add user" + user.Name);
                        // Taking the user out of AllCompanyUsers first keeps them from being in
                        // both lists.
                        AllCompanyUsers.Remove(user);
                        // The sorted copy must be taken before Clear empties SelectedRecipients.
                        SelectedRecipients.Add(user);
                        var sorterSelected = SelectedRecipients.OrderBy(x => x.Name).ToList();
                        SelectedRecipients.Clear();
                        SelectedRecipients.AddRange(sorterSelected);

                        _userSession.User.TrackingSubscriberIds = SelectedRecipients.Select(x => x.UserId).ToArray();
                        _userSession.InsertUserIntoCache();
                    }
                });
            }
        }


        private ObservableRangeCollection<SimpleUser> _allCompanyUsers = new ObservableRangeCollection<SimpleUser>();
        public ObservableRangeCollection<SimpleUser> AllCompanyUsers
        {
            get => _allCompanyUsers;
            set
            {
                // Assigning the same collection returns early, so no change notice is raised.
                if (Equals(_allCompanyUsers, value))
                {
                    return;
                }
                _allCompanyUsers = value;
                RaisePropertyChanged(nameof(AllCompanyUsers));
            }
        }

        private ObservableRangeCollection<SimpleUser> _selectedRecipients = new ObservableRangeCollection<SimpleUser>();
        public ObservableRangeCollection<SimpleUser> SelectedRecipients
        {
            get => _selectedRecipients;
            set
            {
                // As with AllCompanyUsers, a notice is raised only when a different collection is
                // assigned.
                if (Equals(_selectedRecipients, value))
                {
                    return;
                }
                _selectedRecipients = value;
                RaisePropertyChanged(nameof(SelectedRecipients));
            }
        }

    }
}
