// Stand-in for Xamanimation's ColorTo extension: animates a colour from one value to another over the given
// time, handing each step to the callback.
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamanimation
{
    public static class ColorAnimationExtensions
    {
        public static Task<bool> ColorTo(this VisualElement self, Color fromColor, Color toColor, Action<Color> callback, uint length = 250, Easing easing = null)
        {
            Color Step(double t) => Color.FromRgba(
                fromColor.R + t * (toColor.R - fromColor.R),
                fromColor.G + t * (toColor.G - fromColor.G),
                fromColor.B + t * (toColor.B - fromColor.B),
                fromColor.A + t * (toColor.A - fromColor.A));

            var done = new TaskCompletionSource<bool>();
            self.Animate(nameof(ColorTo), Step, callback, 16, length, easing ?? Easing.Linear,
                (color, cancelled) => done.TrySetResult(cancelled));
            return done.Task;
        }
    }
}
