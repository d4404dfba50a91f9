// Stand-in for FreshMvvm's IPageModelCoreMethods and its implementation: navigation between page
// models. A push resolves the page model's page (FreshPageModelResolver) and pushes it on the
// navigation of the current page (the NavigationPage it sits in); a modal push wraps the page in
// a FreshNavigationContainer and pushes it on the application's modal stack. A pop with data hands
// the data to the page model that pushed (ReverseInit).
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FreshMvvm
{
    public interface IPageModelCoreMethods
    {
        Task PushPageModel<T>(object data, bool modal = false, bool animate = true) where T : FreshBasePageModel;
        Task PushPageModel<T>(bool animate = true) where T : FreshBasePageModel;
        Task PopPageModel(bool modal = false, bool animate = true);
        Task PopPageModel(object data, bool modal = false, bool animate = true);
        Task PopToRoot(bool animate = true);
        Task<FreshBasePageModel> SwitchSelectedTab<T>() where T : FreshBasePageModel;
        Task<FreshBasePageModel> SwitchSelectedRootPageModel<T>() where T : FreshBasePageModel;
        Task<bool> DisplayAlert(string title, string message, string accept, string cancel);
        Task DisplayAlert(string title, string message, string cancel);
    }

    internal sealed class PageModelCoreMethods : IPageModelCoreMethods
    {
        readonly Page _page;
        readonly FreshBasePageModel _pageModel;

        public PageModelCoreMethods(Page page, FreshBasePageModel pageModel)
        {
            _page = page;
            _pageModel = pageModel;
        }

        // Modal pages live on the application's modal stack, which the app also reads through
        // Application.Current.MainPage.Navigation.ModalStack.
        INavigation ModalNavigation => Application.Current?.MainPage?.Navigation ?? _page.Navigation;

        static readonly ConditionalWeakTable<Page, object> ModalContainers = new ConditionalWeakTable<Page, object>();

        // A page model shown modally pushes onto its own container while that is open; once the modal
        // is closed, onto the navigation of the page model that opened it (the page underneath). A page
        // already popped, or one in a tab, pushes onto the selected tab's navigation, as the tabbed
        // navigation service does (so a push after SwitchSelectedTab lands on the tab switched to).
        INavigation PushNavigation =>
            _page.Parent is Page container && ModalContainers.TryGetValue(container, out _) && !ModalNavigation.ModalStack.Contains(container)
                && _pageModel.PreviousPageModel?.CurrentPage != null
                ? _pageModel.PreviousPageModel.CurrentPage.Navigation
                : _page.Parent == null && FindTabbedContainer()?.CurrentPage is Page tab ? tab.Navigation : (TabsAbove()?.CurrentPage ?? _page).Navigation;

        FreshTabbedNavigationContainer TabsAbove()
        {
            for (Element e = _page.Parent; e != null; e = e.Parent)
                if (e is FreshTabbedNavigationContainer found)
                    return found;
            return null;
        }

        public async Task PushPageModel<T>(object data, bool modal = false, bool animate = true) where T : FreshBasePageModel
        {
            var pageModel = FreshPageModelResolver.ResolvePageModelOnly<T>();
            pageModel.PreviousPageModel = _pageModel;
            var page = FreshPageModelResolver.ResolvePageModel(data, pageModel);
            if (modal)
            {
                var container = new FreshNavigationContainer(page, Guid.NewGuid().ToString());
                ModalContainers.Add(container, null);
                await ModalNavigation.PushModalAsync(container, animate);
            }
            else
                await PushNavigation.PushAsync(page, animate);
        }

        public Task PushPageModel<T>(bool animate = true) where T : FreshBasePageModel
            => PushPageModel<T>(null, false, animate);

        public async Task PopPageModel(bool modal = false, bool animate = true)
        {
            if (modal)
                await ModalNavigation.PopModalAsync(animate);
            else
                await _page.Navigation.PopAsync(animate);
        }

        // The page model that pushed this one gets the data through ReverseInit once this one is gone.
        public async Task PopPageModel(object data, bool modal = false, bool animate = true)
        {
            await PopPageModel(modal, animate);
            _pageModel.PreviousPageModel?.ReverseInit(data);
        }

        public Task PopToRoot(bool animate = true) => _page.Navigation.PopToRootAsync(animate);

        public Task<FreshBasePageModel> SwitchSelectedTab<T>() where T : FreshBasePageModel
        {
            var tabs = FindTabbedContainer();
            return Task.FromResult(tabs?.SelectTab(typeof(T)));
        }

        public Task<FreshBasePageModel> SwitchSelectedRootPageModel<T>() where T : FreshBasePageModel
            => SwitchSelectedTab<T>();

        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
            => _page.DisplayAlert(title, message, accept, cancel);

        public Task DisplayAlert(string title, string message, string cancel)
            => _page.DisplayAlert(title, message, cancel);

        FreshTabbedNavigationContainer FindTabbedContainer() => TabsAbove() ?? Application.Current?.MainPage as FreshTabbedNavigationContainer;
    }
}
