/*
 * Closes SelectableData over Scenario without adding members, giving the type a non-generic name.
 */
using TelraNia.Helpers;

namespace TelraNia.Models
{
    public class SelectableScenario : SelectableData<Scenario>
    {
    }
}
