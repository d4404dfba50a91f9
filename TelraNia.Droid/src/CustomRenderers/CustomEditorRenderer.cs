/*
 * Customizes the Android editor behind ExtendedEditorControl. Text is capped at five visible
 * lines, and when HasRoundedCorner is set, the native background is replaced by a rounded
 * GradientDrawable stroke. The first native background seen is saved, so switching
 * HasRoundedCorner off later can restore it. CustomEditText is a separate FormsEditText that
 * re-toggles its enabled state whenever it is attached to a window.
 */
using Android.Content;
using Android.Views;
using Android.Graphics.Drawables;
using Xamarin.Forms.Platform.Android;
using System.ComponentModel;
using Android.Text;
using Android.Graphics;

namespace TelraNia.Droid.CustomRenderers
{
    public class CustomEditorRenderer : EditorRenderer
    {
        Drawable originalBackground;
        /// <summary>
        /// Guards the one-time capture of the native background, so a later OnElementChanged cannot
        /// save the rounded drawable as the original.
        /// </summary>
        bool initial = true;

        public CustomEditorRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.Editor> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                if(initial)
                {
                    originalBackground = Control.Background;
                    initial = false;
                }
                Control.SetMaxLines(5);
            }

            if (e.NewElement != null)
            {
                // This cast throws unless the renderer is used only for ExtendedEditorControl.
                TelraNia.Controls.ExtendedEditorControl customControl = (TelraNia.Controls.ExtendedEditorControl)Element;
                if (customControl.HasRoundedCorner)
                {
                    //apply default values
                    ApplyBorder(customControl);
                }
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            TelraNia.Controls.ExtendedEditorControl customControl = (TelraNia.Controls.ExtendedEditorControl)this.Element;
            // Only HasRoundedCorner changes are handled here; a new BorderWidth or BorderColor
            // takes effect the next time ApplyBorder runs.
            if(TelraNia.Controls.ExtendedEditorControl.HasRoundedCornerProperty.PropertyName == e.PropertyName)
            {
                if (customControl.HasRoundedCorner)
                {
                    ApplyBorder(customControl);
                }
                else
                {
                    // remove rounded corner for input
                    Control.Background = originalBackground;
                }
            }
        }

        private void ApplyBorder(TelraNia.Controls.ExtendedEditorControl customControl)
        {
            GradientDrawable gd = new GradientDrawable();
            gd.SetCornerRadius(10);
            // apply default border value
            int px = 2;
            Android.Graphics.Color borderColor = Xamarin.Forms.Color.Gray.ToAndroid();
            // apply selected border width
            if (customControl.BorderWidth > -1)
            {
                px = customControl.BorderWidth;
                borderColor = customControl.BorderColor.ToAndroid();
            }

            gd.SetStroke(px, borderColor);
            Control.Background = gd;
        }
    }

    public class CustomEditText : FormsEditText
    {
        public CustomEditText(Context context) : base (context)
        {
            
        }

        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
            // The view ends up enabled whatever its earlier state, by passing through disabled
            // first.
            Enabled = false;
            Enabled = true;
        }
    }
}
