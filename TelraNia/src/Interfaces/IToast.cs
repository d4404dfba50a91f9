/*
 * Shows a message for either a short or a long display duration.
 */
namespace TelraNia.Interfaces
{
    public interface IToast
    {
        void Short(string message);
        void Long(string message);
    }
}
