using System.Linq;
using Android.Runtime;

// This file was automatically generated based on your XAML.
// It is required for design-time support within Xamarin Studio and Visual Studio for Mac,
// but is not used by the Xamarin Forms Previewer.
//
// It can be safely deleted from your project if you are not using the Previewer
// and would prefer to not have tool-generated files in your project.
//

namespace TelraNia.Views
{
	public partial class LocationPrimerPopupView
	{
	}
}
