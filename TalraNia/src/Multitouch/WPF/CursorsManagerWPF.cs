/*
 * Binds a cursor manager to a WPF element tree. The manager attaches itself to its visual root
 * through an attached property, so any element can find it by walking up its visual parents. It
 * also converts points between main-window and root coordinates, and runs a WPF hit test before
 * the base class handles each touch point, keeping the first hit. Debug overlays are added to the
 * root as shapes that ignore hit testing, and the shape object is the id that the update and
 * remove methods take back.
 */
using TalraNia.Multitouch.core;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace TalraNia.Multitouch.WPF
{
    /// <summary>
    /// Manager dei cursori per l'ambiente WPF.
    /// </summary>
    public class CursorsManagerWPF : CursorsManagerBase
    {
        /// <summary>
        /// Holds the manager on its root element: the VisualRoot setter writes it and
        /// FindCursorsManager reads it, with null meaning no manager.
        /// </summary>
        public static DependencyProperty CursorsManagerProperty = DependencyProperty.RegisterAttached("CursorsManagerWPF", typeof(CursorsManagerWPF), typeof(CursorsManagerWPF), new PropertyMetadata(null));

        public static CursorsManagerWPF GetCursorsManager(DependencyObject target)
        {
            return target.GetValue(CursorsManagerProperty) as CursorsManagerWPF;
        }

        public static void SetCursorsManager(DependencyObject target, CursorsManagerWPF value)
        {
            target.SetValue(CursorsManagerProperty, value);
        }

        private FrameworkElement _VisualRoot;
        /// <summary>
        /// Radice del riferimento di area visuale
        /// </summary>
        public virtual FrameworkElement VisualRoot
        { 
            get { return _VisualRoot; }
            // The old root is detached before the field changes, and setting null only detaches.
            // VisualRootForHitTest follows the new root only while it is still null, so after the
            // first assignment it keeps its value unless cleared.
            set
            {
                // rimuovo manager dall'area attuale
                if (_VisualRoot != null)
                    SetCursorsManager(_VisualRoot, null);

                // aggiorno il root, e se la root per l'hit test non è impostata la imposto uguale
                _VisualRoot = value;
                if (VisualRootForHitTest == null)
                    VisualRootForHitTest = _VisualRoot;

                // aggiungo nuovamente il manager all'area
                if (_VisualRoot != null)
                    SetCursorsManager(_VisualRoot, this);
            }
        }

        /// <summary>
        /// Radice del riferimento di area visuale da utilizzare per l'hittest
        /// </summary>
        public FrameworkElement VisualRootForHitTest;

        /// <summary>
        /// Vero se si vuole escludere dall'hittest elementi invisibili
        /// </summary>
        public bool IsHitTesEscludeInvisible = false;

        /// <summary>
        /// Returns the manager attached to the nearest element on the path from startObject up the
        /// visual tree, or null at the top. A null startObject returns null at once, and an object
        /// that isn't a DependencyObject makes the cast throw.
        /// </summary>
        public static CursorsManagerWPF FindCursorsManager(object startObject)
        {
            DependencyObject depObject = (DependencyObject)startObject;
            while (depObject != null)
            {
                CursorsManagerWPF cm = GetCursorsManager(depObject);
                if (cm != null)
                    return cm;
                depObject = VisualTreeHelper.GetParent(depObject);
            }
           return null;
        }

        /// <summary>
        /// Esegue una trasformazione del punto dalla scala globale alla scala quella locale dell'area in riferimento
        /// </summary>
        /// <param name="point">punto da trasformare</param>
        /// <returns>punto trasformato</returns>
        public Point PointTrasformGlobalToManagerArea(Point point)
        {
            // Maps a point from main-window coordinates into VisualRoot coordinates, as the mouse
            // input handlers need.
            return Application.Current.MainWindow.TransformToVisual(VisualRoot).Transform(point);
        }

        /// <summary>
        /// Esegue una trasformazione del punto dalla scala locale dell'area in riferimento a quella global
        /// </summary>
        /// <param name="point">punto da trasformare</param>
        /// <returns>punto trasformato</returns>
        public Point PointTransformManagerAreaToGlobal(Point point)
        {
            // The GeneralTransform is cast to Transform so that its affine matrix can be applied
            // directly.
            return (VisualRoot.TransformToVisual(Application.Current.MainWindow) as Transform).Value.Transform(point);
        }

        /// <summary>
        /// Ritorna l'ultimo risultato dell'hit test trovato con il metodo <see cref="HitTestInTangibleChildren"/>
        /// </summary>
        public HitTestResult LastHitTestResult { get; protected set; }
        public DependencyObject LastHitElement { get; private set; }

        /// <summary>
        /// Clears the previous hit so that a miss leaves both properties null. Then it hit-tests
        /// from VisualRootForHitTest at the point's current location, and only after that lets the
        /// base class handle the point.
        /// </summary>
        protected override TangibleBase HitTestInTangibleChildren(TangiblePoint tp)
        {
            LastHitTestResult = null;
            LastHitElement = null;
            VisualTreeHelper.HitTest(VisualRootForHitTest, TestHitFilter, TestHitResult, new PointHitTestParameters(tp.PointCurrent.Location));
            return base.HitTestInTangibleChildren(tp);
        }

        /// <summary>
        /// ContinueSkipSelfAndChildren prunes the whole subtree, so children of a non-hit-testable
        /// element can't be hit either. Invisible elements are pruned only when
        /// IsHitTesEscludeInvisible is true, and visuals that aren't UIElements always pass.
        /// </summary>
        private HitTestFilterBehavior TestHitFilter(DependencyObject o)
        {
            UIElement ui = o as UIElement;
            if (ui != null)
                if (!ui.IsHitTestVisible || (IsHitTesEscludeInvisible && !ui.IsVisible))
                    return HitTestFilterBehavior.ContinueSkipSelfAndChildren;
            return HitTestFilterBehavior.Continue;
        }

        private HitTestResultBehavior TestHitResult(HitTestResult result)
        {
            LastHitTestResult = result;
            LastHitElement = result != null ? result.VisualHit : null;
            // Stopping after the first callback keeps only the topmost hit, because WPF reports
            // hits from front to back.
            return HitTestResultBehavior.Stop;
        }

        /// <summary>
        /// Permette di aggiungere una shape per il debug di un determinato tipo
        /// </summary>
        /// <param name="type">tipo di debug</param>
        /// <param name="shape">shape personalizzata da aggiungere</param>
        /// <returns>identificatore univoco per effettuare operazioni sulla shape visualizzata</returns>
        public object AddDebugShape(DEBUG_TYPE type, Shape shape)
        {
            // The type argument is unused here, and the shape goes into VisualRoot's Children, so
            // the root has to be a Panel.
            var panel = VisualRoot as Panel;
            // With hit testing off, TestHitFilter prunes the overlay, so it never hides real
            // elements from HitTestInTangibleChildren.
            shape.IsHitTestVisible = false;

            panel.Children.Add(shape);
            Panel.SetZIndex(shape, 100);

            // Update and Remove take this id and cast it back to Shape.
            return shape;
        }

        /// <summary>
        /// Draws a red 5x5 dot for POINT_RED, or a blue 16x16 ring for any other type. The render
        /// transform moves the ellipse to the point and the negative Canvas offsets pull it back by
        /// half its size; for example, 16x16 gets Left = Top = -8, which puts its centre on the
        /// point when the root is a Canvas.
        /// </summary>
        public override object AddDebugShape(DEBUG_TYPE type, Point point)
        {
            Ellipse shape = null;
            switch (type)
            {
                case DEBUG_TYPE.POINT_RED:
                    shape = new Ellipse()
                    {
                        Width = 5,
                        Height = 5,
                        Fill = Brushes.Red,
                        RenderTransform = new MatrixTransform(new Matrix() { OffsetX = point.X, OffsetY = point.Y })
                    };
                    break;
                default:
                    shape = new Ellipse()
                    {
                        Width = 16,
                        Height = 16,
                        Stroke = Brushes.Blue,
                        StrokeThickness = 2,
                        RenderTransform = new MatrixTransform(new Matrix() { OffsetX = point.X, OffsetY = point.Y })
                    };
                    break;
            }
            Canvas.SetLeft(shape, -shape.Width / 2);
            Canvas.SetTop(shape, -shape.Height / 2);
            return AddDebugShape(type, shape);
        }

        /// <summary>
        /// Only the rect's size is used and its position is not. An empty rect creates nothing and
        /// returns null, which the update methods then ignore.
        /// </summary>
        public override object AddDebugShape(DEBUG_TYPE type, Rect rect)
        {
            if (rect.IsEmpty) return null;
            Rectangle shape;
            switch (type)
            {
                // Red and yellow use a 0.01 stroke, while green and blue keep the default stroke
                // thickness.
                case DEBUG_TYPE.RECTANGLE_RED:
                    shape = new Rectangle()
                    {
                        Fill = null,
                        Stroke = Brushes.Red,
                        StrokeThickness = 0.01,
                        Width = rect.Width,
                        Height = rect.Height
                    };
                    break;
                case DEBUG_TYPE.RECTANGLE_GREEN:
                    shape = new Rectangle()
                    {
                        Fill = null,
                        Stroke = Brushes.Green,
                        Width = rect.Width,
                        Height = rect.Height
                    };
                    break;
                case DEBUG_TYPE.RECTANGLE_BLU:
                    shape = new Rectangle()
                    {
                        Fill = null,
                        Stroke = Brushes.Blue,
                        Width = rect.Width,
                        Height = rect.Height
                    };
                    break;
                default:
                    shape = new Rectangle()
                    {
                        StrokeThickness = 0.01,
                        Fill = null,
                        Stroke = Brushes.Yellow,
                        Width = rect.Width,
                        Height = rect.Height,
                        RenderTransformOrigin = new Point(0.5, 0.5)
                    };
                    // The default rectangle is centred on its origin and pivots on its centre; for
                    // example, a 40x20 rect gets Left = -20 and Top = -10.
                    Canvas.SetLeft(shape, -rect.Width / 2);
                    Canvas.SetTop(shape, -rect.Height / 2);
                    break;
            }

            return AddDebugShape(type, shape);
        }

        /// <summary>
        /// Draws a red line for any type, and the two-point UpdateDebugShape moves its ends later.
        /// </summary>
        public override object AddDebugShape(DEBUG_TYPE type, Point p1, Point p2)
        {
            Shape shape = new Line()
            {
                Stroke = Brushes.Red,
                X1 = p1.X,
                Y1 = p1.Y,
                X2 = p2.X,
                Y2 = p2.Y
            };

            return AddDebugShape(type, shape);
        }

        public override void UpdateDebugShape(object id, Rect rect, Matrix matrix)
        {
            var shape = id as Shape;
            var panel = VisualRoot as Panel;
            // The call does nothing if the id isn't a Shape (including the null from an empty
            // rect) or if the root isn't a Panel.
            if (shape == null || panel == null)
                return;

            // Dispatcher.Invoke runs the change synchronously on the root's UI thread, so callers
            // on other threads can update the shape.
            VisualRoot.Dispatcher.Invoke(new Action(() =>
            {
                shape.Width = rect.Width;
                shape.Height = rect.Height;
                shape.RenderTransform = new MatrixTransform(matrix);
            }));
        }

        public override void UpdateDebugShape(object id, Matrix matrix)
        {
            var shape = id as Shape;
            var panel = VisualRoot as Panel;
            if (shape == null || panel == null)
                return;
            // Any exception from the dispatched call is caught and ignored, so a failed update is
            // dropped.
            try
            {
                VisualRoot.Dispatcher.Invoke(new Action(() =>
                {
                    shape.RenderTransform = new MatrixTransform(matrix);
                }));
            }
            catch(Exception) { }
        }

        public override void UpdateDebugShape(object id, Point p1, Point p2)
        {
            var shape = id as Shape;
            var panel = VisualRoot as Panel;
            if (shape == null || panel == null)
                return;

            VisualRoot.Dispatcher.Invoke(new Action(() =>
            {
                // Only Line shapes change, and any other shape is left as it is.
                Line l = shape as Line;
                if (l != null)
                {
                    l.X1 = p1.X;
                    l.Y1 = p1.Y;
                    l.X2 = p2.X;
                    l.Y2 = p2.Y;
                }
            }));
        }

        public override void RemoveDebugShape(object id)
        {
            var shape = id as Shape;
            var panel = VisualRoot as Panel;
            if (shape == null || panel == null)
                return;

            // This call doesn't go through the dispatcher, so it has to run on the root's UI
            // thread.
            panel.Children.Remove(shape);
        }
    }
}
