/*
 * Returns a client of API type T for a given Fusillade request priority.
 */
using Fusillade;

namespace TelraNia.Interfaces
{
    public interface IApiService<T>
    {
        T GetApi(Priority priority);
    }
}
