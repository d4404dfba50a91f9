/*
 * Has no members, so Newtonsoft.Json writes it as an empty JSON object.
 */
namespace TelraNia.Models.Requests
{
    public class RegisterDeviceRequest
    {
    }
}
