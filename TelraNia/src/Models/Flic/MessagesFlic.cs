/*
 * Message payloads for Flic button events: clicks, scan progress and results, status changes,
 * battery updates and errors. Most of them wrap the affected TAFlicButton together with values
 * specific to that event.
 */
namespace TelraNia.Models.Flic
{
    public class TAFlicClickMessage
    {
        public bool IsSingleClick { get; set; }
        public bool IsDoubleClick { get; set; }
        public bool IsHold { get; set; }
        public TAFlicButton Button { get; set; }
    }

    public class TAFlicScanCallbackMessage
    {
        public string Message { get; set; }
    }

    public class TAFlicScanCallbackCompleteMessage
    {
        /// <summary>
        /// Result and sub codes are raw integers, and these classes map no meaning to them.
        /// </summary>
        public int ResultCode { get; set; }
        public int SubCode { get; set; }
        public TAFlicButton Button { get; set; }
    }

    public class TAFlicScanCallbackDiscoveredMessage
    {
        /// <summary>
        /// Discovery carries only the address string, not a TAFlicButton.
        /// </summary>
        public string ButtonAddress { get; set; }
    }

    public class TAFlicButtonStatusMessage
    {
        public TAFlicButton Button { get; set; }
    }

    public class TAFlicBatteryLevelUpdatedCallbackMessage
    {
        public TAFlicButton Button { get; set; }
        public BatteryLevel BatteryLevel { get; set; }
    }

    public class TAFlicErrorMessage
    {
        public int ErrorCode { get; set; }
        public int SubCode { get; set; }
        public TAFlicButton Button { get; set; }
    }

}
