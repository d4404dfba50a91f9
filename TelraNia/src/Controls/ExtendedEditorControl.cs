using Xamarin.Forms;

namespace TelraNia.Controls
{
    /// <summary>
    /// Editor with an optional rounded border (drawn by the platform renderer) and the proportion
    /// of the allowed length already used, for the length bar under the text.
    /// </summary>
    public class ExtendedEditorControl : Editor
    {
        public static readonly BindableProperty HasRoundedCornerProperty =
            BindableProperty.Create(nameof(HasRoundedCorner), typeof(bool), typeof(ExtendedEditorControl), false);

        /// <summary>
        /// -1 leaves the renderer's default border; a width of 0 or more uses BorderColor.
        /// </summary>
        public static readonly BindableProperty BorderWidthProperty =
            BindableProperty.Create(nameof(BorderWidth), typeof(int), typeof(ExtendedEditorControl), -1);

        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(ExtendedEditorControl), Color.Gray);

        public static readonly BindableProperty ProgressBarProportionProperty =
            BindableProperty.Create(nameof(ProgressBarProportion), typeof(double), typeof(ExtendedEditorControl), 0d);

        public bool HasRoundedCorner
        {
            get => (bool)GetValue(HasRoundedCornerProperty);
            set => SetValue(HasRoundedCornerProperty, value);
        }

        public int BorderWidth
        {
            get => (int)GetValue(BorderWidthProperty);
            set => SetValue(BorderWidthProperty, value);
        }

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        public double ProgressBarProportion
        {
            get => (double)GetValue(ProgressBarProportionProperty);
            set => SetValue(ProgressBarProportionProperty, value);
        }
    }
}
