/*
 * Refit client contract that POSTs to getGeolocationFromIP and hands callers the raw HTTP response
 * to read.
 */
using System.Threading.Tasks;
using Refit;
using TelraNia.Models;
using System.Net.Http;

namespace TelraNia.API
{
    public interface IGoogleCloudFunctionsApi
    {
        [Post("/getGeolocationFromIP")]
        Task<HttpResponseMessage> GetGeolocationFromIP(string apiKey);

    }
}
