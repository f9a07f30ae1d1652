/*
 * Rotation manipulators produce a quaternion for a Manipolable3DModel. The sphere variant turns
 * pointer hits into incremental arcball-style rotations composed onto the current one. The limit
 * variant keeps the angle but snaps the axis onto a fixed direction. The camera-oriented variant
 * ignores the current rotation and turns a fixed normal toward the camera-to-parent direction. The
 * sphere and camera variants look up the tree in OnSetInPrimitive, so the model must already have
 * a ModelVisual3D parent when the manipulator is assigned.
 */
using System;
using System.Windows.Media.Media3D;
using System.Windows;
using System.Windows.Media;

namespace TalraNia
{
    public class ManipulateRotateInSphere : ManipolateBase
    {
        /// <summary>
        /// Screen rectangle that GetVector3DInSphere maps onto the unit-sphere cap; it must be set
        /// before the point-based GetRotation is used.
        /// </summary>
        public Rect Area;

        Manipolable3DModel Model = null;
        ModelVisual3D Parent = null;
        Panel3DModel p1 = null;
        Panel3DModel p2 = null;
        Panel3DModel pArea = null;

        internal override void OnSetInPrimitive(Manipolable3DModel model)
        {
            Model = model;
            Parent = VisualTreeHelper.GetParent(Model) as ModelVisual3D;
            // Three coloured panels are added as siblings of the model under its parent, so Parent
            // must be non-null here or the Add calls fail.
            p1 = new Panel3DModel();
            p1.Material =new DiffuseMaterial(new SolidColorBrush(Colors.Red));
            Parent.Children.Add(p1);
            p2 = new Panel3DModel();
            p2.Material =new DiffuseMaterial(new SolidColorBrush(Colors.Yellow));
            Parent.Children.Add(p2);
            pArea = new Panel3DModel();
            pArea.Material = new DiffuseMaterial(new SolidColorBrush(Colors.Yellow));
            Parent.Children.Add(pArea);
        }

        /// <summary>
        /// Previous hit in parent space, carried between calls so that each call rotates only by
        /// the movement since the last one.
        /// </summary>
        Point3D? oldPoint;
        protected override Quaternion OnGetRotation(Quaternion current)
        {
            Quaternion result = current;
            if (Model.HitPoint != null)
            {
                // The centre of the hit model's bounds and the hit point are both brought into the
                // parent's space, so the two vectors share one frame.
                GeneralTransform3D child = Model.HitModel.TransformToAncestor(Parent);
                Rect3D bounds = VisualTreeHelper.GetDescendantBounds(Model.HitModel);
                Point3D center = bounds.Location;
                center.Offset(bounds.SizeX / 2, bounds.SizeY  / 2, bounds.SizeZ / 2);
                center = child.Transform(center);

                Point3D point = child.Transform(Model.HitPoint.Value);
                // At the start of a drag both vectors are equal, which gives a zero cross product
                // and a zero angle, so the first call adds no rotation.
                if (Model.HitOldPoint == null || oldPoint == null) oldPoint = point;
                                
                Vector3D a = point - center;
                Vector3D b = oldPoint.Value - center;

                Vector3D rotationV = Vector3D.CrossProduct(a, b);
                double rotationA = Vector3D.AngleBetween(a, b);
                // Parallel vectors have no cross product, so (0,0,1) is used instead, because the
                // Quaternion constructor throws on a zero-length axis.
                if(rotationV == new Vector3D(0,0,0))
                    rotationV = new Vector3D(0,0,1);
                
                // Rotating by +angle about a×b turns a toward b, so the negated angle turns the
                // old point toward the new one. Left-multiplying applies this increment after the
                // accumulated rotation.
                result = new Quaternion(rotationV, -rotationA) * current;
                oldPoint = point;
            }
            return result;
        }

        public Quaternion GetRotation(Point3D pnew, Point3D pold)
        {
            // Only the X and Y of each point are used.
            return GetRotation(new Point(pnew.X, pnew.Y), new Point(pold.X, pold.Y));
        }
        private Quaternion GetRotation(Point pnew , Point pold)
        {
            Vector3D vn = GetVector3DInSphere(pnew);
            Vector3D vo = GetVector3DInSphere(pold);
            // A zero Z means the point fell outside the sphere cap, and in that case no rotation
            // is returned.
            if (vn.Z == 0 || vo.Z == 0) return Quaternion.Identity;
            
            Vector3D cp = Vector3D.CrossProduct(vn, vo);            
            double a = Vector3D.AngleBetween(vn, vo);
            if (cp == new Vector3D(0, 0, 0))
                cp = new Vector3D(0, 0, 1);
            return new Quaternion(cp, -a);
        }
        private Vector3D GetVector3DInSphere(Point p2d)
        {
            // x and y run from -0.5 to 0.5 across Area, so z stays positive inside it: the centre
            // gives (0,0,1), and a corner gives z = sqrt(0.5), about 0.707.
            double x =  ((p2d.X - Area.Left)/Area.Width - .5);
            double y =  ((p2d.Y - Area.Top)/Area.Height - .5);            
            double z2 = 1 - x*x - y*y;
            double z = z2 > 0 ? Math.Sqrt(z2) : 0;
            return new Vector3D(x, y, z);
        }        
    }

