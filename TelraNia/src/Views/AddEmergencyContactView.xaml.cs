/*
 * Code-behind for a Xamarin.Forms page whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraNia.Views{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AddEmergencyContactView : ContentPage
    {
        public AddEmergencyContactView()
        {
            // Creates the XAML-declared controls, so it must run before they are used.
            InitializeComponent();
        }
    }
}
