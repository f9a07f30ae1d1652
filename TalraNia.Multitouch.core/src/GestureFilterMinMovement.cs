/*
 * Preview filter that returns false when no point of the parent tangible has moved beyond
 * TolleranceMinMovement, and true otherwise.
 */
namespace TalraNia.Multitouch.core
{
    using System.Collections.Generic;

    public class GestureFilterMinMovement : GestureBase
    {
        public double TolleranceMinMovement = 3.0;

        public override bool OnUpdateCursorsPreview()
        {
            // A tolerance of zero or less turns the filter off, so every update passes.
            if (this.TolleranceMinMovement > 0.0)
            {
                bool isMoving = false;
                // The loop does not stop at the first moving point; any single moving point is
                // enough to pass.
                foreach (KeyValuePair<int, TangiblePoint> pair in this.Parent.TangiblePoints)
                {
                    TangiblePoint tp = pair.Value;
                    if (tp.GetIsInMovement(this.TolleranceMinMovement))
                    {
                        isMoving = true;
                    }
                }
                if (!isMoving)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
