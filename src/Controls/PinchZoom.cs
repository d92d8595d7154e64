/*
 * Attaches a pinch recognizer to this view and rescales its Content on each update, clamped
 * between 1 and 4. The Started status records the scale to restore if the gesture is canceled.
 */
using System;
using Xamarin.Forms;

namespace Architect.MobileApp.Controls
{
    /// <summary>
    /// Zooms its Content with a pinch, from 1 to 4 times, about the pinch's origin.
    /// </summary>
    public class PinchZoom : ContentView
    {
        private double _startScale = 1;

        public PinchZoom()
        {
            var pinch = new PinchGestureRecognizer();
            pinch.PinchUpdated += OnPinchUpdated;
            GestureRecognizers.Add(pinch);
        }

        private void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            if (Content == null)
            {
                return;
            }

            switch (e.Status)
            {
                case GestureStatus.Started:
                    _startScale = Content.Scale;
                    Content.AnchorX = e.ScaleOrigin.X;
                    Content.AnchorY = e.ScaleOrigin.Y;
                    break;
                case GestureStatus.Running:
                    // e.Scale is the change since the previous update, so it multiplies the
                    // current scale. For example, 3 × 1.5 = 4.5, which is clamped to 4.
                    Content.Scale = Math.Min(4, Math.Max(1, Content.Scale * e.Scale));
                    break;
                case GestureStatus.Canceled:
                    Content.Scale = _startScale;
                    break;
            }
        }
    }
}
