/*
 * Closes SelectableData over Team without adding members, giving the type a non-generic name.
 */
using TelraNia.Helpers;

namespace TelraNia.Models
{
    public class SelectableTeam : SelectableData<Team>
    {
    }
}
