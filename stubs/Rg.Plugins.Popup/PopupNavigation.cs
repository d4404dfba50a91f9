// Stand-in for Rg.Plugins.Popup's PopupNavigation.Instance (IPopupNavigation): the stack of popups
// shown above the app. A pushed popup joins the application's element tree (so its resources
// resolve) and gets its Appearing; a removed one gets its Disappearing and leaves the tree.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Contracts
{
    /// <summary>
    /// Every call finishes before it returns and ignores animate, where the plugin first runs the
    /// popup's animation. A popup that already has a parent keeps it, and removal clears only the
    /// parent set to the application here. Pop and remove throw InvalidOperationException on an
    /// empty stack or a missing page.
    /// </summary>
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
        Task PopAllAsync(bool animate = true);
        Task RemovePageAsync(PopupPage page, bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupStackNavigation();
    }

    internal sealed class PopupStackNavigation : IPopupNavigation
    {
        readonly List<PopupPage> _stack = new List<PopupPage>();

        public IReadOnlyList<PopupPage> PopupStack
        {
            get { lock (_stack) return _stack.ToList(); }
        }

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            lock (_stack)
            {
                if (_stack.Contains(page))
                    throw new InvalidOperationException("The popup is already on the popup stack.");
                _stack.Add(page);
            }
            if (page.Parent == null)
                page.Parent = Application.Current;
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task PopAsync(bool animate = true)
        {
            PopupPage top;
            lock (_stack)
                top = _stack.LastOrDefault();
            if (top == null)
                throw new InvalidOperationException("The popup stack is empty.");
            return RemovePageAsync(top, animate);
        }

        public Task PopAllAsync(bool animate = true)
        {
            List<PopupPage> all;
            lock (_stack)
                all = _stack.ToList();
            if (all.Count == 0)
                throw new InvalidOperationException("The popup stack is empty.");
            all.Reverse();
            foreach (var page in all)
                Remove(page);
            return Task.CompletedTask;
        }

        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            lock (_stack)
                if (!_stack.Contains(page))
                    throw new InvalidOperationException("The popup is not on the popup stack.");
            Remove(page);
            return Task.CompletedTask;
        }

        void Remove(PopupPage page)
        {
            lock (_stack)
                if (!_stack.Remove(page))
                    return;
            page.SendDisappearing();
            if (page.Parent == Application.Current)
                page.Parent = null;
        }
    }
}
