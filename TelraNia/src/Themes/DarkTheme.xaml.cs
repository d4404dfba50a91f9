using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraNia.Themes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DarkTheme : ResourceDictionary
    {
        /// <summary>
        /// Loads the dark palette's colours and image names from the XAML; it has the same keys
        /// as LightTheme.
        /// </summary>
        public DarkTheme()
        {
            InitializeComponent();
        }
    }
}
