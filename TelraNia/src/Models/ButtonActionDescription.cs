using TelraNia.Models.Enums;

namespace TelraNia.Models
{
    /// <summary>
    /// What a Flic click does, for display on the button page.
    /// </summary>
    public class ButtonActionDescription
    {
        public string Type { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public AlertType AlertType { get; set; }
        public int ButtonActionId { get; set; }
        public int EventId { get; set; }
        public long CustomerId { get; set; }
        public bool IncludePosition { get; set; }
    }
}
