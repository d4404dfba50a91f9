/*
 * A SeekBar used as a slide-to-confirm control. A drag must begin on the thumb, and lifting the
 * finger with Progress above 70 calls the registered SlideButtonListener. setThumb must be called
 * before the first touch, because the thumb's bounds gate the down event. SetSlideButtonListener
 * must be called before any release past 70.
 */
using System;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace TelraNia.Droid.Controls
{
    public class SlideButton : SeekBar
    {
        private Drawable thumb;
        private SlideButtonListener listener;

        public SlideButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>
        /// Passes the drawable to the base SetThumb and also keeps it, because OnTouchEvent tests
        /// its Bounds. The field stays null until this method runs.
        /// </summary>
        public void setThumb(Drawable thumb)
        {
            SetThumb(thumb);
            this.thumb = thumb;
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            if (e.Action == MotionEventActions.Down)
            {
                // A press outside the thumb returns false, so the bar does not take the gesture
                // and a tap on the track cannot make the progress jump.
                if (thumb.Bounds.Contains((int)e.GetAxisValue(Axis.X), (int)(e.GetAxisValue(Axis.Y))))
                {
                    base.OnTouchEvent(e);
                }
                else
                {
                    return false;
                }
            }
            else if (e.Action == MotionEventActions.Up)
            {
                // Release fires the listener only once the thumb has been slid far enough.
                if (Progress > 70)
                {
                    HandleSlide();
                }
            }
            else
            {
                return base.OnTouchEvent(e);
            }
            // A down on the thumb and every up are reported as handled. The up event is never
            // passed to the base.
            return true;
        }

        private void HandleSlide()
        {
                listener.handleSlide();
        }

        public void SetSlideButtonListener(SlideButtonListener listener)
        {
            this.listener = listener;
        }
    }
}
