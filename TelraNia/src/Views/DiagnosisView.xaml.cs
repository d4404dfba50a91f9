/*
 * Xamarin.Forms page with no logic of its own; its layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DiagnosisView : ContentPage
    {
        public DiagnosisView()
        {
            // Builds the controls declared in the XAML.
            InitializeComponent();
        }
    }
}
