/*
 * A value type that holds a painter effect, a colour and a whole-number size used for painting.
 */
using System.Windows.Media;
using TalraNia.Multitouch.core;
using System.Windows;

namespace TalraNia
{
    public struct PaintBrush
    {
        public PainterImageSource.EFFECT Effect;
        public Color Color;
        public int Size;
    }
}
