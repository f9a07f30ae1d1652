/*
 * Manipulators that each change the Rotation of a Position3D in OnElaboratePosition and then pass
 * the result to ManipolateBase. ManipulateRotateConstant adds a fixed step on every pass.
 * ManipulateRotateFromHit turns the object by how far its avatar's hit point moved between passes.
 * ManipulateRotateInertia carries on a smoothed spin from the changes it sees, and
 * ManipulateRotateCameraOriented sets an absolute rotation from the camera direction. The
 * hit-point and inertia manipulators keep state between passes and reset it when disabled or when
 * input ends.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace TalraNia.Multitouch.core
{
    public class ManipulateRotateConstant : ManipolateBase
    {
        /// <summary>
        /// Multiplied on the right of the current rotation on every pass. Identity leaves the
        /// rotation unchanged.
        /// </summary>
        public Quaternion Step = Quaternion.Identity;

        public override bool IsStable
        {
            get
            {
                return false;
            }
        }

        protected override Position3D OnElaboratePosition(Position3D current)
        {
            current.Rotation *= Step;

            return base.OnElaboratePosition(current);
        }
    }

    public class ManipulateRotateFromHit : ManipolateBase
    {
        public enum TYPE
        {
            PRODUCT,
            SPHERE
        }

        /// <summary>
        /// PRODUCT measures hit points from the avatar's center. SPHERE maps them onto a unit
        /// hemisphere over the avatar's bounds.
        /// </summary>
        public TYPE Type = TYPE.SPHERE;

        /// <summary>
        /// Reused on each pass to rotate the axis, instead of building new transform objects each
        /// time.
        /// </summary>
        RotateTransform3D pool_rt3d;
        QuaternionRotation3D pool_qr3d;

        public ManipulateRotateFromHit()
        {
            pool_qr3d = new QuaternionRotation3D();
            pool_rt3d = new RotateTransform3D(pool_qr3d);
        }

        private Avatar3D Avatar;
        private Point3D? PointHitOld;

        internal override void OnSetInAvatarVisual3D(Avatar3D avatar)
        {
            base.OnSetInAvatarVisual3D(avatar);
            Avatar = avatar;
            Avatar.OnChangeHitPoint += Avatar_OnChangeHitPoint;
        }

        /// <summary>
        /// A press (null to point) starts a drag at that point and marks the manipulator unstable.
        /// A release (point to null) clears the drag and marks it stable. Moves between two points
        /// are handled in OnElaboratePosition.
        /// </summary>
        private void Avatar_OnChangeHitPoint(Point3D? oldPoint, Point3D? newPoint)
        {
            if (!IsEnabled)
            {
                PointHitOld = null;
                IsStable = true;
            }
            else
            {
                if (oldPoint == null && newPoint != null)
                {
                    PointHitOld = newPoint;
                    IsStable = false;
                }
                else if (oldPoint != null && newPoint == null)
                {
                    PointHitOld = null;
                    IsStable = true;
                }
            }
        }

        /// <summary>
        /// Maps a hit point to a virtual-trackball direction. Offsets are divided by the bounds
        /// size and shifted by 0.5 so that the middle of the bounds is (0,0), and z rises on a unit
        /// sphere, clamped to 0 outside it. With size 100, a hit at location+(50,50) gives (0,0,1),
        /// and one at location+(100,50) gives (0.5,0,≈0.866).
        /// </summary>
        private static Vector3D GetVector3DInSphere(Point3D p3d, Rect3D bounds, Point3D location)
        {
            double p3dX;
            double p3dY;
            p3dX = p3d.X - location.X;
            p3dY = p3d.Y - location.Y;
            p3dX = (p3dX / bounds.SizeX) - 0.5;
            p3dY = (p3dY / bounds.SizeY) - 0.5;
            double XYSQ = 1 - p3dX * p3dX - p3dY * p3dY;
            double p3dZ = XYSQ > 0 ? Math.Sqrt(XYSQ) : 0;
            return new Vector3D(p3dX, p3dY, p3dZ);
        }

        public override bool IsEnabled
        {
            set
            {
                base.IsEnabled = value;
                // Disabling forgets the drag start, so a later drag begins afresh.
                if (!value) PointHitOld = null;
            }
        }

        protected override Position3D OnElaboratePosition(Position3D current)
        {
            if (Avatar.HitPoint != null)
            {
                Point3D pointHit = Avatar.HitPoint.Value;
                // The first pass of a drag uses the same point twice, which gives no rotation.
                if (PointHitOld == null) PointHitOld = pointHit;
                Point3D pointHitOld = PointHitOld.Value;

                Vector3D vPointHit;
                Vector3D vPointHitOld;
                if (Type == TYPE.PRODUCT)
                {
                    vPointHit = pointHit - Avatar.Position3D.LocationCenter;
                    vPointHitOld = pointHitOld - Avatar.Position3D.LocationCenter;
                }
                else
                {
                    var bounds = Avatar.Bounds;
                    var scale = Avatar.Position.Scale;
                    // Bounds are scaled by the avatar's scale so the sphere follows the object's
                    // displayed size.
                    bounds = new Rect3D(bounds.Location, new Size3D(bounds.SizeX * scale, bounds.SizeY * scale, bounds.SizeZ * scale));
                    var location = Avatar.Position3D.Location;

                    vPointHit = GetVector3DInSphere(pointHit, bounds, location);
                    vPointHitOld = GetVector3DInSphere(pointHitOld, bounds, location);
                }

                // The axis is the cross product and the angle is in degrees. Rotating by -degree
                // about new×old turns the old direction toward the new one.
                Vector3D t = Vector3D.CrossProduct(vPointHit, vPointHitOld);
                double degree = Vector3D.AngleBetween(vPointHit, vPointHitOld);

                var q = Avatar.Position3DFromTangible.Rotation;
                // Turns the axis by the inverse of the avatar's rotation from its tangible, using
                // the pooled transform.
                q.Invert();
                pool_qr3d.Quaternion = q;

                t = pool_rt3d.Transform(t);
                // Parallel directions give a zero cross product, which cannot serve as a
                // quaternion axis, so Z is used instead.
                if (t == new Vector3D(0, 0, 0)) t = new Vector3D(0, 0, 1);

                // The new turn is multiplied on the left of the existing rotation.
                current.Rotation = new Quaternion(t, -degree) * current.Rotation;

                // The next pass then measures only the motion since this one.
                PointHitOld = pointHit;
            }
            else
            {
                PointHitOld = null;
            }
            return base.OnElaboratePosition(current);
        }
    }

    public class ManipulateRotateInertia : ManipolateBase
    {
        /// <summary>
        /// Friction f gives CoefficientCurrent 1/f and CoefficientOld 1-1/f, so 50 gives the
        /// defaults .02 and .98. Zero sets both coefficients to 1, and the getter then reports 1.
        /// </summary>
        public double Friction
        {
            get { return 1 / CoefficientCurrent; }
            set
            {
                if (value == 0)
                {
                    CoefficientCurrent = 1;
                    CoefficientOld = 1;
                    return;
                }

                CoefficientCurrent = 1 / value;
                CoefficientOld = 1 - CoefficientCurrent;
            }
        }

        public double CoefficientCurrent = .02;
        public double CoefficientOld = .98;

        Quaternion? old = null;
        Quaternion spin = Quaternion.Identity;

        protected override void OnChangeIsEnabled(bool oldValue)
        {
            base.OnChangeIsEnabled(oldValue);
            if (!IsEnabled) Stop();
        }

        protected override Position3D OnElaboratePosition(Position3D current)
        {
            // The first pass only records the rotation to compare against later.
            if (old == null)
            {
                old = current.Rotation;
                IsStable = false;
            }
            else
            {
                var inv = old.Value;
                inv.Invert();
                // The rotation change since the previous pass, taken relative to the previous
                // rotation.
                var res = inv * current.Rotation;

                {
                    // Blends the previous spin, weighted by CoefficientOld, with this change,
                    // weighted by CoefficientCurrent, through Easy3D.GetQuaternionAngleDot.
                    spin = Easy3D.GetQuaternionAngleDot(spin, CoefficientOld) * Easy3D.GetQuaternionAngleDot(res, CoefficientCurrent);
                    var o = Easy3D.GetQuaternionAngleDot(spin, CoefficientOld);
                    var c = Easy3D.GetQuaternionAngleDot(res, CoefficientCurrent);

                    // The incoming rotation is replaced by the previous output turned by the spin,
                    // so input acts only through the spin.
                    current.Rotation = old.Value * spin;

                    old = current.Rotation;

                    // Quaternion.Angle is in degrees. Once both weighted parts, computed from the
                    // updated spin, fall under .05, the state resets and the manipulator reports
                    // stable.
                    if (o.Angle < .05 && c.Angle < .05)
                    {
                        IsStable = true;
                        Stop();
                    }
                    else
                    {
                        IsStable = false;
                    }
                }

            }
            return base.OnElaboratePosition(current);
        }

        /// <summary>
        /// Clears the stored rotation and the spin, so the next pass starts again from the rotation
        /// it receives.
        /// </summary>
        public void Stop()
        {
            old = null;
            spin = Quaternion.Identity;
        }
    }

    public class ManipulateRotateCameraOriented : ManipolateBase
    {
        private Avatar3D Avatar;
        private ModelVisual3D Model;
        private ModelVisual3D Parent;
        private Visual3D Ancestor;
        private ProjectionCamera Camera;
        private Point3D ParentCenter;
        Vector3D DirectionNormal = new Vector3D(0, 0, -1);

        internal override void OnSetInAvatarVisual3D(Avatar3D avatar)
        {
        }

        /// <summary>
        /// Sets an absolute rotation that turns DirectionNormal (-Z) onto the direction from the
        /// camera to ParentCenter, expressed in Parent's coordinates. Any rotation from earlier
        /// steps is overwritten.
        /// </summary>
        protected override Position3D OnElaboratePosition(Position3D current)
        {
            var transformation = Ancestor.TransformToDescendant(Parent) as MatrixTransform3D;
            var dirNormal = DirectionNormal;
            var dirMouse = transformation.Transform(ParentCenter - (Camera).Position);
            dirMouse.Normalize();

            Vector3D normal = Vector3D.CrossProduct(dirMouse, dirNormal);
            double degree = Vector3D.AngleBetween(dirMouse, dirNormal);
            degree = Easy3D.NormalizeDegrees(degree);

            // Equal or opposite directions give a zero cross product, so DirectionNormal is used
            // as the axis instead.
            if (normal == new Vector3D(0, 0, 0)) normal = dirNormal;
            Quaternion res = new Quaternion(normal, -degree);

            current.Rotation = res;

            return base.OnElaboratePosition(current);
        }
    }
}
