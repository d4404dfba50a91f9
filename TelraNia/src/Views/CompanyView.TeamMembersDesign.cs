/*
 * Keeps the company page's teammate views in step with messages from the rest of the app. Its
 * constructor subscribes to three messages. A lost session shows a dialog unless the view model is
 * mid-transition. Messages about a removed or added member reload the teammates and rebind both
 * lists to the new collection; after a removal the modal closes, and after an addition the
 * new-member page opens. A template draws each teammate's photo as a small circle.
 */
using Acr.UserDialogs;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using FFImageLoading.Transformations;
using TelraNia.Helpers.CacheFactories;
using TelraNia.Helpers.Utils;
using TelraNia.ViewModels;
using TelraNia.Views.Cells;
using TelraNia.Models;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;
using Grid = Xamarin.Forms.Grid;

namespace TelraNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompanyView : ContentPage
    {
        public CompanyView()
        {
            InitializeComponent();
            IsBusy = false;
            MessagingCenter.Subscribe<Location.Project, long>(this, CommonConfig.SessionLostBroadcast, (sender, comId) =>
            {
                // The dialog is skipped while the view model's IsInTransition flag is set.
                if (((CompanyViewModel)BindingContext).IsInTransition) return;
                ViewHelper.ShowSessionLostDialog();
            });
            // The member list and the photo strip share one collection, so both show the same
            // teammates.
            MemberCollectionView.ItemsSource = Members;
            JoinedProfilePhotos.ItemsSource = Members;
            MessagingCenter.Subscribe<Location.Project>(this, CommonConfig.GetMessageKey(parameters: "removeMember"),
                async sender =>
                {
                    var vm = (CompanyViewModel)BindingContext;
                    // The fetch is awaited before Teams[0] is read, so the refreshed teammates are
                    // the ones assigned; Teams must hold at least one team.
                    await vm.FetchAndDisplayTeammates();
                    Members = vm.Teams[0].Teammates;
                    // ItemsSource is set again because Members now refers to a new collection that
                    // the views are not yet bound to.
                    MemberCollectionView.ItemsSource = Members;
                    JoinedProfilePhotos.ItemsSource = Members;
                    
                    await navigationPage.PopModalAsync();
                });

            MessagingCenter.Subscribe<Location.Project>(this, CommonConfig.GetMessageKey(parameters: "addMember"),
                async sender =>
                {
                    var vm = (CompanyViewModel)BindingContext;
                    await vm.FetchAndDisplayTeammates();
                    Members = vm.Teams[0].Teammates;
                    MemberCollectionView.ItemsSource = Members;
                    JoinedProfilePhotos.ItemsSource = Members;
                    // After an addition the page stays in the flow and opens the new-member page.
                    OpenNewTeamMemberPage(Teams[0].NewTeammates);
                });
        }

        private static DataTemplate CreateProfilePhotoTemplate()
        {
            return new DataTemplate(() =>
            {
                // The negative left margin makes neighbouring 35x35 photos overlap; with
                // RetryCount at 0, a failed load shows the placeholder at once.
                var photo = new SvgCachedImage
                {
                    Margin = new Thickness(-10, 8, 0, 0),
                    Aspect = Aspect.AspectFit,
                    DownsampleToViewSize = true,
                    ErrorPlaceholder = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter()
                        .ConvertFromInvariantString("resource://TelraNia.Svg.unknownProfile.svg"),
                    HeightRequest = 35,
                    HorizontalOptions = LayoutOptions.Center,
                    RetryCount = 0,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 35,
                    CacheKeyFactory = new ProfileImageCacheFactory()
                };
                // Crops the image to a circle with a white border.
                photo.Transformations.Add(new CircleTransformation(20, "#ffffff"));
                // The path "." binds the whole item, so each item in the source must itself
                // convert to an image source.
                photo.SetBinding(CachedImage.SourceProperty, ".");
                return photo;
            });
        }
    }
}
