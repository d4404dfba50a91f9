/*
 * Holds a single Start flag and has no behaviour of its own.
 */
using TelraNia.Models.Flic;

namespace TelraNia.Droid.Services
{
    public class ToggleFlicServiceOnOffMessage
    {
        public bool Start { get; set; }
    }
}
