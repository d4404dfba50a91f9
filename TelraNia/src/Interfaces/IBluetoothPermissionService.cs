/*
 * Checks and requests the Bluetooth permission, reporting a Xamarin.Essentials PermissionStatus.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;


namespace TelraNia.Interfaces
{
    public interface IBluetoothPermissionService
    {
        Task<PermissionStatus> CheckPermissionAsync();
        Task<PermissionStatus> RequestPermissionAsync();
    }
}
