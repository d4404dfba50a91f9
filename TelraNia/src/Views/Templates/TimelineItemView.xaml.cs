/*
 * A list cell whose views come from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraNia.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimelineItemView : ViewCell
    {
        public TimelineItemView()
        {
            // Builds this cell's child views from the XAML.
            InitializeComponent();
        }
    }
}
