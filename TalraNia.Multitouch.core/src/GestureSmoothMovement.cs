/*
 * Smooths finger motion before updates are handled. For each point with at least two samples, it
 * pulls the newest sample toward the previous one by Smooth. It then pulls the result toward the
 * sample before that by half of Smooth. The newest sample is overwritten and keeps its current
 * time. The method always returns true, so it never blocks an update.
 */
namespace TalraNia.Multitouch.core
{
    using System.Collections.Generic;
    using System.Windows;

    public class GestureSmoothMovement : GestureBase
    {
        /// <summary>
        /// Returns point0 when k is 0 and point1 when k is 1. Example: (10,0) toward (0,0) with k
        /// 0.5 gives (5,0).
        /// </summary>
        private static Point LinearInterpolation(Point point0, Point point1, double k)
        {
            if (k == 0.0)
            {
                return point0;
            }
            if (k == 1.0)
            {
                return point1;
            }
            return new Point((k * (point1.X - point0.X)) + point0.X, (k * (point1.Y - point0.Y)) + point0.Y);
        }

        public override bool OnUpdateCursorsPreview()
        {
            if (this.Smooth > 0.0)
            {
                foreach (KeyValuePair<int, TangiblePoint> pair in this.Parent.TangiblePoints)
                {
                    Point p;
                    TangiblePoint tp = pair.Value;
                    if (tp.Points.Count > 1)
                    {
                        p = LinearInterpolation(tp.Points[tp.Points.Count - 1].Location, tp.Points[tp.Points.Count - 2].Location, this.Smooth);
                        if (tp.Points.Count > 2)
                        {
                            // Continuing the example: (5,0) toward (-10,0) with k 0.25 gives
                            // (1.25,0).
                            p = LinearInterpolation(p, tp.Points[tp.Points.Count - 3].Location, this.Smooth * 0.5);
                        }
                        // The sample is replaced rather than appended, so each smoothing runs on
                        // already-smoothed history.
                        tp.Points[tp.Points.Count - 1] = new TangiblePointData { Location = p, Time = tp.PointCurrent.Time };
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// A value of zero or less turns smoothing off; 1 snaps the newest sample onto the previous
        /// one before the second step.
        /// </summary>
        public double Smooth;
    }
}
