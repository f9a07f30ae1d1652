/*
 * Turns a model's current rotation or translation into the next one through a tree of
 * manipulators. Each manipulator takes the current value and returns a new one. A group feeds each
 * child the previous child's output, in list order. OnSetInPrimitive passes the owning
 * Manipolable3DModel down the tree, and ManipulateRotateFromHit must receive it before its first
 * rotation call because it reads the model's hit points and visual parent. The inertia and
 * hit-tracking manipulators keep state between calls, so each call moves them one step.
 */
namespace TalraNia {
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Media3D;
    using Point = System.Windows.Point;

    public abstract class ManipolateBase {
        public bool IsEnabled = true;
        internal virtual void OnSetInPrimitive(Manipolable3DModel parent) { }

        /// <summary>
        /// When IsEnabled is false the value passes through untouched, so disabling a group also
        /// skips every child it holds.
        /// </summary>
        public virtual Quaternion GetRotation(Quaternion current) {
            if (IsEnabled)
                return OnGetRotation(current);
            return current;
        }

        public virtual Vector3D GetTranslation(Vector3D current) {
            if (IsEnabled)
                return OnGetTranslation(current);
            return current;
        }

        /// <summary>
        /// The default returns current, so a subclass that overrides neither contributes nothing.
        /// </summary>
        protected virtual Quaternion OnGetRotation(Quaternion current) {
            return current;
        }

        protected virtual Vector3D OnGetTranslation(Vector3D current) {
            return current;
        }
    }

    public class ManipolateGroup : ManipolateBase {
        public List<ManipolateBase> Children;

        public ManipolateGroup() {
            Children = new List<ManipolateBase>();
        }

        internal override void OnSetInPrimitive(Manipolable3DModel parent) {
            base.OnSetInPrimitive(parent);
            foreach (ManipolateBase c in Children) {
                c.OnSetInPrimitive(parent);
            }
        }

        protected override Quaternion OnGetRotation(Quaternion current) {
            Quaternion q = current;
            foreach (ManipolateBase c in Children) {
                q = c.GetRotation(q);
            }
            return q;
        }

        protected override Vector3D OnGetTranslation(Vector3D current) {
            foreach (ManipolateBase c in Children) {
                current = c.GetTranslation(current);
            }
            return current;
        }
    }

    public class ManipulateRotateAttractor : ManipolateBase {
        public List<Quaternion> Attractors;
        /// <summary>
        /// The fraction of the remaining angle removed on each call: with 0.05, a 40 degree gap
        /// gives a 2 degree step.
        /// </summary>
        public double KSpeedToAttractor = 0.05; //valore più alto uguale attrazione più veloce

        public ManipulateRotateAttractor() {
            Attractors = new List<Quaternion>();
        }
        /// <summary>
        /// With no attractors the index is -1 and the step is the identity, so current comes back
        /// unchanged.
        /// </summary>
        protected override Quaternion OnGetRotation(Quaternion current) {
            int i = GetNearIndexAttractor(current);
            Quaternion q = GetRotationToAttractor(i, current);
            return current * q;
        }

        public int GetNearIndexAttractor(Quaternion current) {
            double diffAngleMin = 380;
            double diffAngle = 0;
            int currentIndex = -1;
            // Attractors are compared only by where they send the +Z axis, so rotations that
            // differ only in twist about that axis tie, and the first one wins because the test is
            // strict. AngleBetween gives 0 to 180, always below the 380 start, so any attractor
            // replaces the -1.
            Vector3D currentAxisDirection = Easy3D.RotateVector(new Vector3D(0, 0, 1), current);

            for (int i = 0; i < Attractors.Count; i++) {
                Vector3D czDirection = Easy3D.RotateVector(new Vector3D(0, 0, 1), Attractors[i]);
                diffAngle = Vector3D.AngleBetween(czDirection, currentAxisDirection);
                diffAngle = Math.Abs(Easy3D.NormalizeDegrees(diffAngle));
                if (diffAngle < diffAngleMin) {
                    currentIndex = i;
                    diffAngleMin = diffAngle;
                }
            }
            return currentIndex;
        }

