/*
 * Shows an HtmlFormattedLabel's Text on Android as formatted HTML rather than plain text. When the
 * element changes, the text is parsed with Html.FromHtml and set on the native TextView. If the
 * label enables link movement, links in the text are made tappable.
 */
using Android.Content;
using Android.Text;
using Android.Text.Method;
using Android.Text.Util;
using Microsoft.AppCenter.Analytics;
using TelraNia.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;

namespace TelraNia.Droid.CustomRenderers
{
    public class HtmlFormattedLabelRendererDroid : Xamarin.Forms.Platform.Android.LabelRenderer
    {
        public HtmlFormattedLabelRendererDroid(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);

            HtmlFormattedLabel view = (HtmlFormattedLabel)Element;

            // Element is null when the renderer is detached, so there is nothing to render.
            if (view == null)
            {
                return;
            }

            if (Control != null && view.Text != null)
            {
                // From Android N onward, the flags apply CSS colors and put line breaks around
                // lists and list items, while older versions use the single-argument overload.
                // Spannable buffering keeps the parsed spans so that Linkify can add link spans
                // afterward.
                Control.SetText((Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.N) ? Android.Text.Html.FromHtml(view.Text, FromHtmlOptions.OptionUseCssColors | FromHtmlOptions.SeparatorLineBreakList | FromHtmlOptions.SeparatorLineBreakListItem) : Android.Text.Html.FromHtml(view.Text), global::Android.Widget.TextView.BufferType.Spannable);

                if (view.LinkMovementEnabled)
                {
                    // LinkMovementMethod makes link spans respond to taps. Linkify with
                    // MatchOptions.All also turns plain web addresses, emails, phone numbers and
                    // map addresses in the text into links.
                    Control.MovementMethod = LinkMovementMethod.Instance;
                    Linkify.AddLinks(Control, MatchOptions.All);
                }
            }
        }
    }
}
