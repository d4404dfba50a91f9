/*
 * Chooses the row template for a bound DeliveryReportUser from its DeliveryState: Delivered gives
 * the success template, NotDelivered the failed one, and anything else the indeterminate one.
 */
using TelraNia.Models;
using TelraNia.Models.Enums;
using Xamarin.Forms;

namespace TelraNia.Helpers.TemplateSelectors
{
    /// <summary>
    /// Picks the row template of a delivery report user by its delivery state.
    /// </summary>
    public class DeliveryReportStatusTemplateSelector : DataTemplateSelector
    {
        public DataTemplate SuccessItemTemplate { get; set; }
        public DataTemplate FailedItemTemplate { get; set; }
        public DataTemplate IndeterminateItemTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // A null item or one that is not a DeliveryReportUser gives a null state, which falls
            // to the default branch.
            switch ((item as DeliveryReportUser)?.DeliveryState)
            {
                case DeliveryState.Delivered:
                    return SuccessItemTemplate;
                case DeliveryState.NotDelivered:
                    return FailedItemTemplate;
                default:
                    return IndeterminateItemTemplate;
            }
        }
    }
}
