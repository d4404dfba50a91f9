using Xamarin.Forms;

namespace TelraNia.Behaviors
{
    /// <summary>
    /// Live search: runs the SearchBar's SearchCommand with the new text on every change, not
    /// only when the search button is pressed.
    /// </summary>
    public class TextChangedBehavior : Behavior<SearchBar>
    {
        protected override void OnAttachedTo(SearchBar bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += OnTextChanged;
        }

        protected override void OnDetachingFrom(SearchBar bindable)
        {
            bindable.TextChanged -= OnTextChanged;
            base.OnDetachingFrom(bindable);
        }

        static void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var searchBar = (SearchBar)sender;
            if (searchBar.SearchCommand?.CanExecute(e.NewTextValue) == true)
                searchBar.SearchCommand.Execute(e.NewTextValue);
        }
    }
}
