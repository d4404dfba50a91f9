using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Acr.UserDialogs;
using FreshMvvm;
using TelraNia.Helpers;
using TelraNia.Interfaces;
using TelraNia.Models;
using TelraNia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

namespace TelraNia
{
    /// <summary>
    /// Base view model.
    /// </summary>
    public class BaseViewModel : FreshMvvm.FreshBasePageModel, INotifyPropertyChanged
    {
        /// <summary>
        /// The _user dialogs.
        /// </summary>
        protected readonly IUserDialogs _userDialogs;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:TelraNia.BaseViewModel"/> class.
        /// </summary>
        /// <remarks>
        /// This constructor is required.  Be sure to declare in the inherited classes where they
        /// should be constructed in relation to the other dependency injected arguments
        /// </remarks>
        /// <param name="userDialogs">User dialogs.</param>
        public BaseViewModel(IUserDialogs userDialogs)
        {
            _userDialogs = userDialogs;           
        }
        public override void Init(object initData)
        {
            base.Init(initData);
        }
        /// <summary>
        /// Runs on every appearance, so the title and bar colours are reapplied each time the page
        /// is returned to.
        /// </summary>
        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            if ((IServicesHandler.Instance.CallBackViewModel is SosAlertPreviewViewModel) || (IServicesHandler.Instance.CallBackViewModel is AlertPreviewViewModel))
                CurrentPage.Title = TranslationManager.Translate("EmergencyAlert");
            else
                CurrentPage.Title = GetType().Name.Replace("PageModel", "").Replace("ViewModel", "");

            // Whatever the branch above picked, the title is finally set from the translation of
            // the full type name, and that is what the page shows.
            CurrentPage.Title = TranslationManager.Translate(GetType().Name);
            // Bar colours are set only when the page sits inside a NavigationPage. Subclasses that
            // call this first and then set their own colours end up with theirs.
            if (((Page)CurrentPage).Parent is NavigationPage page)
            {
                page.BarBackgroundColor = Color.White;
            }

            if (((Page)CurrentPage).Parent is NavigationPage page2)
            {
                page2.BarTextColor = Color.Black;
            }
        }

        /// <summary>
        /// Raises the property changed event.
        /// </summary>
        /// <param name="propertyName">Property name.</param>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Every change raises FreshMvvm's general state-changed notification. The property
            // name itself is not passed on.
            this.MvvmStateHasChanged();
        }

        /// <summary>
        /// The will grid load.
        /// </summary>
        protected virtual void WillGridLoad()
        {
        }

        /// <summary>
        /// The did grid load.
        /// </summary>
        protected virtual void DidGridLoad()
        {
        }

        /// <summary>
        /// The property is in error.
        /// </summary>
        /// <returns><c>true</c>, if property is in error was errored, <c>false</c> otherwise.</returns>
        /// <param name="errorMessage">Error message.</param>
        protected virtual bool PropertyIsInError(object errorMessage)
        {
            // By default no property is in error. View models with real checks override this.
            return false;
        }

        /// <summary>
        /// Validates the and cancel if error.
        /// </summary>
        /// <returns><c>true</c>, if and cancel if error was validated, <c>false</c> otherwise.</returns>
        protected virtual bool ValidateAndCancelIfError()
        {
            var result = false;
            var message = String.Empty;

            if (result)
                _userDialogs.Alert(message, "Sorry", "OK");

            return !result;
        }
    }
}
