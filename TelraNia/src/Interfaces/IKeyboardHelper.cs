/*
 * Lets shared code dismiss the on-screen keyboard through a platform implementation.
 */
namespace TelraNia.Interfaces
{
    public interface IKeyboardHelper
    {
        void HideKeyboard();
    }
}
