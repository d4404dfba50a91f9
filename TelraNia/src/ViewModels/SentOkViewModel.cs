/*
 * Shows a confirmation message, by default the translated "SentOk" text or else text taken from
 * the navigation data, and pops back to the root page three seconds after the page appears.
 */
using System;
using Acr.UserDialogs;
using TelraNia.Helpers;
using Xamarin.Forms;

namespace TelraNia.ViewModels
{
    public class SentOkViewModel : BaseViewModel
    {
        #region Fields
        private string _message;
        #endregion
        #region PrivateProperties
        #endregion
        #region PublicProperties
        public string Message
        {
            get => _message;
            set
            {
                if (string.Equals(_message, value, StringComparison.Ordinal)) return;
                _message = value;
                RaisePropertyChanged(nameof(Message));
            }
        }
        #endregion
        public SentOkViewModel(IUserDialogs userDialogs) : base(userDialogs)
        {
            Message = TranslationManager.Translate("SentOk");
        }

        public override void Init(object initData)
        {
            base.Init(initData);
            // Any non-null navigation value replaces the default through its ToString.
            if (initData != null)
                Message = initData.ToString();
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            Device.StartTimer(TimeSpan.FromSeconds(3), () =>
            {
                Console.WriteLine("Wait and go to startpage");
                CoreMethods.PopToRoot(true);
                // Returning false makes the timer fire only once.
                return false;
            });
        }
    }
}
