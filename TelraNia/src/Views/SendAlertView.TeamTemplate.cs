/*
 * Builds the row template for the alert page's team list: each row shows a team's name with its
 * member count in parentheses, beside a switch bound to the row's Selected flag whose toggles go
 * to Switch_Toggled. The text style is looked up in the page's resources first, then in the
 * application's.
 */
using TelraNia.Controls;
using TelraNia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using Xamarin.Forms.Internals;
using Newtonsoft.Json.Linq;

namespace TelraNia.Views {
    public partial class SendAlertView : ContentPage {
        private DataTemplate CreateTeamTemplate() {
            return new DataTemplate(() => {
                var row = new StackLayout {
                    Margin = new Thickness(0d, 8d),
                    Orientation = StackOrientation.Horizontal
                };

                var nameLabel = new Label {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Style = FindStyle("Body")
                };
                // A Label shows FormattedText once that is set, so the displayed text comes from
                // the spans built below.
                nameLabel.SetBinding(Label.TextProperty, "Data.Name");
                nameLabel.VerticalTextAlignment = TextAlignment.Center;

                // For example, a Name of "Ops" and a MemberCount of 4 render as "Ops (4)".
                var formatted = new FormattedString();
                var nameSpan = new Span();
                nameSpan.SetBinding(Span.TextProperty, "Data.Name");
                formatted.Spans.Add(nameSpan);
                formatted.Spans.Add(new Span { Text = " (" });
                var countSpan = new Span();
                countSpan.SetBinding(Span.TextProperty, "Data.MemberCount");
                formatted.Spans.Add(countSpan);
                formatted.Spans.Add(new Span { Text = ")" });
                nameLabel.FormattedText = formatted;
                row.Children.Add(nameLabel);

                var selectSwitch = new Switch {
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                // Selected is read from the list item itself, while the name and count come from
                // its Data object.
                selectSwitch.SetBinding(Switch.IsToggledProperty, "Selected");
                selectSwitch.SetDynamicResource(Switch.OnColorProperty, "SwitchOnColor");
                selectSwitch.SetDynamicResource(Switch.ThumbColorProperty, "SwitchThumbColor");
                selectSwitch.Toggled += Switch_Toggled;
                row.Children.Add(selectSwitch);

                return row;
            });
        }

        /// <summary>
        /// Page resources win over application resources for the same key; null is returned when
        /// neither has the key or the value found is not a Style.
        /// </summary>
        private Style FindStyle(string key) {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value as Style;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as Style;
            return null;
        }
    }
}
