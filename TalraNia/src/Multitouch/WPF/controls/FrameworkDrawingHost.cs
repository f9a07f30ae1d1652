/*
 * A FrameworkElement that hosts arbitrary Visuals, such as those from AvatarDrawingVisual.Create,
 * by exposing its VisualCollection to WPF through VisualChildrenCount and GetVisualChild.
 */
using System;


using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;


using TalraNia.Multitouch;
using TalraNia.Multitouch.core;

namespace TalraNia.Multitouch.WPF.controls
{
    public class FrameworkDrawingHost : FrameworkElement
    {
        public VisualCollection Children;
        public FrameworkDrawingHost()
        {
            // The collection is created with this element as its parent, so adding a visual
            // connects it to the visual tree.
            Children=new VisualCollection(this);
        }

        protected override int VisualChildrenCount
        {
            get
            {
                return Children.Count;
            }
        }

        protected override Visual GetVisualChild(int index)
        {
            // Indexes outside 0 to Count-1 are rejected before the collection is read.
            if (index < 0 || index >= Children.Count)
                throw new ArgumentOutOfRangeException();
            return Children[index];
        }
    }
}
