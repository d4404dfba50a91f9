using Xamarin.Forms;
using TelraNia.Models;

namespace TelraNia.Views
{
    public partial class EditFlicActionView : ContentPage
    {
        private static Binding ScenarioBinding()
        {
            // Path "." binds the whole binding context, not one of its properties.
            return new Binding(".");
        }

        private static Binding AlertTypeBinding()
        {
            // nameof makes a property rename update this path too.
            return new Binding(nameof(Scenario.AlertType));
        }

        private static Binding NameBinding()
        {
            return new Binding(nameof(Scenario.Name));
        }

        private static Binding DescriptionBinding()
        {
            return new Binding(nameof(Scenario.Description));
        }

        private static Binding IncludePositionBinding()
        {
            return new Binding(nameof(Scenario.IncludePosition));
        }
    }
}
