using Rg.Plugins.Popup.Pages;
using TelraNia.Models;
using TelraNia.ViewModels;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SendScenarioPopupView : PopupPage
    {
        private CollectionView CreateRecipientsView()
        {
            // The fixed height makes a long recipient list scroll here instead of pushing the form
            // down.
            var recipientsView = new CollectionView
            {
                Margin = new Thickness(0, 16, 0, 0),
                HeightRequest = 150
            };
            recipientsView.SetBinding(ItemsView.ItemsSourceProperty, nameof(SendScenarioPopupViewModel.Recipients));
            recipientsView.ItemTemplate = new DataTemplate(() =>
            {
                // The template runs for each realized row, so this style lookup repeats for every
                // row.
                var nameLabel = new Label { Style = FindStyle("Body") };
                nameLabel.SetBinding(Label.TextProperty, nameof(SimpleUser.Name));
                return new ContentView
                {
                    Padding = new Thickness(4, 4),
                    Content = nameLabel
                };
            });
            return recipientsView;
        }

        /// <summary>
        /// Page resources win over application ones. Returns null when neither holds a Style under
        /// the key, which leaves labels in the default style.
        /// </summary>
        private Style FindStyle(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value as Style;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as Style;
            return null;
        }
    }
}
