/*
 * Loads this page's XAML at runtime, then looks up three named elements (an info panel and two
 * editor controls) and stores them in fields.
 */
using TelraNia.Controls;
using FFImageLoading.Svg.Forms;
using FFImageLoading.Transformations;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;
using TelraNia.Helpers.CacheFactories;

namespace TelraNia.Views
{
	public partial class StartMissionView : ContentPage
	{
		private Xamarin.Forms.PancakeView.PancakeView InfoText;
		private TelraNia.Controls.ExtendedEditorControl title;
		private TelraNia.Controls.ExtendedEditorControl comment;

		private void __InitComponentRuntime ()
		{
            // Must run before FindByName, which finds nothing until the XAML has been loaded.
            Xamarin.Forms.Xaml.Extensions.LoadFromXaml((object)this, typeof(StartMissionView));
			// A name missing from the XAML leaves its field null, while an element of a different
			// type throws InvalidCastException.
			InfoText = (PancakeView)this.FindByName ("InfoText");
			title = (ExtendedEditorControl)this.FindByName ("title");
			comment = (ExtendedEditorControl)this.FindByName ("comment");
		}

	}
}
