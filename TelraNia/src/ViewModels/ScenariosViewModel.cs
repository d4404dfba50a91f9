/*
 * Loads the selected customer's scenarios when the page opens and again on ReloadScenarios, sorted
 * by SortIndex. A loading flag is raised only around the request. The view calls ShowSendPopup
 * with a tapped scenario, and the drag commands only give haptic feedback.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using TelraNia.Helpers;
using TelraNia.Models;
using TelraNia.Models.Responses;
using TelraNia.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TelraNia.ViewModels
{
    /// <summary>
    /// Lists every scenario of the selected customer. A tapped card opens the same send popup as
    /// the favourites on the home page.
    /// </summary>
    public class ScenariosViewModel : BaseViewModel
    {
        /// <summary>
        /// Reused for each response read in GetScenarios.
        /// </summary>
        private readonly JsonSerializer _serializer = new JsonSerializer();

        private ObservableCollection<Scenario> _scenarios = new ObservableCollection<Scenario>();
        public ObservableCollection<Scenario> Scenarios
        {
            get => _scenarios;
            set
            {
                if (Equals(_scenarios, value)) return;
                _scenarios = value;
                RaisePropertyChanged(nameof(Scenarios));
            }
        }

        private int _currentIndex;
        public int CurrentIndex
        {
            get => _currentIndex;
            set
            {
                if (_currentIndex == value) return;
                _currentIndex = value;
                RaisePropertyChanged(nameof(CurrentIndex));
            }
        }

        /// <summary>
        /// True only while a request is in flight; the finally block clears it on success, error
        /// status or exception.
        /// </summary>
        private bool _isLoadingScenarios;
        public bool IsLoadingScenarios
        {
            get => _isLoadingScenarios;
            set
            {
                if (_isLoadingScenarios == value) return;
                _isLoadingScenarios = value;
                RaisePropertyChanged(nameof(IsLoadingScenarios));
            }
        }

        public ScenariosViewModel(IUserDialogs userDialogs) : base(userDialogs)
        {
        }

        /// <summary>
        /// This is async void, so the navigation framework does not wait for the scenarios to load.
        /// </summary>
        public override async void Init(object initData)
        {
            base.Init(initData);
            await GetScenarios();
        }

        /// <summary>
        /// Reload follows the same rules as the first load, including the connection check.
        /// </summary>
        public ICommand ReloadScenarios => new Command(async () => await GetScenarios());

        // The list reorders its own items while dragging; the commands only give feedback.
        public ICommand DragStarted => new Command(() => HapticFeedback.Perform(HapticFeedbackType.LongPress));

        public ICommand DragStopped => new Command(() => HapticFeedback.Perform(HapticFeedbackType.Click));

        public async Task ShowSendPopup(Scenario scenario)
        {
            // Each call pushes a new popup built for that one scenario.
            await PopupNavigation.Instance.PushAsync(new SendScenarioPopupView(scenario));
        }

        /// <summary>
        /// On no connection, an error status or a parse failure the current list stays.
        /// </summary>
        private async Task GetScenarios()
        {
            if (!ConnectionHelper.CheckConnection())
            {
                // The flag is cleared here as well, because this path returns before the try block
                // and its finally.
                ShowNoInternetError();
                IsLoadingScenarios = false;
                return;
            }

            IsLoadingScenarios = true;
            try
            {
                using (var response = await ApiManager.GetScenariosForCustomer())
                {
                    // A non-success status leaves the current list unchanged.
                    if (response.IsSuccessStatusCode)
                    {
                        using (Stream stream = await response.Content.ReadAsStreamAsync())
                        using (var streamReader = new StreamReader(stream))
                        using (var jsonReader = new JsonTextReader(streamReader))
                        {
                            var apiResult = _serializer.Deserialize<GetScenariosResponse>(jsonReader);
                            // Sorted ascending by SortIndex, for example 2, 0, 1 becomes 0, 1, 2.
                            // OrderBy is stable, so equal indexes keep the server's order. A
                            // missing list gives an empty collection.
                            Scenarios = apiResult?.Scenarios != null
                                ? new ObservableCollection<Scenario>(apiResult.Scenarios.OrderBy(x => x.SortIndex))
                                : new ObservableCollection<Scenario>();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are logged only, and the list shown before the request stays.
                Crashes.TrackError(e);
            }
            finally
            {
                IsLoadingScenarios = false;
            }
        }
    }
}
