/*
 * A Xamarin.Forms page whose content comes from its XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraNia.Views
{
    public partial class WebContentView : ContentPage
    {
        public WebContentView()
        {
            // Builds the XAML-declared elements, so it must run first.
            InitializeComponent();
        }
    }
}
