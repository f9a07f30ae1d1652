/*
 * Smooths scale updates in place: it tracks the raw accumulated scale and an eased displayed
 * scale, and rewrites each UPDATE's Delta to the step of the displayed scale; BEGIN and END reset
 * both to 1.
 */
using System;

namespace TalraNia.Multitouch.core
{
    public class GestureSmoothScale : GestureBase
    {
        private double ScaleReal = 1.0;
        private double ScaleShow = 1.0;
        
        /// <summary>
        /// Fraction of the remaining gap closed on each update; 0, the default, or any value below
        /// it leaves deltas unchanged.
        /// </summary>
        public double SmoothScale;

        public GestureSmoothScale()
        {
        }

        public override void FiredEvent(EventGestureBase e)
        {
            if (e is EventGestureScale)
            {
                EventGestureScale s = e as EventGestureScale;

                switch (s.Type)
                {
                    case EventGestureScale.TYPE.BEGIN :
                        ScaleReal = 1.0;
                        ScaleShow = 1.0;
                        break;
                    case EventGestureScale.TYPE.END :
                        ScaleReal = 1.0;
                        ScaleShow = 1.0;
                        break;
                    case EventGestureScale.TYPE.UPDATE :

                        // At 1 the shown scale follows the raw one, so the delta passes through.
                        if (SmoothScale == 1.0)
                        {
                            return;
                        }

                        if (SmoothScale > 0)
                        {
                            ScaleReal *= s.Delta;

                            double show = ScaleShow + ((ScaleReal - ScaleShow) * SmoothScale);

                            // Example with SmoothScale 0.5 starting from 1: a Delta of 1.2 gives
                            // ScaleReal 1.2, show 1.1 and a new Delta of 1.1, and later handlers
                            // reading s.Delta see this value.
                            s.Delta = show / ScaleShow;

                            ScaleShow = show;
                        }
                        break;

                }
            }
        }
    }
}
