/*
 * Builds the position-result page from its compiled XAML and binds it to the view model passed in.
 */
using System;
using Punchclock;
using TelraNia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PositionResultView : ContentPage
    {
        public PositionResultView(PositionResultViewModel vm)
        {
            InitializeComponent();
            // Set after InitializeComponent so the elements built from XAML already exist and
            // inherit this binding context.
            this.BindingContext = vm;
        }

    }
}
