/*
 * Scales and moves Content from the pinch events. Started records the scale the gesture begins at
 * and anchors the content at its top-left corner. Running turns the pinch into a clamped scale and
 * a translation. Completed stores the translation as the offset the next pinch starts from.
 */
using System;
using Xamarin.Forms;

namespace TelraNia.Controls
{
    /// <summary>
    /// Lets the user zoom its content (an image) with two fingers, between 1x and 4x, around the
    /// pinch point.
    /// </summary>
    public class PinchToZoomContainer : ContentView
    {
        /// <summary>
        /// _currentScale carries over between pinches; _startScale is the content's scale when the
        /// current pinch began.
        /// </summary>
        double _currentScale = 1;
        double _startScale = 1;
        /// <summary>
        /// The translation at the end of the last pinch; the next pinch builds on it.
        /// </summary>
        double _xOffset;
        double _yOffset;

        public PinchToZoomContainer()
        {
            var pinchGesture = new PinchGestureRecognizer();
            pinchGesture.PinchUpdated += OnPinchUpdated;
            GestureRecognizers.Add(pinchGesture);
        }

        void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            if (Content == null)
                return;

            switch (e.Status)
            {
                case GestureStatus.Started:
                    // With the anchor at 0,0 the content grows to the right and down, and the
                    // translation set while running pulls the pinch point back.
                    _startScale = Content.Scale;
                    Content.AnchorX = 0;
                    Content.AnchorY = 0;
                    break;
                case GestureStatus.Running:
                    // e.Scale is the change since the previous update, so each step adds its
                    // growth weighted by the start scale. At start scale 2, a step of 1.1 adds
                    // 0.2.
                    _currentScale += (e.Scale - 1) * _startScale;
                    _currentScale = Math.Max(1, Math.Min(4, _currentScale));

                    // The pinch point, in the content's own coordinates.
                    double renderedX = Content.X + _xOffset;
                    // ScaleOrigin is a proportion of the container. Subtracting the content's
                    // offset and dividing by the content's scaled size gives the point as a
                    // proportion of the content.
                    double deltaX = renderedX / Width;
                    double deltaWidth = Width / (Content.Width * _startScale);
                    double originX = (e.ScaleOrigin.X - deltaX) * deltaWidth;

                    double renderedY = Content.Y + _yOffset;
                    double deltaY = renderedY / Height;
                    double deltaHeight = Height / (Content.Height * _startScale);
                    double originY = (e.ScaleOrigin.Y - deltaY) * deltaHeight;

                    // Keeps the pinch point in place while the content grows, without moving it
                    // past the container's edges.
                    double targetX = _xOffset - (originX * Content.Width) * (_currentScale - _startScale);
                    double targetY = _yOffset - (originY * Content.Height) * (_currentScale - _startScale);
                    // The translation stays between 0 and the negative overflow, so no gap opens
                    // at either edge. For example, content 300 wide at scale 2 may move from 0 to
                    // -300.
                    Content.TranslationX = Math.Min(0, Math.Max(targetX, -Content.Width * (_currentScale - 1)));
                    Content.TranslationY = Math.Min(0, Math.Max(targetY, -Content.Height * (_currentScale - 1)));
                    Content.Scale = _currentScale;
                    break;
                case GestureStatus.Completed:
                    // The offsets are stored only here, so the next pinch starts from where this
                    // one left the content.
                    _xOffset = Content.TranslationX;
                    _yOffset = Content.TranslationY;
                    break;
            }
        }
    }
}
