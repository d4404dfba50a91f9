/*
 * Gives the popup page a parameterless constructor that initializes its components.
 */
using Rg.Plugins.Popup.Pages;
using TelraNia.ViewModels;

namespace TelraNia.Views;

public partial class AddCommentPopupView : PopupPage
{
	public AddCommentPopupView()
	{
		InitializeComponent();
	}
}