        public Quaternion GetRotationToAttractor(int indexAttractor, Quaternion current) {
            if (indexAttractor != -1) {
                Quaternion qAttractor = Attractors[indexAttractor];
                qAttractor.Invert();
                // qTemp is the rotation still left between the attractor and current.
                Quaternion qTemp = qAttractor * current;
                double degree = qTemp.Angle;
                double degreeTemp = Math.Abs(qTemp.Angle);

                // Gaps of 2 degrees or less get no step. NormalizeDegrees turns an angle above 180
                // into a negative one, so the step goes the short way: for example, 350 becomes
                // -10, which gives a step of +0.5 with K at 0.05.
                if (degreeTemp > 2) {
                    return new Quaternion(qTemp.Axis, -Easy3D.NormalizeDegrees(degree) * this.KSpeedToAttractor);
                }
            }
            return Quaternion.Identity;
        }

    }

    public class ManipulateRotateConstant : ManipolateBase {
        public Quaternion Step = Quaternion.Identity;

        protected override Quaternion OnGetRotation(Quaternion current) {
            return current * Step;
        }
    }

    public class ManipulateRotateInertia : ManipolateBase {
        public double CoefficientCurrent = 0.02d;
        public double CoefficientOld = 0.98d;

        /// <summary>
        /// A friction f sets CoefficientCurrent to 1/f and CoefficientOld to 1 - 1/f. For example,
        /// 50 gives the defaults 0.02 and 0.98, 1 removes the inertia, and 0 sets both coefficients
        /// to 1.
        /// </summary>
        public double Friction {
            get {
                return 1.0d / CoefficientCurrent;
            }
            set {
                if (value == 0d) {
                    CoefficientCurrent = 1d;
                    CoefficientOld = 1d;
                    return;
                }
                CoefficientCurrent = 1d / value;
                CoefficientOld = 1 - CoefficientCurrent;
            }
        }

        /// <summary>
        /// Null until the first call, which only takes the current rotation as its start.
        /// </summary>
        private Quaternion? old = null;
        private Quaternion spin = Quaternion.Identity;

        protected override Quaternion OnGetRotation(Quaternion current) {
            if (!old.HasValue) {
                old = current;
                return current;
            }
            Quaternion rr = old.Value;
            rr.Invert();
            // rot is how far the input has moved from the last output.
            Quaternion rot = rr * current;
            // spin keeps its axis with its angle scaled by CoefficientOld and takes on a
            // CoefficientCurrent share of rot, so the output trails the input and keeps turning
            // for a while after the input stops.
            spin = Easy3D.GetQuaternionAngleDot(spin, CoefficientOld) * Easy3D.GetQuaternionAngleDot(rot, CoefficientCurrent);
            current = old.Value * spin;

            // The output, not the input, becomes old, so the next rot measures the lag that
            // remains.
            old = current;
            return current;
        }
    }

    public class ManipulateRotateFromHit : ManipolateBase {
        Manipolable3DModel Model;
        ModelVisual3D Parent;
        Point3D? oldPoint;

        internal override void OnSetInPrimitive(Manipolable3DModel model) {
            Model = model;
            Parent = VisualTreeHelper.GetParent(Model) as ModelVisual3D;
        }

        protected override Quaternion OnGetRotation(Quaternion current) {
            Quaternion newQ = current;

            // Both points are brought into the parent's space: the hit point through the hit
            // model's transform up to Parent, and the center through the model's own transform.
            if (Model.HitPoint.HasValue) {
                GeneralTransform3D model2Parent = Model.HitModel.TransformToAncestor(Parent);
                Point3D modelCenter = Model.Transform.Transform(Model.Center);
                Point3D n = model2Parent.Transform(Model.HitPoint.Value);

                // A fresh drag, with no earlier hit on either side, starts at the current point,
                // so the angle is zero on this call.
                if (!Model.HitOldPoint.HasValue || !oldPoint.HasValue) {
                    oldPoint = n;
                }

                Vector3D vC = n - modelCenter;
                Vector3D vCO = oldPoint.Value - modelCenter;

                // A rotation of -angle about vC x vCO carries the old hit direction onto the new
                // one.
                Vector3D axis = Vector3D.CrossProduct(vC, vCO);
                double angle = Vector3D.AngleBetween(vC, vCO);

                // Parallel vectors give a zero cross product, and a quaternion needs a nonzero
                // axis, so Z is used in that case.
                if (axis == new Vector3D(0, 0, 0)) {
                    axis = new Vector3D(0, 0, 1);
                }

                newQ = new Quaternion(axis, -angle) * current;
                oldPoint = n;
            }

            return newQ;
        }
    }
}
