/*
 * Pairs a Font Awesome icon's name with its value.
 */
namespace TelraNia.Models
{
    public class FontawesomeIcon
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
