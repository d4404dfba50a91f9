/*
 * A page holding a replaceable list of strings that raises a change notification when a different
 * list is assigned. Tapping a row clears the list view's selection.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace TelraNia.Views
{
    public partial class EmergencyContactsView : ContentPage
    {
        private ObservableCollection<string> _Items;
        public ObservableCollection<string> Items
        {
            get { return _Items; }
            set
            {
                // Assigning the same instance raises no notification, but a new collection with
                // identical contents still does.
                if (object.Equals(_Items, value))
                    return;
                _Items = value;
                OnPropertyChanged();
            }
        }

        public EmergencyContactsView()
        {
            InitializeComponent();
        }

        void Handle_ItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            if (e.Item == null)
            {
                return;
            }
            var listView = (ListView)sender;
            // Clearing the selection removes the selected state from the tapped row, so tapping
            // the same row again can select it anew.
            listView.SelectedItem = null;
        }
    }
}
