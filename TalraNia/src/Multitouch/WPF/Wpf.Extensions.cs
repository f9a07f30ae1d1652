/*
 * Static WPF helpers used by the multitouch layer. They turn an element's render transform and
 * canvas placement into a Position matrix, and build a combined hit geometry from a visual
 * subtree. They also search 2D and 3D visual trees up and down and load a 3D model from XAML.
 * HitTestTouchable translates a tangible point into an element's space, hit-tests it, and then
 * walks up from the hit visual to the nearest ITouchable that is hit-test visible.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Media3D;
using System.IO;
using System.Windows.Resources;
using System.Windows.Shapes;

using TalraNia.Multitouch.core;
using TalraNia.Multitouch.WPF;
using TalraNia.Multitouch.WPF.controls;
#endregion

namespace TalraNia.Multitouch.WPF
{
    /// <summary>
    /// WPF utilities class
    /// </summary>
    public static class IIUtilWPF
    {

        /// <summary>
        /// Get Position from FrameworkElement ( Coniderer RenderTransform and Canvas Absolution position
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static Position FromFrameworkElement(FrameworkElement element)
        {
            Position pos = new Position();
            // Matrix is a struct, so the offsets added below change only this copy and not the
            // element's transform.
            System.Windows.Media.Matrix matrix = element.RenderTransform.Value;

            //Center object
            var bound = VisualTreeHelper.GetDescendantBounds(element);
            var centerX = 0.0;
            var centerY = 0.0;
            // With empty bounds the centre offset stays zero, so the position falls on the
            // element's top-left corner.
            if (!bound.IsEmpty)
            {
                centerX = bound.Width / 2;
                centerY = bound.Height / 2;
            }

            //Offveset Canvas
            var Canvaspos_X = Canvas.GetLeft(element);
            var Canvaspos_Y = Canvas.GetTop(element);
            // Canvas.GetLeft and GetTop return NaN when the attached property was never set, so
            // those cases count as zero.
            if (Double.IsNaN(Canvaspos_X)) Canvaspos_X = 0;
            if (Double.IsNaN(Canvaspos_Y)) Canvaspos_Y = 0;

            // The canvas offset and half size are added after the transform, in parent space; for
            // example, Left 100 and width 50 add 125 to OffsetX.
            matrix.OffsetX += Canvaspos_X + centerX;
            matrix.OffsetY += Canvaspos_Y + centerY;



            pos.Matrix = matrix;
            return pos;
        }

        /// <summary>
        /// Get Geometry from DependencyObject
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static Geometry GetGeometry(DependencyObject obj)
        {
            if (obj is Shape)
            {
                // A Shape's rendered geometry is returned directly, without looking at its
                // children.
                return ((Shape)obj).RenderedGeometry;

            }
            // The Nonzero group unions the geometries of all children, each found recursively.
            GeometryGroup ret = new GeometryGroup();
            ret.FillRule = FillRule.Nonzero;
            int childrenCount = VisualTreeHelper.GetChildrenCount(obj);
            for (int i = 0; i < childrenCount; i++)
            {
                DependencyObject childObject = VisualTreeHelper.GetChild(obj, i);
                var geom = GetGeometry(childObject);
                if (geom != null)
                {
                    if ((obj as Visual).IsAncestorOf(childObject))
                    {
                        // The cast gives null when the general transform is not a Transform, and
                        // the child geometry is then left untransformed.
                        var transform = (childObject as Visual).TransformToAncestor(obj as Visual) as Transform;
                        geom.Transform = transform;

                    }
                    ret.Children.Add(geom);

                }
            }

            // With no child geometry, a visual falls back to its own content bounds as a
            // rectangle, and a non-visual returns null.
            if (ret.Children.Count == 0)
            {
                var visual = obj as Visual;
                if (visual != null)
                    return new RectangleGeometry(VisualTreeHelper.GetContentBounds(visual));

                return null;
            }
            else if (ret.Children.Count == 1)
            {
                // A single child is returned unwrapped instead of as a one-item group.
                return ret.Children[0];
            }

            return ret;
        }

        /// <summary>
        /// Return a boolean value indicating that you are in design mode
        /// </summary>
        public static bool IsInDesignMode
        {
            get
            {
                // The designer overrides the default metadata of this property, so the default
                // reads true only while hosted in a designer.
                return (bool)System.ComponentModel.DesignerProperties.IsInDesignModeProperty
                                 .GetMetadata(typeof(System.Windows.DependencyObject)).DefaultValue;
            }
        }
        
        #region Find Visual

        /// <summary>
        /// Find all visual children of type T among DependencyObject object
        /// </summary>
        /// <param name="depObj"></param>
        /// <returns></returns>
        public static IEnumerable<T> FindVisualChildren <T> (DependencyObject depObj) where T : DependencyObject
        {
            // Depth-first and pre-order, and depObj itself is never yielded. A match is yielded
            // before any matches nested under it; for example, Grid > Border > Border yields both
            // Borders, outer first. A null root yields nothing.
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);

                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }


        /// <summary>
        /// Find first visual element (starting from itself) that is of type T 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="start"></param>
        /// <returns></returns>
        public static T FindVisualParent<T>(DependencyObject start) where T : DependencyObject
        {
            // The search includes start itself and climbs until it meets a T or passes the root,
            // so a non-visual start or no match gives null.
            if (start == null || !(start is Visual))
                return null;

            while (start != null && !(start is T))
            {
                start = VisualTreeHelper.GetParent(start);
            }

            return start as T;
        }

        #endregion
        #region Find 3d

        /// <summary>
        /// Get Viewport3DVisual from Visual3D
        /// </summary>
        /// <param name="child"></param>
        /// <returns></returns>
        public static Viewport3DVisual GetViewport3D(Visual3D child)
        {
            Visual3D firstParent = null;
            return GetViewport3D(child, out firstParent);
        }

        /// <summary>
        /// Get Viewport3DVisual from Visual3D and the first Visual3D parent if exitst
        /// </summary>
        /// <param name="Child"></param>
        /// <param name="FirstParent"></param>
        /// <returns></returns>
        public static Viewport3DVisual GetViewport3D(Visual3D Child, out Visual3D FirstParent)
        {
            // The walk climbs until a Viewport3DVisual or the root. lastParent ends as the node
            // just below that point, so FirstParent is the topmost Visual3D, or Child itself when
            // Child sits directly in the viewport.
            DependencyObject parent = Child;
            DependencyObject lastParent;
            do
            {
                lastParent = parent;
                parent = VisualTreeHelper.GetParent(parent);
            }
            while (!(parent is Viewport3DVisual) && parent != null);
            FirstParent = lastParent as Visual3D;
            // When no viewport is found this returns null, and FirstParent holds the root of the
            // tree.
            return parent as Viewport3DVisual;
        }

        /// <summary>
        /// Get Parent Visual3D from Visual3D
        /// </summary>
        /// <param name="child"></param>
        /// <returns></returns>
        public static Visual3D GetParent(Visual3D child)
        {
            // Gives null when the parent is not a Visual3D, such as the hosting Viewport3DVisual.
            return VisualTreeHelper.GetParent(child) as Visual3D;
        }

        /// <summary>
        /// Get the center of Visual3D
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static Point3D GetCenter(Visual3D model)
        {
            Rect3D bounds = VisualTreeHelper.GetDescendantBounds(model);
            Point3D center = bounds.Location;
            // The result is the midpoint of the descendant bounding box in the model's own space;
            // for example, location (0,0,0) and size (2,4,6) give (1,2,3).
            center.Offset(bounds.SizeX / 2, bounds.SizeY / 2, bounds.SizeZ / 2);
            return center;
        }


        #endregion

        /// <summary>
        /// Load a GeometryModel3D from a xaml file path.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static GeometryModel3D LoadGeometryModel3dFromXaml(string path)
        {
            FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
            Viewport3D element = System.Windows.Markup.XamlReader.Load(fs) as Viewport3D;
            // The file must have a Viewport3D root whose child at index 2 is a ModelVisual3D; if
            // its Content is another type, the result is null.
            ModelVisual3D mv = element.Children[2] as ModelVisual3D;
            return mv.Content as GeometryModel3D;
        }

        /// <summary>
        /// Find the specific ITouchable at specific TangiblePoint (Absolute position) for specific UIElement 
        /// </summary>
        /// <param name="tp"></param>
        /// <param name="elementTangible"></param>
        /// <param name="relativeTo"></param>
        /// <returns></returns>
        public static ITouchable HitTestTouchable(TangiblePoint tp, UIElement elementTangible, UIElement relativeTo)
        {
            if (relativeTo == null) return null;
            // The point's location is in relativeTo's coordinates and is translated into
            // elementTangible's space before the hit test.
            System.Windows.Point pPanel = tp.PointCurrent.Location;
            pPanel = relativeTo.TranslatePoint(pPanel, elementTangible);
            HitTestResult hp = VisualTreeHelper.HitTest(elementTangible, pPanel);
            if (hp != null)
            {
                DependencyObject dp = hp.VisualHit;
                if (dp != null)
                {
                    // The hit visual is often an inner template part, so the search climbs to the
                    // owning ITouchable.
                    return GetParentITouchable(dp);
                }
            }
            return null;
        }

        private static ITouchable GetParentITouchable(DependencyObject start)
        {
            DependencyObject parent = start;

            while (parent != null)
            {
                if (parent is ITouchable)
                {
                    UIElement res = parent as UIElement;
                    // An ITouchable that is not a UIElement is always accepted. A UIElement that
                    // is not hit-test visible is skipped and the climb goes on, so a hidden button
                    // inside a visible touchable panel resolves to the panel.
                    if (res == null || (res != null && res.IsHitTestVisible))
                        return parent as ITouchable;
                }
                parent = VisualTreeHelper.GetParent(parent);
            }
            return null;
        }

    }
}
