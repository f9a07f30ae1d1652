/*
 * Wraps a WPF ModelVisual3D that sits inside a Viewport3D as a 3D avatar, and converts between the
 * 2D positions used by the touch layer and the model's 3D transform. The constructor finds the
 * owning Viewport3DVisual and root Visual3D and subscribes to the viewport's size changes. Once
 * both VisualElement and VisualRoot are set, a one-time load computes the 3D-to-2D projection and
 * its inverse. Incoming 2D positions are mapped back through the inverse and built up into
 * Position3DFromTangible. Reading the position projects the current 3D transform forward into 2D.
 * Hiding detaches the element from its parent and caches that parent and the size, so the element
 * can be put back later.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using System.Windows.Controls.Primitives;

using System.Windows.Threading;
using TalraNia.Multitouch.core;
using TalraNia.Data;

namespace TalraNia.Multitouch.WPF
{
    public class AvatarVisual3DWPF : Avatar3D
    {
        public event Action<Point3D?, Point3D?> OnChangeHitPoint;

        /// <summary>
        /// The 2D element that projected coordinates are measured against; loading waits until this
        /// is set.
        /// </summary>
        FrameworkElement _VisualRoot;
        
        /// <summary>
        /// Both are filled by the constructor through IIUtilWPF.GetViewport3D, which sets
        /// Visual3DRoot as an out parameter; hit points are expressed in Visual3DRoot's space.
        /// </summary>
        public Viewport3DVisual VisualRootViewport3D;
        public Visual3D Visual3DRoot;

        /// <summary>
        /// Transform3dTo2d is copied from PosTransform3dTo2d.Matrix, and Transform2dTo3d is its
        /// inverse; UpdateMatrixs recomputes both together on load and on each viewport resize.
        /// </summary>
        public Matrix Transform3dTo2d;
        public Matrix Transform2dTo3d;

        /// <summary>
        /// PosTransform3dTo2d holds only translation and per-axis scale, because
        /// GetTransformFrom3DTo2D always returns rotation 0.
        /// </summary>
        public Position PosTransform3dTo2d;
        public Position PosTransform2dTo3d;

        ModelVisual3D _VisualElement;

        /// <summary>
        /// Snapshot taken when the avatar is hidden, so Size and VisualParent can still answer
        /// while the element is out of the tree.
        /// </summary>
        Size TmpInvisibleSize;
        ModelVisual3D TmpInvisibleVisualParent;

        /// <summary>
        /// The nested Visual3D struck by the last successful HitTest; ResetHitTest sets it back to
        /// null.
        /// </summary>
        public Visual3D HitModel { get; private set; }

        /// <summary>
        /// On load this falls back to VisualElement itself unless DefineVisual3DHitSensible has
        /// already set a separate panel.
        /// </summary>
        protected Visual3D Visual3DHitSensible { get; set; }

        /// <summary>
        /// Removes any earlier separate hit panel, then adds a Panel3DModel child whose box is
        /// shifted along Z by its own depth; for example, a box at Z=0 with SizeZ=2 becomes a panel
        /// at Z=2. The comparison with VisualElement keeps the element from trying to remove itself
        /// from its own children. VisualElement must be set first.
        /// </summary>
        public void DefineVisual3DHitSensible(Rect3D rect)
        {
            if (Visual3DHitSensible != VisualElement && Visual3DHitSensible != null)
                VisualElement.Children.Remove(Visual3DHitSensible);

            Panel3DModel p = new Panel3DModel();
            rect.Location += new Vector3D(0, 0, rect.SizeZ);

            p.Bounds = rect;
            VisualElement.Children.Add(p);

            Visual3DHitSensible = p;
        }



        public override void ResetHitTest()
        {
            base.ResetHitTest();
            base.ResetHitTest();
            HitModel = null;
        }

        /// <summary>
        /// The point argument is not read: the method reuses the manager's LastHitTestResult from
        /// an earlier hit test, so the parent's manager must be a CursorsManagerWPF. It succeeds
        /// only for a ray-mesh hit under VisualElement, and converts the hit point from the hit
        /// model's local space into Visual3DRoot space.
        /// </summary>
        public override bool HitTest(Point point)
        {
            if (!IsLoad || !IsVisible) return false;
            CursorsManagerWPF host = this.Parent.Manager as CursorsManagerWPF;

            RayMeshGeometry3DHitTestResult rayMeshResult = host.LastHitTestResult as RayMeshGeometry3DHitTestResult;

            if( rayMeshResult != null && VisualElement.IsAncestorOf(rayMeshResult.VisualHit))
            {
                HitModel = rayMeshResult.VisualHit;
                HitPoint = HitModel.TransformToAncestor(Visual3DRoot).Transform(rayMeshResult.PointHit);
                return true;
            }
            ResetHitTest();
            return false;
        }

        /// <summary>
        /// Same test as above, but on a result the caller supplies, so no manager lookup is needed.
        /// </summary>
        public bool HitTest(HitTestResult hitResult)
        {
            if (!IsLoad || !IsVisible) return false;

            RayMeshGeometry3DHitTestResult rayMeshResult = hitResult as RayMeshGeometry3DHitTestResult;

            if (rayMeshResult != null && VisualElement.IsAncestorOf(rayMeshResult.VisualHit))
            {
                HitModel = rayMeshResult.VisualHit;
                HitPoint = HitModel.TransformToAncestor(Visual3DRoot).Transform(rayMeshResult.PointHit);
                return true;
            }
            ResetHitTest();
            return false;
        }

        public FrameworkElement VisualRoot
        {
            get { return _VisualRoot; }
            set
            {
                // Assigning the same value again does nothing and never reloads.
                if (_VisualRoot == value) return;
                _VisualRoot = value;
                
                // Loading needs both roots, so VisualRoot and VisualElement can be assigned in
                // either order.
                if (_VisualRoot != null && VisualElement!=null && !IsLoad )
                    OnVisualElement3DLoad();
            }
        }
        public ModelVisual3D VisualElement
        {
            get
            {
                return _VisualElement;
            }
            set
            {
                if (value != VisualElement)
                {
                    // Swapping in a different element clears IsLoad, so the matrices are computed
                    // again for the new element once VisualRoot is known.
                    if (_VisualElement != null)
                    {
                        
                        IsLoad = false;
                    }

                    _VisualElement = value;

                    if (_VisualElement != null && VisualRoot != null && !IsLoad)
                        OnVisualElement3DLoad();
                }
            }
        }

        public Visual3D VisualParent
        {
            get
            {
                // While the element is visible its parent is read from the tree; while hidden it
                // has been removed from the tree, so the cached parent is returned instead.
                if (IsVisible)
                {
                    return IIUtilWPF.GetParent(VisualElement);
                }
                else
                    return TmpInvisibleVisualParent;
            }
        }

        public override System.Windows.Media.Media3D.Rect3D Bounds
        {
            get
            {
                return VisualTreeHelper.GetDescendantBounds(VisualElement);
            }
        }
        
        /// <summary>
        /// Cached on first read; nothing in this class clears it afterwards.
        /// </summary>
        Point3D? _Center = null;
        public override Point3D Center
        {
            get
            {
                if (!_Center.HasValue)
                {
                    _Center = IIUtilWPF.GetCenter(VisualElement);
                }
                return _Center.Value;
            }
        }

        public override Position3D Position3D
        {
            set
            {
                base.Position3D = value;
                // Writes the new 3D matrix straight onto the element's transform.
                VisualElement.Transform = new MatrixTransform3D(_Position3D.Matrix);

                // A separate hit panel is a child of VisualElement and inherits its rotation;
                // rotating it by the inverse quaternion around Center cancels that rotation, so
                // the panel keeps its original orientation.
                if (Visual3DHitSensible != null && Visual3DHitSensible != VisualElement)
                {
                    Quaternion q = _Position3D.Rotation; q.Invert();
                    Visual3DHitSensible.Transform = new RotateTransform3D(new QuaternionRotation3D(q), Center);
                }
            }
        }

        public override bool IsVisible
        {
            set
            {
                if (base.IsVisible == value)
                    return;

                // The parent and size are read before base.IsVisible changes, because both getters
                // return live values only while the avatar is visible.
                ModelVisual3D v = VisualParent as ModelVisual3D;
                if (!value)
                {
                    TmpInvisibleSize = Size;
                    TmpInvisibleVisualParent = v;
                }
                else
                {
                    TmpInvisibleSize = Size.Empty;
                    TmpInvisibleVisualParent = null;
                }

                base.IsVisible = value;

                // On hide the element is removed from its parent. On show it is added back to the
                // parent that VisualParent returned while still hidden (the cached one), and then
                // the caches are cleared.
                if (!IsVisible && v != null)
                    v.Children.Remove(VisualElement);
                else if (IsVisible)
                {
                    if (v != null)
                        v.Children.Add(VisualElement);

                    TmpInvisibleSize = Size.Empty;
                    TmpInvisibleVisualParent = null;
                }
            }
        }

        public AvatarVisual3DWPF(ModelVisual3D visual)
        {
            // In design mode the constructor returns at once and leaves every field unset.
            if (IIUtilWPF.IsInDesignMode)
                return;

            VisualRootViewport3D=IIUtilWPF.GetViewport3D(visual,out Visual3DRoot);
            ((Viewport3D)VisualRootViewport3D.Parent).SizeChanged += new SizeChangedEventHandler(AvatarVisual3DWPF_SizeChanged);
            VisualElement = visual;

        }

        /// <summary>
        /// A resize changes the projection, so both matrices are rebuilt.
        /// </summary>
        void AvatarVisual3DWPF_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateMatrixs();
        }

        private void OnVisualElement3DLoad()
        {
            // Runs once per element; assigning a new VisualElement clears IsLoad and allows it to
            // run again.
            if (IsLoad)
                return;

            UpdateMatrixs();
            if (Visual3DHitSensible == null)
                Visual3DHitSensible = VisualElement;

            IsLoad = true;
        }

        private void UpdateMatrixs()
        {
            // Projects the element's parent space into VisualRoot and inverts the result for the
            // 2D-to-3D direction.
            PosTransform3dTo2d = GetTransformFrom3DTo2D(VisualParent, VisualRoot);
            Transform3dTo2d = PosTransform3dTo2d.Matrix;
            Transform2dTo3d = Transform3dTo2d; Transform2dTo3d.Invert();

            PosTransform2dTo3d = new Position() { Matrix = Transform2dTo3d };

                // Once a Position3D exists it is written back onto the element. On the first call
                // it is instead built from the element's current transform, and its setter then
                // applies it.
                if (Position3D != null)
                    VisualElement.Transform = new MatrixTransform3D(Position3D.Matrix);//il Position3D viene reinserito, perche' bisogna togliere l'influenza eccessiva della viewport
                else
                {
                    Matrix3D t = VisualElement.Transform.Value;
                    Position3D=new Position3D() { Matrix=t };
                }
        }

        protected override void OnSetPositionOfVisualElement(Position newPos)
        {
            // Works on a copy so the caller's Position is not changed.
            Position newPostMatrix = newPos.GetDuplicate();
            // Maps the 2D position into the parent's 3D space; only X and Y are used, and the
            // previous Z of LocationCenter is kept.
            newPostMatrix.Matrix = newPostMatrix.Matrix * Transform2dTo3d;

            Position3DFromTangible.Center = Center;
            Position3DFromTangible.LocationCenter = new Point3D(newPostMatrix.Location.X, newPostMatrix.Location.Y, Position3DFromTangible.LocationCenter.Z);

            double rt = 0;
            // Rotation is applied as a change since the last call; for example, an old value of 30
            // and a new value of 45 give rt = 15 degrees about Z, composed on the left of the
            // current rotation.
            if (OldRotation.HasValue)
                rt = newPostMatrix.Rotation - OldRotation.Value;

            OldRotation = newPostMatrix.Rotation;

            Quaternion q = new Quaternion(new Vector3D(0, 0, 1), rt);
            Position3DFromTangible.Rotation = q * Position3DFromTangible.Rotation;

            // Z scale follows the X ratio; for example, ScaleX going from 2 to 3 gives d = 1.5, so
            // ScaleZ 4 becomes 6.
            double d = newPos.ScaleX / Position3DFromTangible.ScaleX;

            Position3DFromTangible.ScaleX = newPos.ScaleX;
            Position3DFromTangible.ScaleY = newPos.ScaleY;
            Position3DFromTangible.ScaleZ *= d;

            // The 3D transform is pushed only when there is no manipulation or it has settled, and
            // it is applied synchronously on the element's dispatcher.
            if (this.Manipolate == null || this.Manipolate.IsStable)
            {
                VisualElement.Dispatcher.Invoke((Action)(() => this.UpdatePosition3D()));
            }
        }

        /// <summary>
        /// Reverses the setter: it reads the element's matrix into a fresh Position3D, places the
        /// rotated and scaled model center, converts the scale into 2D units, and projects the
        /// resulting matrix through Transform3dTo2d into _Position.
        /// </summary>
        protected override void OnGetPositionOfVisualElement()
        {
            Matrix3D mt = VisualElement.Transform.Value;
            Point3D p3D = Center;

            Position3DFromTangible.Center = p3D;
            Position3DFromTangible = new Position3D() { Matrix = mt };
            // For a rotation purely about Z, Axis.Z is +1 or -1, so this yields a signed angle in
            // degrees.
            double angle = Position3DFromTangible.Rotation.Axis.Z * Position3DFromTangible.Rotation.Angle;
            Point p2 = new Point(p3D.X, p3D.Y);
            RotateTransform rt = new RotateTransform(angle);
            p2 = rt.Transform(p2);

            double scaleX = Position3DFromTangible.ScaleX;
            double scaleY = Position3DFromTangible.ScaleY;

            // Translation plus the rotated, scaled center gives where the model's center lands in
            // parent space.
            Point loc = new Point(mt.OffsetX + (p2.X * scaleX),
                                  mt.OffsetY + (p2.Y * scaleY));

            Position pos = new Position()
            {
                Location = loc,
                ScaleX = scaleX / this.PosTransform3dTo2d.ScaleX,
                ScaleY = scaleY / this.PosTransform3dTo2d.ScaleY,
                Rotation = angle,
            };
            pos.Matrix = pos.Matrix * Transform3dTo2d;

            _Position = pos;
        }

        public override Size Size
        {
            get
            {
                // When visible, the size is the descendant bounds times the projection scales. Abs
                // handles a negative scale such as a flipped Y axis: bounds of 2 by 1 with scales
                // 100 and -100 give 200 by 100.
                if (IsVisible)
                {
                    Rect3D r3 = VisualTreeHelper.GetDescendantBounds(VisualElement);
                    // Empty 3D bounds report infinite sizes, so they map to Size.Empty.
                    if (double.IsInfinity(r3.SizeX) || double.IsInfinity(r3.SizeY))
                        return Size.Empty;

                    if (PosTransform3dTo2d != null)
                        return new Size(Math.Abs(r3.SizeX * PosTransform3dTo2d.ScaleX), Math.Abs(r3.SizeY * PosTransform3dTo2d.ScaleY));
                    else
                        return Size.Empty;
                }
                else
                    return TmpInvisibleSize;
            }
            set
            {
                throw new Exception("funzione non implementata!");
            }
        }
        public override AvatarBase Clone()
        {
            Console.WriteLine("AvatarVisual3DWPF:Clone:no_implement");
            return base.Clone();
        }

        public override AvatarBase CloneMirror()
        {
            Console.WriteLine("AvatarVisual3DWPF:CloneMirror:no_implement");
            return base.CloneMirror();
        }
        /// <summary>
        /// Null until the first call, which only takes its rotation as the start and applies none.
        /// </summary>
        double? OldRotation = null;

        /// <summary>
        /// Samples the origin and (1,1,0) through the 3D-to-2D transform. The origin's image gives
        /// the location, and the difference between the two images gives the per-axis scale. For
        /// example, images at (400,300) and (500,200) give location (400,300), ScaleX 100 and
        /// ScaleY -100. Any rotation in the projection is not captured.
        /// </summary>
        private Position GetTransformFrom3DTo2D(Visual3D v3d, Visual to)
        {
            GeneralTransform3DTo2D tt = v3d.TransformToAncestor(to);

            Point pt = new Point(0, 0);

            Point pc = tt.Transform(new Point3D(0, 0, 0));
            Point pc2 = tt.Transform(new Point3D(1, 1, 0));

            Vector vt = new Vector(1, 1);
            Vector vc = new Vector(pc2.X - pc.X, pc2.Y - pc.Y);
            Vector vd = pc - pt;

            double scaleX = vc.X / vt.X;

            double scaleY = vc.Y / vt.Y;

            double angle = 0;
            return new Position() { Location = new Point(vd.X, vd.Y), Rotation = angle, ScaleX = scaleX, ScaleY = scaleY };
        }
    }
}
