/*
 * Returns the current proxy settings as a System.Net WebProxy.
 */
using System.Net;

namespace TelraNia.Interfaces
{
    public interface IProxyInfoProvider
    {
        WebProxy GetProxySettings();
    }
}
