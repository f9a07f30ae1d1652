/*
 * Filters scale update events by setting Delta to 1 when the change is too small. A scale counts
 * as started once its distance from 1 reaches TolleranceMinScaleStart. After that, updates pass
 * only while the distance stays at or above TolleranceMinScaleInScale. Dropping below that
 * threshold neutralises the update and ends the started state.
 */
namespace TalraNia.Multitouch.core
{
    using System;

    public class GestureTolleranceScale : GestureBase
    {
        private bool IsSuperateMinScaleStart;
        private double TolleranceMinScaleInScale;
        private double TolleranceMinScaleStart;

        public override void FiredEvent(EventGestureBase e)
        {
            if (e is EventGestureScale)
            {
                EventGestureScale scale = e as EventGestureScale;
                switch (scale.Type)
                {
                    case EventGestureScale.TYPE.UPDATE:
                        // Delta is a factor, so its distance from 1 is the size of the change.
                        // Example: 1.05 and 0.95 both give 0.05.
                        double distance = Math.Abs(scale.Delta - 1.0);
                        if (this.IsSuperateMinScaleStart || (distance >= TolleranceMinScaleStart))
                        {
                            // Once started, the start threshold no longer applies, but each update
                            // must still reach the in-scale threshold.
                            if (distance >= TolleranceMinScaleInScale)
                            {
                                this.IsSuperateMinScaleStart = true;
                            }
                            else
                            {
                                this.IsSuperateMinScaleStart = false;
                                scale.Delta = 1.0;
                            }
                        }
                        else
                        {
                            scale.Delta = 1.0;
                        }
                        break;
                }
            }
        }
    }
}
