/*
 * Declares a one-method callback interface whose implementers supply handleSlide.
 */
namespace TelraNia.Droid.Controls
{
    public interface SlideButtonListener
    {
        void handleSlide();
    }
}
