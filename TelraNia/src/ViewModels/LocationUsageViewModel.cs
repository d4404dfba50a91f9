/*
 * Recolors the hosting navigation bar each time the page appears, taking its background and text
 * colors from the app's shared resources.
 */
using System;
using Acr.UserDialogs;
using TelraNia.Helpers;
using Xamarin.Forms;

namespace TelraNia.ViewModels
{
    public class LocationUsageViewModel : BaseViewModel
    {
        public LocationUsageViewModel(IUserDialogs userDialogs) : base(userDialogs)
        {
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            // Only applies when the page sits inside a NavigationPage; otherwise nothing changes.
            if(CurrentPage.Parent is NavigationPage parent)
            {
                parent.BarBackgroundColor = (Color)Application.Current.Resources["PageBackground"];
                parent.BarTextColor = (Color)Application.Current.Resources["BodyColor"];
            }
        }
    }
}
