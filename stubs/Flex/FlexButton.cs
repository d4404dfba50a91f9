// Stand-in for Flex.Controls.FlexButton (Flex): a button of a text that runs its ClickedCommand when tapped; also the
// namespace Flex, which the app imports.
using System.Windows.Input;
using Xamarin.Forms;

namespace Flex.Controls
{
    /// <summary>
    /// Only a text label is drawn here, and a tap runs ClickedCommand with no pressed or
    /// highlighted look, whereas the Flex button can also show an icon, border and highlight
    /// colours.
    /// </summary>
    public class FlexButton : ContentView
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(FlexButton), null,
            propertyChanged: (b, o, n) => ((FlexButton)b).Refresh());

        public static readonly BindableProperty ForegroundColorProperty = BindableProperty.Create(nameof(ForegroundColor), typeof(Color), typeof(FlexButton), Color.Default,
            propertyChanged: (b, o, n) => ((FlexButton)b).Refresh());

        public static readonly BindableProperty ClickedCommandProperty = BindableProperty.Create(nameof(ClickedCommand), typeof(ICommand), typeof(FlexButton), null);

        public static readonly BindableProperty ClickedCommandParameterProperty = BindableProperty.Create(nameof(ClickedCommandParameter), typeof(object), typeof(FlexButton), null);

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
                Children = { _text }
            };
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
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

        void OnClicked()
        {
            if (!IsEnabled)
                return;
            var command = ClickedCommand;
            if (command != null && command.CanExecute(ClickedCommandParameter))
                command.Execute(ClickedCommandParameter);
        }

        void Refresh()
        {
            _text.Text = Text;
            _text.IsVisible = !string.IsNullOrEmpty(Text);
            _text.TextColor = ForegroundColor;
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
