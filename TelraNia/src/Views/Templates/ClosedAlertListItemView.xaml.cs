/*
 * A list cell for a closed alert that shows a translated, destructive Delete context action only
 * when the bound summary allows updating and closing, and passes deletion to the parent's alert
 * list view model.
 */
using System;
using TelraNia.Models;
using TelraNia.ViewModels;
using Xamarin.Forms;
using MenuItem = Xamarin.Forms.MenuItem;

namespace TelraNia.Views.Templates
{
    public partial class ClosedAlertListItemView : ViewCell
    {
        public ClosedAlertListItemView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The menu item's CommandParameter supplies the summary, and the delete is handed to
        /// DeleteAlert on the parent's AlertListViewModel binding context.
        /// </summary>
        public Command Delete => new Command(
           async (item) =>
            {
                var alertSummary = item as AlertSummary;
                await (this.Parent.BindingContext as AlertListViewModel).DeleteAlert(alertSummary);
            });

        public void Handle_BindingContextChanged(object sender, EventArgs e)
        {
            if (BindingContext == null)
            {
                return;
            }
            var cell = (ClosedAlertListItemView)sender;
            var alertSummary = cell.BindingContext as AlertSummary;

            // This handler runs again on each binding context change, so clearing first keeps
            // Delete items from piling up.
            cell.ContextActions.Clear();

            // Summaries that cannot be updated and closed get no context actions at all.
            if (alertSummary.CanUpdateAndClose)
                cell.ContextActions.Add(new MenuItem
                {
                    Text = Helpers.TranslationManager.Translate("Delete"),
                    Command = Delete,
                    CommandParameter = alertSummary,
                    IsDestructive = true
                });
        }
    }
}
