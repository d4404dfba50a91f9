using TelraNia.Constants;
using TelraNia.Controls;
using TelraNia.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveryStatusView : ContentPage
    {
        private DataTemplate CreateDeliveryUserTemplate()
        {
            // The factory runs for each templated item, so every row gets its own views.
            return new DataTemplate(() =>
            {
                var photo = new Image();
                photo.SetBinding(Image.SourceProperty, nameof(DeliveryReportUser.ProfilePhoto));

                var userName = new Label();
                userName.SetBinding(Label.TextProperty, nameof(DeliveryReportUser.UserName));

                var deviceCount = new Label();
                // This path goes through Devices to its Count, so it is a plain string; renaming
                // Devices won't flag it here.
                deviceCount.SetBinding(Label.TextProperty, "Devices.Count");

                return new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children = { photo, userName, deviceCount }
                };
            });
        }
    }
}
