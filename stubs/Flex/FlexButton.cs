// Stand-in for Flex.Controls.FlexButton (Flex): a button of an icon and a text that runs its ClickedCommand and
// raises Clicked when tapped, and in toggle mode flips IsToggled; also the namespace Flex, which the app imports.
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Flex.Controls
{
    public class FlexButton : ContentView
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(FlexButton), null,
            propertyChanged: (b, o, n) => ((FlexButton)b).Refresh());

        public static readonly BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(ImageSource), typeof(FlexButton), null,
            propertyChanged: (b, o, n) => ((FlexButton)b).Refresh());

        public static readonly BindableProperty ForegroundColorProperty = BindableProperty.Create(nameof(ForegroundColor), typeof(Color), typeof(FlexButton), Color.Default,
            propertyChanged: (b, o, n) => ((FlexButton)b).Refresh());

        public static readonly BindableProperty ClickedCommandProperty = BindableProperty.Create(nameof(ClickedCommand), typeof(ICommand), typeof(FlexButton), null);

        public static readonly BindableProperty ClickedCommandParameterProperty = BindableProperty.Create(nameof(ClickedCommandParameter), typeof(object), typeof(FlexButton), null);

        public static readonly BindableProperty ToggleModeProperty = BindableProperty.Create(nameof(ToggleMode), typeof(bool), typeof(FlexButton), false);

        public static readonly BindableProperty IsToggledProperty = BindableProperty.Create(nameof(IsToggled), typeof(bool), typeof(FlexButton), false, BindingMode.TwoWay);

        readonly Image _icon = new Image { IsVisible = false, VerticalOptions = LayoutOptions.Center };
        readonly Label _text = new Label { IsVisible = false, VerticalOptions = LayoutOptions.Center };

        public FlexButton()
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) => OnClicked();
            GestureRecognizers.Add(tap);
            Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                Children = { _icon, _text }
            };
        }

        public event EventHandler Clicked;

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public ImageSource Icon
        {
            get => (ImageSource)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public Color ForegroundColor
        {
            get => (Color)GetValue(ForegroundColorProperty);
            set => SetValue(ForegroundColorProperty, value);
        }

        public ICommand ClickedCommand
        {
            get => (ICommand)GetValue(ClickedCommandProperty);
            set => SetValue(ClickedCommandProperty, value);
        }

        public object ClickedCommandParameter
        {
            get => GetValue(ClickedCommandParameterProperty);
            set => SetValue(ClickedCommandParameterProperty, value);
        }

        /// <summary>When on, each click flips IsToggled.</summary>
        public bool ToggleMode
        {
            get => (bool)GetValue(ToggleModeProperty);
            set => SetValue(ToggleModeProperty, value);
        }

        public bool IsToggled
        {
            get => (bool)GetValue(IsToggledProperty);
            set => SetValue(IsToggledProperty, value);
        }

        void OnClicked()
        {
            if (!IsEnabled)
                return;
            if (ToggleMode)
                IsToggled = !IsToggled;
            Clicked?.Invoke(this, EventArgs.Empty);
            var command = ClickedCommand;
            if (command != null && command.CanExecute(ClickedCommandParameter))
                command.Execute(ClickedCommandParameter);
        }

        void Refresh()
        {
            _text.Text = Text;
            _text.IsVisible = !string.IsNullOrEmpty(Text);
            _text.TextColor = ForegroundColor;
            _icon.Source = Icon;
            _icon.IsVisible = Icon != null;
        }
    }
}

namespace Flex
{
    // The app imports this namespace without using a member of it.
    internal static class NamespaceAnchor
    {
    }
}
