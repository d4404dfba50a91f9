/*
 * Plain menu entry holding display text, an icon, a command with its string parameter, an id and
 * an item type.
 */
using System.Windows.Input;

namespace TelraNia.Models
{
    public class MenuItem
    {
        public string DisplayName { get; set; }
        public string Icon { get; set; }
        public ICommand Command { get; set; }
        public string CommandParameter { get; set; }
        public long Id { get; set; }
        /// <summary>
        /// Defaults to "MenuItem", so an entry built without setting it still carries a type value.
        /// </summary>
        public string ItemType { get; set; } = "MenuItem";
    }
}
