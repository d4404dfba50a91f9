// Stand-in for FreshMvvm's FreshBasePageModel: the base of the app's view models. The resolver
// sets CurrentPage and CoreMethods before Init, and the page's Appearing/Disappearing events reach
// ViewIsAppearing/ViewIsDisappearing with the page as sender.
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace FreshMvvm
{
    public abstract class FreshBasePageModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public Page CurrentPage { get; set; }

        public IPageModelCoreMethods CoreMethods { get; set; }

        /// <summary>The page model that pushed this one; it gets ReverseInit when this one pops with data.</summary>
        public FreshBasePageModel PreviousPageModel { get; set; }

        public virtual void Init(object initData)
        {
        }

        public virtual void ReverseInit(object returnedData)
        {
        }

        protected virtual void ViewIsAppearing(object sender, EventArgs e)
        {
        }

        protected virtual void ViewIsDisappearing(object sender, EventArgs e)
        {
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        internal void WireEvents(Page page)
        {
            page.Appearing += (sender, e) => ViewIsAppearing(sender, e);
            page.Disappearing += (sender, e) => ViewIsDisappearing(sender, e);
        }
    }
}
