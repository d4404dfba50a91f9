// Stand-in for FreshMvvm's FreshTabbedNavigationContainer: a TabbedPage whose tabs are each a
// NavigationPage around the page of a page model.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace FreshMvvm
{
    public class FreshTabbedNavigationContainer : TabbedPage
    {
        readonly List<Page> _tabRoots = new List<Page>();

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
            _tabRoots.Add(page);
            Children.Add(tab);
            return tab;
        }

        // Selects the tab whose root page model is of the given type and returns that page model.
        internal FreshBasePageModel SelectTab(Type pageModelType)
        {
            var index = _tabRoots.FindIndex(p => p.BindingContext?.GetType() == pageModelType);
            if (index < 0)
                return null;
            CurrentPage = Children[index];
            return (FreshBasePageModel)_tabRoots[index].BindingContext;
        }
    }
}
