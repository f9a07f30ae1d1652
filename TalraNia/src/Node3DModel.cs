/*
 * Base classes for 3D visuals. Node3DModel offers tree helpers that find the enclosing viewport
 * and a bounds centre. Interactive3DModel records where a ray hit test struck it.
 * Manipolable3DModel keeps a translation and a rotation that a ManipolateBase updates and then
 * writes into Transform. Hit testing runs as HitTestBegin, then HitTest for each ray result, then
 * HitTestEnd, and the manipulators read the recorded hit afterwards.
 */
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using System.Windows;
using System.Windows.Media;

namespace TalraNia
{
    public abstract class Node3DModel : ModelVisual3D
    {
        /// <summary>
        /// Ricava il viewport e il primo parente figlioo di viewport nella sua gerarchia.
        /// </summary>
        /// <param name="Child">figlio</param>
        /// <param name="FirstParent">Primo parente figlio di Viewport3DVisual</param>
        /// <returns>Viewort</returns>
        public static Viewport3DVisual GetViewport3D(Visual3D Child, out Visual3D FirstParent)
        {
            DependencyObject lastParent = Child; DependencyObject parent = Child;
            // Walks up until the parent is a Viewport3DVisual or there is none. FirstParent is the
            // node just below the viewport, which is Child itself when Child sits directly in it.
            // If no viewport is found, the result is null and FirstParent is the topmost ancestor
            // cast to Visual3D.
            do
            {
                lastParent = parent;
                parent = VisualTreeHelper.GetParent(parent);
            } while (!(parent is Viewport3DVisual) && parent != null);
            FirstParent = lastParent as Visual3D;
            return parent as Viewport3DVisual;
        }


        public static Point3D GetCenter(Visual3D model)
        {
            // The centre is the middle of the bounding box of all descendants.
            Rect3D bounds = VisualTreeHelper.GetDescendantBounds(model);
            Point3D center = bounds.Location;
            center.Offset(bounds.SizeX / 2, bounds.SizeY / 2, bounds.SizeZ / 2);
            return center;
        }

        public virtual Rect3D Bounds
        {
            get
            {
                return VisualTreeHelper.GetDescendantBounds(this);
            }
            // Assignments are ignored here; the property is virtual, so subclasses can store them.
            set { }
        }
        public Point3D Center
        {
            get
            {
                return GetCenter(this);                
            }
        }
    }

    public abstract class Interactive3DModel : Node3DModel
    {
        
        #region HitTest
        public Point3D? HitPoint { get; protected set; }
        internal Point3D? HitOldPoint { get; set; }
        /// <summary>
        /// Movement between the previous and the current hit pass; it is zero unless both passes
        /// hit.
        /// </summary>
        public Vector3D HitOffset { get {return HitPoint!=null && HitOldPoint!=null ? HitPoint.Value - HitOldPoint.Value : new Vector3D(0,0,0); } }

        /// <summary>
        /// Visual that counts as this object's hit target: the object itself by default, or a panel
        /// set by HitPanelArea.
        /// </summary>
        protected Visual3D HitVisual { get; set; }
        internal Visual3D HitModel { get; set; }

        public Interactive3DModel()
        {
            HitVisual = this;
        }

        protected void HitPanelArea(Rect3D rect)
        {
            // Only one hit panel is kept, so a previous panel is removed before the new one is
            // added.
            if (HitVisual != this && HitVisual != null) 
                this.Children.Remove(HitVisual);
            Panel3DModel p = new Panel3DModel();
            p.Bounds = rect;
            this.Children.Add(p);
            HitVisual = p;
        }
        public virtual void HitTestBegin()
        {
            // Shifts the last pass's point into HitOldPoint and clears the current hit, so a pass
            // that hits nothing leaves HitPoint null.
            HitOldPoint = HitPoint;
            HitPoint = null;
            HitModel = null;
        }
        public virtual bool HitTest(RayMeshGeometry3DHitTestResult hitResult)
        {
            // The first matching result of a pass wins, and later results are ignored once a point
            // is recorded. A hit on a descendant records that descendant as HitModel, whose bounds
            // the sphere manipulator measures.
            if (HitPoint != null) return true;
            if (hitResult.VisualHit == HitVisual)
            {
                HitPoint = hitResult.PointHit;
                HitModel = HitVisual;
            }
            else if (HitVisual.IsAncestorOf(hitResult.VisualHit))
            {
                hitResult.VisualHit.TransformToAncestor(HitVisual);
                HitPoint = hitResult.PointHit;
                HitModel = hitResult.VisualHit as Visual3D;
            }
            return HitPoint != null;
        }
        public virtual void HitTestEnd()
        { }

        #endregion
    }

    public class Manipolable3DModel : Interactive3DModel
    {
        ManipolateBase _Manipolate = null;
        public ManipolateBase Manipolate { 
            get { return _Manipolate; }
            // Assigning connects the manipulator to this model at once, so the model should
            // already be in the tree; assigning null throws.
            set { _Manipolate = value; _Manipolate.OnSetInPrimitive(this); }
        }

        Vector3D Translate;
        Quaternion Rotation;

        public Manipolable3DModel()
        {
            // Starts from the rotation in the existing Transform and a zero translation.
            Matrix3D m = Transform.Value;
            Rotation = Easy3D.ConvertMatrixToQuaternion(m);
            Translate = new Vector3D();
        }

        public void UpdateManipulate()
        {
            // A manipulator must be assigned before this is called.
            Translate = Manipolate.GetTranslation(Translate);
            Rotation = Manipolate.GetRotation(Rotation);
            
            var trans = new TranslateTransform3D(Translate);
            var rot = new RotateTransform3D(new QuaternionRotation3D(Rotation));
            

            // WPF multiplies row vectors, so points are translated first and then rotated about
            // the origin. For example, a translation of (1,0,0) followed by 90 degrees about Z
            // sends the origin to (0,1,0).
            Transform = new MatrixTransform3D(trans.Value * rot.Value);
        }

        public void UpdateManipulateRecursive()
        {
            UpdateManipulate();
            // Each child is cast to Primitive3D, so any other type of child throws here.
            foreach (Primitive3D child in this.Children)
            {
                child.UpdateManipulateRecursive();
            }
        }

    }
}