    /// <summary>
    /// Consente una rotazione del oggetto limitata o specificata.
    /// </summary>
    public class ManipulateRotateLimit : ManipolateBase
    {
        public Vector3D DirectionLimit = new Vector3D(0, 0, -1); 
        protected override Quaternion OnGetRotation(Quaternion current)
        {
            double angle = current.Angle;
            Vector3D axis = current.Axis;
            Vector3D lockAxix = new Vector3D(1, 0, 0);            
            double absX = Math.Abs(axis.X);
            double absY = Math.Abs(axis.Y);
            double absZ = Math.Abs(axis.Z);
            // The quaternion's axis is projected as in the translation limit, with its strictly
            // largest component picking which DirectionLimit component is matched. For example,
            // axis (0.1,0.2,0.97) with DirectionLimit (0,0,-1) yields (0,0,0.97), so the angle is
            // kept about Z only. With no strictly largest component the axis stays (1,0,0).
            if (absZ > absY && absZ > absX)
            {
                lockAxix.X = DirectionLimit.X * (axis.Z / DirectionLimit.Z);
                lockAxix.Y = DirectionLimit.Y * (axis.Z / DirectionLimit.Z);
                lockAxix.Z = DirectionLimit.Z * (axis.Z / DirectionLimit.Z);
            }
            else if (absY > absZ && absY > absX)
            {
                lockAxix.X = DirectionLimit.X * (axis.Y / DirectionLimit.Y);
                lockAxix.Z = DirectionLimit.Z * (axis.Y / DirectionLimit.Y);
                lockAxix.Y = DirectionLimit.Y * (axis.Y / DirectionLimit.Y); 
            }
            else if (absX > absZ && absX > absY)
            {
                lockAxix.Y = DirectionLimit.Y * (axis.X / DirectionLimit.X);
                lockAxix.Z = DirectionLimit.Z * (axis.X / DirectionLimit.X);
                lockAxix.X = DirectionLimit.X * (axis.X / DirectionLimit.X);
            }

            // An infinite component leaves no usable axis, so the identity rotation is returned.
            if (double.IsInfinity(lockAxix.X) || double.IsInfinity(lockAxix.Y) || double.IsInfinity(lockAxix.Z))
            { return Quaternion.Identity; }
            return new Quaternion(lockAxix, angle);
        }

    }

    /// <summary>
    /// Consente di una rotazione vueno al giocatore, del oggeto.
    /// </summary>
    public class ManipulateRotateCameraOriented : ManipolateBase
    {
        Manipolable3DModel Model = null;
        ModelVisual3D Parent = null;
        Visual3D Ancestor = null;
        ProjectionCamera Camera = null;
        Vector3D DirectionNormal = new Vector3D(0, 0, -1);
        Point3D ParentCenter; 

        /// <summary>
        /// The parent centre, the viewport-level ancestor and the camera are looked up once, and
        /// the camera must be a ProjectionCamera. Moving the parent later does not refresh
        /// ParentCenter.
        /// </summary>
        internal override void OnSetInPrimitive(Manipolable3DModel model)
        {
            Model = model;
            Parent = VisualTreeHelper.GetParent(Model) as ModelVisual3D;
            ParentCenter = Node3DModel.GetCenter(Parent);
            Viewport3DVisual GroupViewport = Node3DModel.GetViewport3D(Model, out Ancestor);
            Camera = GroupViewport.Camera as ProjectionCamera;
        }

        protected override Quaternion OnGetRotation(Quaternion current)
        {
            // The vector from the camera position to the cached parent centre is taken into the
            // parent's space through the transform from the viewport-level ancestor, and is then
            // normalised.
            MatrixTransform3D mt = Ancestor.TransformToDescendant(Parent) as MatrixTransform3D;
            Vector3D direction = DirectionNormal;
            Vector3D position = mt.Transform( ParentCenter - Camera.Position);
            position.Normalize();

            // The negated angle about position×direction turns DirectionNormal onto that vector,
            // so the model's local (0,0,-1) points the same way as the camera-to-centre vector.
            // current is not used, so the result replaces the accumulated rotation.
            Vector3D rotationV = Vector3D.CrossProduct(position, direction);
            double rotationA = Vector3D.AngleBetween(position, direction);
            rotationA = Easy3D.NormalizeDegrees(rotationA);
            // Parallel vectors give a zero cross product, and DirectionNormal is then used as the
            // axis.
            if (rotationV == new Vector3D(0, 0, 0)) rotationV = direction;
            return new Quaternion(rotationV, -rotationA);
        }
    }
}
