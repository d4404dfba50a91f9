using Xamarin.Forms;

namespace TelraNia.Controls
{
    /// <summary>
    /// Label whose Text is HTML; the platform renderer formats it and, with LinkMovementEnabled,
    /// makes its links tappable.
    /// </summary>
    public class HtmlFormattedLabel : Label
    {
        public static readonly BindableProperty LinkMovementEnabledProperty =
            BindableProperty.Create(nameof(LinkMovementEnabled), typeof(bool), typeof(HtmlFormattedLabel), false);

        public bool LinkMovementEnabled
        {
            get => (bool)GetValue(LinkMovementEnabledProperty);
            set => SetValue(LinkMovementEnabledProperty, value);
        }
    }
}
