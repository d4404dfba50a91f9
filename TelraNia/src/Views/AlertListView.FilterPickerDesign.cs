/*
 * Shows the alert list page: the constructor builds the controls, hooks the alert type picker,
 * binds the page to App.UserDetails and loads the list once; a shared template draws each alert as
 * four bound labels.
 */
using Newtonsoft.Json;
using TelraNia.Models;
using TelraNia.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraNia.Views
{
    public partial class AlertListView : ContentPage
    {
        public AlertListView()
        {
            // Must run first, as it creates the AlertType control used below.
            InitializeComponent();
            _APIService = new APIService();
            AlertType.SelectedIndexChanged += AlertType_SelectedIndexChanged;
            this.BindingContext = App.UserDetails;
            GetAlertListFiltered();

        }

        /// <summary>
        /// Its factory runs once per cell, so each row gets its own labels.
        /// </summary>
        public static DataTemplate AlertItemTemplate { get; } = new DataTemplate(() =>
        {
            var alertTypeLabel = new Label { FontAttributes = FontAttributes.Bold };
            // Binding paths resolve against each row's own item.
            alertTypeLabel.SetBinding(Label.TextProperty, nameof(AlertSummary.AlertType));

            var titleLabel = new Label();
            titleLabel.SetBinding(Label.TextProperty, nameof(AlertSummary.Title));

            var sentLabel = new Label();
            sentLabel.SetBinding(Label.TextProperty, nameof(AlertSummary.SentTs));

            var messageLabel = new Label();
            messageLabel.SetBinding(Label.TextProperty, nameof(AlertSummary.Message));

            return new ViewCell
            {
                View = new StackLayout
                {
                    Children = { alertTypeLabel, titleLabel, sentLabel, messageLabel }
                }
            };
        });
    }
}
