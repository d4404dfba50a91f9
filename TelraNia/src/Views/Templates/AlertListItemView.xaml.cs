/*
 * Rebuilds a list cell's context menu each time its bound item changes. The cell's actions are
 * emptied, and an Update item and a destructive Archive item are added only for an AlertSummary
 * whose CanUpdateAndClose is true. Each menu item passes its alert as the command parameter, and
 * the commands hand it to UpdateAlert or CloseAlert.
 */
using System;
using TelraNia.Helpers;
using TelraNia.Models;
using TelraNia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static TelraNia.ViewModels.AlertListViewModel;
using MenuItem = Xamarin.Forms.MenuItem;

namespace TelraNia.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlertListItemView : ViewCell
    {
        public AlertListItemView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each read builds a fresh Command, and the parameter is cast with as, so anything that is
        /// not an AlertSummary arrives as null.
        /// </summary>
        public Command Update
        {
            get
            {
                return new Command(async (item) =>
                {
                    await UpdateAlert(item as AlertSummary);
                });
            }
        }

        public Command Close
        {
            get
            {
                return new Command(async (item) =>
                {
                    await CloseAlert(item as AlertSummary);
                });
            }
        }

        public void Handle_BindingContextChanged(object sender, EventArgs e)
        {
            if (BindingContext == null)
            {
                return;
            }

            AlertListItemView cell = (AlertListItemView)sender;

            AlertSummary alert = cell.BindingContext as AlertSummary;
            if (alert == null)
            {
                return;
            }

            // The actions are cleared before the CanUpdateAndClose check so a reused cell drops
            // the actions of its previous alert, and repeated binding changes don't stack
            // duplicate items.
            cell.ContextActions.Clear();

            if (!alert.CanUpdateAndClose)
            {
                return;
            }

            cell.ContextActions.Add(new MenuItem
            {
                Text = TranslationManager.Translate("Update"),
                Command = Update,
                CommandParameter = alert,
                IsDestructive = false
            });

            cell.ContextActions.Add(new MenuItem
            {
                Text = TranslationManager.Translate("Archive"),
                Command = Close,
                CommandParameter = alert,
                IsDestructive = true
            });
        }
    }
}
