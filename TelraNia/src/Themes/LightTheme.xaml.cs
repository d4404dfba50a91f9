/*
 * Light resource dictionary; InitializeComponent loads its XAML-defined resources, which
 * ThemeHelper copies into the application.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraNia.Themes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LightTheme : ResourceDictionary
    {
        public LightTheme()
        {
            InitializeComponent();
        }
    }
}
