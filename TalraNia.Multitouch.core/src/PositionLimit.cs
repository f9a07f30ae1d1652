/*
 * Classifies a single scale, location or rotation value against optional lower and upper bounds
 * taken from two Position objects, and clamps a Position's location into those bounds. Each
 * Confront method reads one component from PositionMin and PositionMax, uses NaN for a missing
 * bound, and passes the three numbers to GetDoubleConfrontResult, which does all the comparing.
 * Arranges uses ConfrontLocationX and ConfrontLocationY to move an out-of-range point back onto
 * the edge it crossed.
 */
using System;
using System.Linq;
using System.Windows;

namespace TalraNia.Multitouch.core
{
    public class PositionLimit
    {
        /// <summary>
        /// UNKNOW is produced only when the tested value itself is NaN. MIN and MAX mean strictly
        /// outside a bound, and the EQUAL members mean exactly on it.
        /// </summary>
        public enum Result
        {
            UNKNOW,
            MIN,
            EQUAL_MIN,
            MIDDLE,
            EQUAL_MAX,
            MAX
        }

        /// <summary>
        /// Either bound may be null, which leaves that side unlimited.
        /// </summary>
        public Position PositionMin;
        public Position PositionMax;

        public Result ConfrontScale(double scale)
        {
            // Takes the smaller minimum scale and the larger maximum scale, so the looser of the
            // two axes wins: minimum scales 0.5 and 0.8 with maximum scales 2 and 3 give the range
            // 0.5 to 3.
            double valueMin = PositionMin == null ? double.NaN : Math.Min(PositionMin.ScaleX, PositionMin.ScaleY);
            double valueMax = PositionMax == null ? double.NaN : Math.Max(PositionMax.ScaleX, PositionMax.ScaleY);
            return GetDoubleConfrontResult(scale, valueMin, valueMax);
        }

        public Result ConfrontScaleX(double scale)
        {
            double valueMin = PositionMin == null ? double.NaN : PositionMin.ScaleX;
            double valueMax = PositionMax == null ? double.NaN : PositionMax.ScaleX;
            return GetDoubleConfrontResult(scale, valueMin, valueMax);
        }

        public Result ConfrontScaleY(double scale)
        {
            double valueMin = PositionMin == null ? double.NaN : PositionMin.ScaleY;
            double valueMax = PositionMax == null ? double.NaN : PositionMax.ScaleY;
            return GetDoubleConfrontResult(scale, valueMin, valueMax);
        }
        
        public Result ConfrontLocationX(double x)
        {
            double valueMin = PositionMin == null ? double.NaN : PositionMin.Location.X;
            double valueMax = PositionMax == null ? double.NaN : PositionMax.Location.X;
            return GetDoubleConfrontResult(x, valueMin, valueMax);
        }

        public Result ConfrontLocationY(double y)
        {
            double valueMin = PositionMin == null ? double.NaN : PositionMin.Location.Y;
            double valueMax = PositionMax == null ? double.NaN : PositionMax.Location.Y;
            return GetDoubleConfrontResult(y, valueMin, valueMax);
        }

        public Result ConfrontRotation(double rot)
        {
            double valueMin = PositionMin == null ? double.NaN : PositionMin.Rotation;
            double valueMax = PositionMax == null ? double.NaN : PositionMax.Rotation;
            return GetDoubleConfrontResult(rot, valueMin, valueMax);
        }

        public bool Arranges(Position pos)
        {
            bool result = false;
            // location is a copy of the struct, so the edits below reach pos only through the
            // final assignment, and only if a bound was crossed.
            Point location = pos.Location;
            Result confront = ConfrontLocationX(pos.Location.X);

            if (confront == Result.MAX) {
                // MAX is returned only when the maximum X is not NaN, which needs PositionMax to
                // be non-null, so this dereference cannot hit a null bound.
                location.X = PositionMax.Location.X;
                result = true;
            } else if (confront == Result.MIN) {
                location.X = PositionMin.Location.X;
                result = true;
            }

            confront = ConfrontLocationY(pos.Location.Y);

            if (confront == Result.MAX) {
                location.Y = PositionMax.Location.Y;
                result = true;
            } else if (confront == Result.MIN) {
                location.Y = PositionMin.Location.Y;
                result = true;
            }

            if (result) {
                pos.Location = location;
            }

            return result;
        }

        private Result GetDoubleConfrontResult(double value, double valueMin, double valueMax)
        {
            if (double.IsNaN(value)) {
                return Result.UNKNOW;
            }

            // The lower bound is checked first, so a value below it yields MIN even if the bounds
            // are inverted. With min 0 and max 10, -1 gives MIN, 0 EQUAL_MIN, 5 MIDDLE, 10
            // EQUAL_MAX and 11 MAX. With both bounds NaN, every non-NaN value gives MIDDLE.
            if (!double.IsNaN(valueMin)) {
                if (value < valueMin) {
                    return Result.MIN;
                } else if (value == valueMin) {
                    return Result.EQUAL_MIN;
                }
            }

            if (!double.IsNaN(valueMax)) {
                if (value > valueMax) {
                    return Result.MAX;
                } else if (value == valueMax) {
                    return Result.EQUAL_MAX;
                }
            }

            return Result.MIDDLE;
        }
    }
}
