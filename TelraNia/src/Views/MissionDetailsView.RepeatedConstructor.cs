/*
 * Gives the mission details page a constructor that takes no arguments and does nothing but call
 * InitializeComponent.
 */
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using FFImageLoading.Transformations;
using TelraNia.Helpers;
using TelraNia.Helpers.CacheFactories;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.Xaml;

namespace TelraNia.Views
{ 
    public partial class MissionDetailsView : ContentPage
	{
		public MissionDetailsView ()
		{
			InitializeComponent ();
		}

	}
}
