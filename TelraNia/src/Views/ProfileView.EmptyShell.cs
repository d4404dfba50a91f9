using Acr.UserDialogs;
using FFImageLoading;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Sharpnado.HorizontalListView.Logger;
using TelraNia.Helpers;
using TelraNia.Helpers.Configs;
using TelraNia.Helpers.CoreHelpers;
using TelraNia.Helpers.Tools;
using TelraNia.Models;
using TelraNia.Models.Api;
using TelraNia.Services.Http;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraNia.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ProfileView
	{
	}
}
