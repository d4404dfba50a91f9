namespace TelraNia.Models
{
    /// <summary>
    /// Code is the two-letter ISO code, DialCode carries its leading "+", and FlagSvg is the
    /// resource URI of the flag.
    /// </summary>
    public class Country
    {
        public string Name { get; set; }
        public string Code { get; set; }
        public string DialCode { get; set; }
        public string FlagSvg { get; set; }
    }
}
