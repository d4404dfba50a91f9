/*
 * Verifies the SMS code for the User passed to Init. The mobile number, device id and trimmed code
 * go to ApiManager.VerifyCode. On success the access token is saved, the reply's name, email and
 * customers are copied onto the user, and the user is stored in the session. A failed status, a
 * missing token, an inactive account or any exception all end in the same generic alert.
 * GoToStartPage relies on a verification having stored the session user.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using TelraNia.Interfaces;
using TelraNia.Models;
using TelraNia.Models.Enums;
using TelraNia.Models.Requests;
using TelraNia.Models.Responses;
using TelraNia.Resources;
using TelraNia.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TelraNia.ViewModels
{
    /// <summary>
    /// Second login step. LoginViewModel pushes the User holding the mobile number; the code sent
    /// by SMS is verified here, the access token and the user are stored, and a welcome is shown
    /// until the user goes on to the main tabs.
    /// </summary>
    public class VerifyPinViewModel : BaseViewModel
    {
        private readonly IUserSession _userSession;
        private readonly JsonSerializer _serializer = new JsonSerializer();

        private User _user;
        public User User
        {
            get => _user;
            set
            {
                if (Equals(_user, value)) return;
                _user = value;
                RaisePropertyChanged(nameof(User));
            }
        }

        private string _pinCode;
        public string PinCode
        {
            get => _pinCode;
            set
            {
                // Ordinal, so "123" and "123 " count as different values; the spaces are only
                // trimmed when the request is built.
                if (string.Equals(_pinCode, value, StringComparison.Ordinal)) return;
                _pinCode = value;
                RaisePropertyChanged(nameof(PinCode));
            }
        }

        private bool _isActiveUser;
        public bool IsActiveUser
        {
            get => _isActiveUser;
            set
            {
                if (_isActiveUser == value) return;
                _isActiveUser = value;
                RaisePropertyChanged(nameof(IsActiveUser));
            }
        }

        public VerifyPinViewModel(IUserSession userSession, IUserDialogs userDialogs) : base(userDialogs)
        {
            _userSession = userSession;
        }

        public override void Init(object initData)
        {
            base.Init(initData);
            // Any initData that is not a User, null included, gives an empty User, whose Mobile is
            // then sent as it stands.
            User = initData as User ?? new User();
        }

        /// <summary>
        /// The getter builds a new Command on each read; failures inside VerifyCode are caught
        /// there, not by the command.
        /// </summary>
        public Command Next => new Command(async () => await VerifyCode());

        public Command GoToStartPage => new Command(async () =>
        {
            await LoadingScreenView.ShowLoggedInView(_userSession.User);
        });

        private async Task VerifyCode()
        {
            if (string.IsNullOrWhiteSpace(PinCode))
            {
                // A blank or whitespace-only code returns without a request or any alert.
                return;
            }

            if (string.IsNullOrEmpty(User.DeviceId))
            {
                // Fetched once and kept on the User, so a retry sends the same id.
                User.DeviceId = DependencyService.Get<IDeviceIdentifiers>().GetDeviceId();
            }

            _userDialogs.ShowLoading(AppResources.Loading);
            try
            {
                var request = new VerifyPinCodeBody
                {
                    Msisdn = User.Mobile,
                    DeviceId = User.DeviceId,
                    Code = PinCode.Trim()
                };
                using (HttpResponseMessage response = await ApiManager.VerifyCode(request))
                {
                    // The indicator goes as soon as a reply arrives, before any alert; the catch
                    // hides it again, since an exception can come before or after this point.
                    _userDialogs.HideLoading();
                    if (!response.IsSuccessStatusCode)
                    {
                        await ShowVerificationError();
                        return;
                    }

                    using (Stream stream = await response.Content.ReadAsStreamAsync())
                    using (StreamReader streamReader = new StreamReader(stream))
                    using (JsonTextReader reader = new JsonTextReader(streamReader))
                    {
                        var result = _serializer.Deserialize<VerifyCodeResponse>(reader);
                        // A JSON null body or an empty token fails before anything is saved.
                        if (result == null || string.IsNullOrEmpty(result.AccessToken))
                        {
                            await ShowVerificationError();
                            return;
                        }

                        // The token and user are stored before the status check, so an inactive
                        // account still leaves both saved.
                        await LoadingScreenView.SaveAccessToken(result.AccessToken);

                        var user = User;
                        user.UserName = result.UserName;
                        user.Email = result.UserEmail;
                        // A missing list becomes empty, so FirstOrDefault gives null and no
                        // customer is selected.
                        user.Customers = result.Customers ?? new System.Collections.Generic.List<Customer>();
                        user.UserType = UserType.Registered;
                        // The first customer is selected: for customers [A, B], SelectedCustomerId
                        // becomes A.Id.
                        var customer = user.Customers.FirstOrDefault();
                        if (customer != null)
                        {
                            user.SelectedCustomerId = customer.Id;
                            user.SelectedCustomer = customer;
                            user.CustomerName = customer.Name;
                        }
                        // The setter also writes the user into the cache.
                        _userSession.User = user;
                        // User is a plain model, so the welcome labels rebind through this.
                        RaisePropertyChanged(nameof(User));

                        // "Active" or "ACTIVE" count as active; null or any other status gives
                        // false and the error alert.
                        IsActiveUser = string.Equals(result.AccountStatus, "active", StringComparison.OrdinalIgnoreCase);
                        if (!IsActiveUser)
                        {
                            await ShowVerificationError();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _userDialogs.HideLoading();
                // Network, HTTP and JSON failures alike are reported to App Center and shown as
                // the generic alert.
                Crashes.TrackError(e);
                await ShowVerificationError();
            }
        }

        private async Task ShowVerificationError()
        {
            await _userDialogs.AlertAsync(AppResources.GenericErrorMessage,
                AppResources.GenericErrorTitle,
                AppResources.OKButton);
        }
    }
}
