/*
 * Builds this page's visual tree at runtime by loading its XAML markup onto the instance.
 */
#pragma warning disable 1591

namespace TelraNia.Views {
    
    
    public partial class DiagnosisView : global::Xamarin.Forms.ContentPage {
        
        private void __InitComponentRuntime() {
            // The type argument selects which XAML resource is read and applied to this page.
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(DiagnosisView));
        }
    }
}
#pragma warning restore 1591
