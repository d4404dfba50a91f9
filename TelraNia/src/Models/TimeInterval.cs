namespace TelraNia.Models
{
    /// <summary>
    /// A picker choice: Value is what the code acts on, LocalizedValue what is shown.
    /// </summary>
    public class TimeInterval
    {
        public int Value { get; set; }
        public string LocalizedValue { get; set; }
    }
}
