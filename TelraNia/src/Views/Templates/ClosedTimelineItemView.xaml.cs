/*
 * Code-behind for a ViewCell whose layout is declared in paired XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraNia.Views.Templates
{
    public partial class ClosedTimelineItemView : ViewCell
    {
        public ClosedTimelineItemView()
        {
            // Loads the XAML-defined views into this cell.
            InitializeComponent();
        }
    }
}
