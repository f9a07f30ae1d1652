// Replacement for MouseDragElementBehavior of the Blend SDK (assembly Microsoft.Expression.Interactions),
// which no package registry serves, written from this project's only caller, JallaTec's
// Window_magazine, which attaches it to the back button in the editor and detaches it in the player.
// While attached, dragging the element with the left mouse button moves it by the mouse's movement
// in its parent, through the last TranslateTransform of its RenderTransform (a TransformGroup, as
// CommandControl's, or a single TranslateTransform); an element without one is not moved.
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Microsoft.Expression.Interactivity.Layout
{
    public class MouseDragElementBehavior
    {
        UIElement element;
        Point last;

        /// <summary>
        /// Attaching again moves the behaviour to the new element.
        /// </summary>
        public void Attach(DependencyObject dependencyObject)
        {
            Detach();
            element = (UIElement)dependencyObject;
            element.MouseLeftButtonDown += Element_MouseLeftButtonDown;
            element.MouseMove += Element_MouseMove;
            element.MouseLeftButtonUp += Element_MouseLeftButtonUp;
        }

        public void Detach()
        {
            if (element == null) return;
            element.MouseLeftButtonDown -= Element_MouseLeftButtonDown;
            element.MouseMove -= Element_MouseMove;
            element.MouseLeftButtonUp -= Element_MouseLeftButtonUp;
            element.ReleaseMouseCapture();
            element = null;
        }

        // Positions are taken in the parent, which the translation does not move.
        IInputElement Reference
        {
            get { return VisualTreeHelper.GetParent(element) as IInputElement; }
        }

        TranslateTransform Translate
        {
            get
            {
                TransformGroup group = element.RenderTransform as TransformGroup;
                if (group != null) return group.Children.OfType<TranslateTransform>().LastOrDefault();
                return element.RenderTransform as TranslateTransform;
            }
        }

        void Element_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            last = e.GetPosition(Reference);
            element.CaptureMouse();
        }

        void Element_MouseMove(object sender, MouseEventArgs e)
        {
            if (!element.IsMouseCaptured) return;
            Point p = e.GetPosition(Reference);
            TranslateTransform translate = Translate;
            if (translate != null)
            {
                translate.X += p.X - last.X;
                translate.Y += p.Y - last.Y;
            }
            last = p;
        }

        void Element_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            element.ReleaseMouseCapture();
        }
    }
}
