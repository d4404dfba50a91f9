// Stands in for the phone's screen (Xamarin.Forms.Platform.Android's Platform and page renderers): it shows the
// app's MainPage and the pages pushed onto it, sends them Appearing/Disappearing as the screen would, and answers
// the app's dialogs as a user who taps Cancel. What it shows is kept in a list and reported by an event.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    public sealed class Screen
    {
        readonly ConditionalWeakTable<Page, object> _watched = new ConditionalWeakTable<Page, object>();
        Page _shownMainPage;

        internal Screen()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) =>
            {
                lock (Alerts)
                    Alerts.Add(args);
                args.SetResult(false);
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) =>
            {
                lock (ActionSheets)
                    ActionSheets.Add(args);
                args.SetResult(args.Cancel);
            });
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (page, args) =>
            {
                lock (Prompts)
                    Prompts.Add(args);
                args.SetResult(null);
            });
        }

        // Each page shown, as "MainPage: ...", "Pushed: ..." or "Modal: ...", in order.
        public List<string> Shown { get; } = new List<string>();

        public event Action<string, Page> PageShown;

        public List<AlertArguments> Alerts { get; } = new List<AlertArguments>();

        public List<ActionSheetArguments> ActionSheets { get; } = new List<ActionSheetArguments>();

        public List<PromptArguments> Prompts { get; } = new List<PromptArguments>();

        // The type and title of a page; for a navigation page also the page it shows, for tabs their titles.
        public static string Describe(Page page)
        {
            if (page == null)
                return "(none)";
            var text = page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? "" : $" \"{page.Title}\"");
            if (page is NavigationPage navigation)
                text += " > " + Describe(navigation.CurrentPage);
            else if (page is TabbedPage tabs)
                text += " [" + string.Join(", ", tabs.Children.Select(t => t.Title)) + "]";
            return text;
        }

        // Takes over the app's window: its MainPage now is what the screen shows; later changes follow while it is the
        // current app.
        internal void Attach(Application app)
        {
            app.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage) && app == Application.Current)
                    ShowMainPage(app.MainPage);
            };
            app.DescendantAdded += (s, e) => Watch(e.Element);
            app.ModalPushing += (s, e) => Watch(e.Modal);
            app.ModalPushed += (s, e) =>
            {
                Report("Modal", e.Modal);
                var stack = app.NavigationProxy.ModalStack;
                Hide(stack.Count > 1 ? stack[stack.Count - 2] : app.MainPage);
                e.Modal.SendAppearing();
            };
            app.ModalPopped += (s, e) =>
            {
                Hide(e.Modal);
                var stack = app.NavigationProxy.ModalStack;
                (stack.Count > 0 ? stack[stack.Count - 1] : app.MainPage)?.SendAppearing();
            };
            ShowMainPage(app.MainPage);
        }

        void ShowMainPage(Page page)
        {
            if (page == _shownMainPage)
                return;
            Hide(_shownMainPage);
            _shownMainPage = page;
            if (page == null)
                return;
            Watch(page);
            Report("MainPage", page);
            page.SendAppearing();
        }

        static void Hide(Page page) => page?.SendDisappearing();

        static IEnumerable<Element> Descendants(Element element) =>
            new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Descendants));

        // A page with a renderer is platform-enabled (its dialogs are shown); navigation and tab changes send the
        // pages' Appearing and Disappearing, as the renderers do.
        void Watch(Element element)
        {
            foreach (var page in Descendants(element).OfType<Page>())
            {
                if (_watched.TryGetValue(page, out _))
                    continue;
                _watched.Add(page, null);
                page.IsPlatformEnabled = true;
                if (page is NavigationPage navigation)
                {
                    navigation.Pushed += (s, e) =>
                    {
                        Report("Pushed", e.Page);
                        var stack = navigation.Navigation.NavigationStack;
                        Hide(stack.Count > 1 ? stack[stack.Count - 2] : null);
                        e.Page.SendAppearing();
                    };
                    navigation.Popped += (s, e) =>
                    {
                        Hide(e.Page);
                        navigation.CurrentPage?.SendAppearing();
                    };
                    navigation.PoppedToRoot += (s, e) =>
                    {
                        foreach (var popped in ((PoppedToRootEventArgs)e).PoppedPages)
                            Hide(popped);
                        navigation.CurrentPage?.SendAppearing();
                    };
                }
                else if (page is TabbedPage tabs)
                {
                    tabs.PropertyChanging += (s, e) =>
                    {
                        if (e.PropertyName == nameof(TabbedPage.CurrentPage))
                            Hide(tabs.CurrentPage);
                    };
                    tabs.CurrentPageChanged += (s, e) => tabs.CurrentPage?.SendAppearing();
                }
            }
        }

        void Report(string how, Page page)
        {
            var line = $"{how}: {Describe(page)}";
            lock (Shown)
                Shown.Add(line);
            PageShown?.Invoke(line, page);
        }
    }
}
