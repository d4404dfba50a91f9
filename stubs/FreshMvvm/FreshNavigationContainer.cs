// Stand-in for FreshMvvm's FreshNavigationContainer: a NavigationPage holding a page-model stack,
// known by its navigation service name.
using Xamarin.Forms;

namespace FreshMvvm
{
    public class FreshNavigationContainer : NavigationPage
    {
        public FreshNavigationContainer(Page page, string navigationServiceName) : base(page)
        {
            NavigationServiceName = navigationServiceName;
        }

        public string NavigationServiceName { get; }
    }
}
