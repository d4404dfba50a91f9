using SQLite;

namespace TelraNia.Models.LocalDbModels
{
    /// <summary>
    /// What a click of a Flic button does for one user: one row per button and click type.
    /// </summary>
    public class FlicButtonAction
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public string ButtonId { get; set; }

        /// <summary>
        /// A FlicActionType name: Click, DoubleClick or Hold.
        /// </summary>
        public string ClickType { get; set; }

        public long UserId { get; set; }

        public long CustomerId { get; set; }

        /// <summary>
        /// The id of what EventType names, such as a scenario.
        /// </summary>
        public int EventId { get; set; }

        public string EventType { get; set; }
    }
}
