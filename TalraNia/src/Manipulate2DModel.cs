/*
 * Three translation manipulators each turn the current offset vector into a new one. The first
 * adds a fixed step, the second smooths the input with an exponential moving average, and the
 * third projects the input onto a fixed direction chosen by its largest component. The inertia
 * variant keeps its previous output between calls, so its result depends on the history of calls.
 */
using System;
using System.Windows.Media.Media3D;

namespace TalraNia
{
    /// <summary>
    /// Consente di impostare un valore di spostamento constante.
    /// </summary>
    public class ManipulateTranslateConstant : ManipolateBase
    {
        public Vector3D Step = new Vector3D(0, 0, 0);
        public Vector3D GetTranslate(Vector3D current)
        {
            return current + Step;
        }
    }

    public class ManipulateTranslateInertia : ManipolateBase
    {
        public double CoefficientCurrent = 0.02;
        public double CoefficientOld = 0.98;
        /// <summary>
        /// Friction 50 gives CoefficientCurrent 0.02 and CoefficientOld 0.98. Friction 0 sets both
        /// to 1, so the getter then reads 1.
        /// </summary>
        public double Friction { get { return 1.0 / CoefficientCurrent; }
            set
            {
                if (value == 0d)
                {
                    CoefficientCurrent = 1d;
                    CoefficientOld = 1d;
                    return;
                }
                this.CoefficientCurrent = (1d / value);
                this.CoefficientOld = 1 - CoefficientCurrent;
            }
        }

        private Vector3D old = new Vector3D(0,0,0);

        protected override Vector3D OnGetTranslation(Vector3D current)
        {
            // Blends the new input with the last output: with the defaults, old (0,0,0) and
            // current (10,0,0) give (0.2,0,0), and a second identical call gives (0.396,0,0).
            Vector3D result = current * CoefficientCurrent + old * CoefficientOld;
            old = result;
            return result;
        }
    }

    /// <summary>
    /// Consente una translazione limitata o specificata.
    /// </summary>
    public class ManipulateTranslateLimit : ManipolateBase
    {
        public Vector3D DirectionLimit = new Vector3D(0, 0, -1);
        public Vector3D GetTranslate(Vector3D vCurrent)
        {
            double absX = Math.Abs(vCurrent.X);
            double absY = Math.Abs(vCurrent.Y);
            double absZ = Math.Abs(vCurrent.Z);

            Vector3D vLock = new Vector3D(0, 0, 0);
            // The strictly largest absolute component of the input picks the axis, and
            // DirectionLimit is scaled so that its same component equals the input's. For example,
            // DirectionLimit (0,0,-1) and input (1,2,5) give factor -5 and result (0,0,5). With a
            // tie or a zero input no branch runs, and vLock stays zero.
            if (absZ > absY && absZ > absX)
            {
                vLock.X = DirectionLimit.X * (vCurrent.Z / DirectionLimit.Z);
                vLock.Y = DirectionLimit.Y * (vCurrent.Z / DirectionLimit.Z);
                vLock.Z = DirectionLimit.Z * (vCurrent.Z / DirectionLimit.Z);
            }            
            else if (absY > absZ && absY > absX)
            {
                vLock.X = DirectionLimit.X * (vCurrent.Y / DirectionLimit.Y);
                vLock.Z = DirectionLimit.Z * (vCurrent.Y / DirectionLimit.Y);
                vLock.Y = DirectionLimit.Y * (vCurrent.Y / DirectionLimit.Y);
            }
            else if (absX > absZ && absX > absY)
            {
                vLock.Y = DirectionLimit.Y * (vCurrent.X / DirectionLimit.X);
                vLock.Z = DirectionLimit.Z * (vCurrent.X / DirectionLimit.X);
                vLock.X = DirectionLimit.X * (vCurrent.X / DirectionLimit.X);
            }

            // An infinite component, from dividing by a zero DirectionLimit component, turns the
            // result into the zero vector.
            if (double.IsInfinity(vLock.X) || double.IsInfinity(vLock.Y) || double.IsInfinity(vLock.Z))
            { return new Vector3D(0, 0, 0); }
            return vLock;
        }

    }
}
