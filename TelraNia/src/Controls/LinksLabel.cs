/*
 * Splits LinksText at each match of LinkPattern into plain spans and link spans, and sets them as
 * FormattedText. Each link span carries its own tap recognizer that opens its address.
 */
using System.Text.RegularExpressions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TelraNia.Controls
{
    /// <summary>
    /// Label for message text: the web addresses in LinksText become tappable spans that open in
    /// the browser.
    /// </summary>
    public class LinksLabel : Label
    {
        static readonly Regex LinkPattern = new Regex(@"(https?://|www\.)[^\s<>""]+", RegexOptions.IgnoreCase);

        public static readonly BindableProperty LinksTextProperty =
            BindableProperty.Create(nameof(LinksText), typeof(string), typeof(LinksLabel), null,
                propertyChanged: (bindable, oldValue, newValue) => ((LinksLabel)bindable).SetLinksText((string)newValue));

        public string LinksText
        {
            get => (string)GetValue(LinksTextProperty);
            set => SetValue(LinksTextProperty, value);
        }

        void SetLinksText(string text)
        {
            // Empty or null text drops the spans of earlier text and falls back to plain Text.
            if (string.IsNullOrEmpty(text))
            {
                FormattedText = null;
                Text = text;
                return;
            }

            var formatted = new FormattedString();
            int position = 0;
            foreach (Match match in LinkPattern.Matches(text))
            {
                // The text between the previous link, or the start, and this match; nothing is
                // added when two links touch.
                if (match.Index > position)
                    formatted.Spans.Add(new Span { Text = text.Substring(position, match.Index - position) });

                var url = match.Value.StartsWith("www.", System.StringComparison.OrdinalIgnoreCase) ? "https://" + match.Value : match.Value;
                var link = new Span { Text = match.Value, TextDecorations = TextDecorations.Underline };
                // LinkColor is applied only when the app defines it as a Color; otherwise the span
                // keeps the label's colour.
                if (Application.Current?.Resources.TryGetValue("LinkColor", out var linkColor) == true && linkColor is Color color)
                    link.TextColor = color;
                link.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(async () => await Browser.OpenAsync(url))
                });
                formatted.Spans.Add(link);
                position = match.Index + match.Length;
            }
            // The text after the last link; when nothing matched, this is the whole text as one
            // span.
            if (position < text.Length)
                formatted.Spans.Add(new Span { Text = text.Substring(position) });

            FormattedText = formatted;
        }
    }
}
