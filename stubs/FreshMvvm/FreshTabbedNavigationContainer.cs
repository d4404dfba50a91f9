// Stand-in for FreshMvvm's FreshTabbedNavigationContainer: a TabbedPage whose tabs are each a
// NavigationPage around the page of a page model.
using System;
using System.Linq;
using Xamarin.Forms;

namespace FreshMvvm
{
    public class FreshTabbedNavigationContainer : TabbedPage
    {
        public FreshTabbedNavigationContainer(string navigationServiceName)
        {
            NavigationServiceName = navigationServiceName;
        }

        public string NavigationServiceName { get; }

        public Page AddTab<T>(string title, string icon, object data = null) where T : FreshBasePageModel
        {
            var page = FreshPageModelResolver.ResolvePageModel<T>(data);
            var tab = new NavigationPage(page) { Title = title };
            if (!string.IsNullOrWhiteSpace(icon))
                tab.IconImageSource = icon;
            Children.Add(tab);
            return tab;
        }

        // Selects the tab whose root page model is of the given type and returns that page model.
        internal FreshBasePageModel SelectTab(Type pageModelType)
        {
            var tab = Children.OfType<NavigationPage>().FirstOrDefault(t => t.RootPage.BindingContext?.GetType() == pageModelType);
            if (tab == null)
                return null;
            CurrentPage = tab;
            return (FreshBasePageModel)tab.RootPage.BindingContext;
        }
    }
}
