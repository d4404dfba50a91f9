/*
 * Declares a Refit route for an IP-based geolocation lookup, a GET on /geolocation that sends its
 * key in an ApiKey header.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Refit;

namespace TelraNia.Interfaces
{
    [Headers("Content-Type: */*")]
    public interface IGoogleCloudFunctionsApi
    {
        [Get("/geolocation")]
        Task<HttpResponseMessage> GetGeolocationFromIP([Header("ApiKey")] string apiKey);
    }
}
