/*
 * Builds the profile page's whole control tree in code and lays it out as one vertical, scrollable
 * list. Every control is wired by string binding paths, such as "MyProfile.Name" or
 * "OpenSosContacts", instead of event handlers. Those paths resolve against the page's
 * BindingContext, which is not set here, so until one is assigned, labels stay empty and taps and
 * buttons run no command. A few controls are kept in members instead of locals, so they stay
 * reachable after construction.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileView : ContentPage
    {
        /// <summary>
        /// The page is fully built when the constructor returns, because InitComponent creates and
        /// places every control synchronously.
        /// </summary>
        public ProfileView() => this.InitComponent();

        private void InitComponent()
        {
            // Stores a reference to the page itself in Profile before any control is created.
            Profile = this;

            var photoTap = new TapGestureRecognizer();
            // The photo has no button, so tapping the image is the only way to reach the EditPhoto
            // command.
            photoTap.SetBinding(TapGestureRecognizer.CommandProperty, "EditPhoto");
            var photo = new Image();
            photo.SetBinding(Image.SourceProperty, "MyProfile.ProfilePhoto");
            photo.GestureRecognizers.Add(photoTap);

            ProfileNameLabel = new Label();
            ProfileNameLabel.SetBinding(Label.TextProperty, "MyProfile.Name");

            var companyTap = new TapGestureRecognizer();
            // The company label shows Customer.Name, while the labels that follow read from
            // MyProfile.
            companyTap.SetBinding(TapGestureRecognizer.CommandProperty, "TopSecretCommand");
            CompanyNameLabel = new Label();
            CompanyNameLabel.SetBinding(Label.TextProperty, "Customer.Name");
            CompanyNameLabel.GestureRecognizers.Add(companyTap);

            var emailLabel = new Label();
            emailLabel.SetBinding(Label.TextProperty, "MyProfile.Email");
            var mobileLabel = new Label();
            mobileLabel.SetBinding(Label.TextProperty, "MyProfile.Mobile");
            var roleLabel = new Label();
            roleLabel.SetBinding(Label.TextProperty, "MyProfile.Role");

            // The recognizer on the row and the button inside it bind to the same OpenSosContacts
            // command, so either one opens the same place.
            var sosTap = new TapGestureRecognizer();
            sosTap.SetBinding(TapGestureRecognizer.CommandProperty, "OpenSosContacts");
            var sosCountLabel = new Label();
            // Binding to Count shows how many entries SosContacts holds, for example 2 for two
            // contacts.
            sosCountLabel.SetBinding(Label.TextProperty, "SosContacts.Count");
            var sosButton = new Button();
            sosButton.SetBinding(Button.CommandProperty, "OpenSosContacts");
            var sosRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { sosCountLabel, sosButton }
            };
            sosRow.GestureRecognizers.Add(sosTap);

            // Follows the same row pattern as the SOS row, using the Devices count and the
            // OpenMyDevices command.
            var devicesTap = new TapGestureRecognizer();
            devicesTap.SetBinding(TapGestureRecognizer.CommandProperty, "OpenMyDevices");
            var devicesCountLabel = new Label();
            devicesCountLabel.SetBinding(Label.TextProperty, "Devices.Count");
            var devicesButton = new Button();
            devicesButton.SetBinding(Button.CommandProperty, "OpenMyDevices");
            var devicesRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { devicesCountLabel, devicesButton }
            };
            devicesRow.GestureRecognizers.Add(devicesTap);

            var languageTap = new TapGestureRecognizer();
            languageTap.SetBinding(TapGestureRecognizer.CommandProperty, "ChooseLanguage");
            var languageLabel = new Label();
            languageLabel.SetBinding(Label.TextProperty, "SelectedLanguage");
            languageLabel.GestureRecognizers.Add(languageTap);

            // Only the picker's items are bound, not its selection, so picking an item does not by
            // itself change SelectedTheme.
            var themePicker = new Picker();
            themePicker.SetBinding(Picker.ItemsSourceProperty, "Themes");
            var selectedThemeLabel = new Label();
            selectedThemeLabel.SetBinding(Label.TextProperty, "SelectedTheme");

            // TwoWay bindings write each radio button's checked state back to its property.
            // Buttons that share this parent layout act as one group, so checking Dark unchecks
            // Auto and Light.
            var autoThemeOption = new RadioButton();
            autoThemeOption.SetBinding(RadioButton.IsCheckedProperty, "IsAutoTheme", BindingMode.TwoWay);
            var lightThemeOption = new RadioButton();
            lightThemeOption.SetBinding(RadioButton.IsCheckedProperty, "IsLightTheme", BindingMode.TwoWay);
            var darkThemeOption = new RadioButton();
            darkThemeOption.SetBinding(RadioButton.IsCheckedProperty, "IsDarkTheme", BindingMode.TwoWay);
            var themeOptions = new StackLayout
            {
                Children = { autoThemeOption, lightThemeOption, darkThemeOption }
            };

            var localAuthSwitch = new Switch();
            localAuthSwitch.SetBinding(Switch.IsToggledProperty, "RequiresLocalAuthentication", BindingMode.TwoWay);
            var authenticationRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { localAuthSwitch }
            };
            // Hiding the row does not detach the switch's TwoWay binding to
            // RequiresLocalAuthentication.
            authenticationRow.SetBinding(VisualElement.IsVisibleProperty, "HasAuthenticationAvailable");

            FlickButtonsPanel = new StackLayout();
            // The trigger hides the panel only while FlicButtons.Count equals 0. With 3 buttons it
            // does not apply, and the panel keeps its default of visible.
            FlickButtonsPanel.Triggers.Add(new DataTrigger(typeof(StackLayout))
            {
                Binding = new Binding("FlicButtons.Count"),
                Value = 0,
                Setters = { new Setter { Property = VisualElement.IsVisibleProperty, Value = false } }
            });
            // BindableLayout creates one child view per item in FlicButtons and rebuilds the
            // children when the source changes.
            FlickButtonsPanel.SetBinding(BindableLayout.ItemsSourceProperty, "FlicButtons");

            var orderButton = new Button();
            orderButton.SetBinding(Button.CommandProperty, "OrderButtons");
            var flicSection = new StackLayout
            {
                Children = { FlickButtonsPanel, orderButton }
            };
            // The panel is shown only when HasFlicAccess is true and the list is not empty,
            // because the section's visibility and the trigger both apply.
            flicSection.SetBinding(VisualElement.IsVisibleProperty, "HasFlicAccess");

            var scanButton = new Button();
            scanButton.SetBinding(Button.CommandProperty, "ScanForButtons");
            var scanIndicator = new ActivityIndicator();
            scanIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "FlicIsScanning");
            var scanRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { scanButton, scanIndicator }
            };
            scanRow.SetBinding(VisualElement.IsVisibleProperty, "HasFlicAccess");

            // Both pickers get no items and no bindings here and are only placed at the end of the
            // layout.
            NoPosModePicker = new Picker();
            SilentModePicker = new Picker();

            // The order of the children below is the top-to-bottom order on screen, and the
            // ScrollView lets the list exceed the screen height.
            Content = new ScrollView
            {
                Content = new StackLayout
                {
                    Children =
                    {
                        photo,
                        ProfileNameLabel,
                        CompanyNameLabel,
                        emailLabel,
                        mobileLabel,
                        roleLabel,
                        sosRow,
                        devicesRow,
                        languageLabel,
                        themePicker,
                        selectedThemeLabel,
                        themeOptions,
                        authenticationRow,
                        flicSection,
                        scanRow,
                        NoPosModePicker,
                        SilentModePicker
                    }
                }
            };
        }
    }
}
