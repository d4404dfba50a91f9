/*
 * Bundles a Flic button, a click type and that click's action description for editing.
 */
using TelraNia.Models.Enums;
using TelraNia.Models.Flic;

namespace TelraNia.Models
{
    public class EditFlickActionModel
    {
        public TAFlicButton Button { get; set; }
        public FlicActionType ActionType { get; set; }
        public ButtonActionDescription ActionDescription { get; set; }
    }
}
