/*
 * Draws a string as a WPF element, laying its characters one by one around a circle centred in the
 * element. Each character is placed at Radius from the centre at a running angle that starts at
 * Angle. It is rotated so its baseline runs along the circle, drawn as a one-glyph GlyphRun, and
 * the angle then advances by the arc its advance width covers plus the InterChar gap. Each
 * dependency property's change callback calls InvalidateVisual, so OnRender rebuilds the whole
 * layout from the current values on the next render pass.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace TalraNia.Multitouch.WPF
{
    /// <summary>
    /// Has no children and does no measuring of its own; all of its output comes from OnRender.
    /// </summary>
    public class CircleText : FrameworkElement
    {
        /// <summary>
        /// Angle is stored in degrees, but Math.Cos and Math.Sin take radians.
        /// </summary>
        private const double DegreesToRadian = Math.PI / 180.0;
        private const double RadianToDegrees = 180.0 / Math.PI;

        /// <summary>
        /// Point is a struct, so Offset moves only this copy and the caller's origin is unchanged.
        /// Angle 0 points along +X, and because WPF's Y axis grows downward, rising angles turn
        /// clockwise on screen: origin (100,100), length 50 and angle π/2 give (100,150).
        /// </summary>
        private static Point GetPolar(Point origin, double length, double angle_radians)
        {
            origin.Offset(Math.Cos(angle_radians) * length, Math.Sin(angle_radians) * length);
            return origin;
        }

        /// <summary>
        /// Converts an arc length into the degrees it spans on a circle of this diameter, as length
        /// over circumference times 360. With diameter 200 (circumference about 628.3), a length of
        /// 31.4 gives about 18 degrees. A zero diameter gives infinity, or NaN for a zero length,
        /// rather than an exception.
        /// </summary>
        private static double GetSemicercleAngle(double diameter, double length)
        {
            return length * 360.0 / (diameter * Math.PI);
        }

        #region dependency property stuff

        #region radius

        /// <summary>
        /// Defaults to 100, in the same units as ActualWidth and ActualHeight.
        /// </summary>
        public static PropertyMetadata RadiusPropertyMetadata = new PropertyMetadata(100.0, new PropertyChangedCallback(RadiusChange));

        private static void RadiusChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CircleText c = (CircleText)d;
            c.InvalidateVisual();
        }

        public double Radius
        {
            get { return (double)GetValue(RadiusProperty); }
            set { SetValue(RadiusProperty, value); }
        }

        public static readonly DependencyProperty RadiusProperty = DependencyProperty.Register("Radius",
            typeof(double), typeof(CircleText), RadiusPropertyMetadata);

        #endregion

        #region angle

        public static PropertyMetadata AnglePropertyMetadata = new PropertyMetadata(0.0, new PropertyChangedCallback(AngleChange));

        private static void AngleChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CircleText c = (CircleText)d;
            c.InvalidateVisual();
        }

        public double Angle
        {
            get { return (double)GetValue(AngleProperty); }
            set { SetValue(AngleProperty, value); }
        }

        public static readonly DependencyProperty AngleProperty = DependencyProperty.Register("Angle",
            typeof(double), typeof(CircleText), AnglePropertyMetadata);

        #endregion

        #region text

        /// <summary>
        /// The default is non-empty, so a new element draws something before Text is set.
        /// </summary>
        public static PropertyMetadata TextPropertyMetadata = new PropertyMetadata("empty", new PropertyChangedCallback(TextChange));

        private static void TextChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CircleText c = (CircleText)d;
            c.InvalidateVisual();
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text",
            typeof(string), typeof(CircleText), TextPropertyMetadata);

        #endregion

        #region fontsize

        public static PropertyMetadata FontSizePropertyMetadata = new PropertyMetadata(30.0, new PropertyChangedCallback(FontSizeChange));

        private static void FontSizeChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CircleText c = (CircleText)d;
            c.InvalidateVisual();
        }

        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Register("FontSize",
            typeof(double), typeof(CircleText), FontSizePropertyMetadata);

        #endregion

        #region interchar

        public static PropertyMetadata InterCharPropertyMetadata = new PropertyMetadata(0.0, new PropertyChangedCallback(InterCharChange));

        private static void InterCharChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CircleText c = (CircleText)d;
            c.InvalidateVisual();
        }

        public double InterChar
        {
            get { return (double)GetValue(InterCharProperty); }
            set { SetValue(InterCharProperty, value); }
        }

        public static readonly DependencyProperty InterCharProperty = DependencyProperty.Register("InterChar",
            typeof(double), typeof(CircleText), InterCharPropertyMetadata);

        #endregion

        #region foreground

        public static PropertyMetadata ForegroundPropertyMetadata = new PropertyMetadata(Brushes.Black, new PropertyChangedCallback(ForegroundChange));

        private static void ForegroundChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CircleText c = (CircleText)d;
            c.InvalidateVisual();
        }

        public Brush Foreground
        {
            get { return (Brush)GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }

        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register("Foreground",
            typeof(Brush), typeof(CircleText), ForegroundPropertyMetadata);

        #endregion

        #region sweepdirection

        public static PropertyMetadata SweepDirectionPropertyMetadata = new PropertyMetadata(SweepDirection.Clockwise, new PropertyChangedCallback(SweepDirectionChange));

        private static void SweepDirectionChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CircleText c = (CircleText)d;
            c.InvalidateVisual();
        }

        public SweepDirection SweepDirection
        {
            get { return (SweepDirection)GetValue(SweepDirectionProperty); }
            set { SetValue(SweepDirectionProperty, value); }
        }

        public static readonly DependencyProperty SweepDirectionProperty = DependencyProperty.Register("SweepDirection",
            typeof(SweepDirection), typeof(CircleText), SweepDirectionPropertyMetadata);

        #endregion

        #region typefac3

        /// <summary>
        /// If this typeface has no matching glyph typeface, OnRender throws instead of drawing.
        /// </summary>
        public static PropertyMetadata TypeFacePropertyMetadata = new PropertyMetadata(new Typeface("Verdana"), new PropertyChangedCallback(TypeFaceChange));

        private static void TypeFaceChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CircleText c = (CircleText)d;
            c.InvalidateVisual();
        }

        public Typeface TypeFace
        {
            get { return (Typeface)GetValue(TypeFaceProperty); }
            set { SetValue(TypeFaceProperty, value); }
        }

        public static readonly DependencyProperty TypeFaceProperty = DependencyProperty.Register("TypeFace",
            typeof(Typeface), typeof(CircleText), TypeFacePropertyMetadata);

        #endregion

        #endregion

        protected override void  OnRender(DrawingContext drawingContext)
        {
 	        base.OnRender(drawingContext);

            // Null or empty text draws nothing and skips the glyph typeface lookup.
            if (String.IsNullOrEmpty(Text)) return;

            double diameter = Radius * 2;
            double angle_degrees = Angle;

            double font_size = FontSize;

            // InterChar is a gap measured along the arc. It is converted to degrees once, because
            // the diameter stays the same for every character.
            double semicircle_char_sep_angle = GetSemicercleAngle(diameter, InterChar);

            // The centre comes from the rendered size, so it follows layout as well as an explicit
            // Width and Height.
            var origin = new Point(ActualWidth / 2, ActualHeight / 2);

            GlyphTypeface glyphTypeface;

            // Glyph indices and advance widths come from the glyph typeface, so rendering cannot
            // go on without one.
            if (!TypeFace.TryGetGlyphTypeface(out glyphTypeface))
            {
                throw new InvalidOperationException("No glyphtypeface found");
            }

            // Text is read once here, so the loop does not fetch the dependency property again on
            // each pass.
            string text = Text;

            for (int i = 0; i < text.Length; ++i)
            {
                var c = text[i];

                // The glyph's baseline origin sits on the circle itself, so glyphs extend outward
                // from the radius.
                var point = GetPolar(origin, Radius, angle_degrees * DegreesToRadian);
                // WPF rotation angles are clockwise, so angle plus 90 turns the glyph's baseline
                // to run along the circle in the direction of rising angles, with its top facing
                // away from the centre. At angle 0 the glyph sits right of the centre and reads
                // downward.
                var transform = new RotateTransform(angle_degrees + 90, point.X, point.Y);
                // Each pushed rotation is popped after its glyph is drawn; without the Pop, the
                // rotations would stack up from one character to the next.
                drawingContext.PushTransform(transform);

                ushort[] glyphIndexes = new ushort[1];
                double[] advanceWidths = new double[1];

                // A character the font has no glyph for gets glyph 0, the font's missing-glyph box.
                glyphTypeface.CharacterToGlyphMap.TryGetValue(c, out glyphIndexes[0]);
                // Advance widths are fractions of the em, so multiplying by the font size gives
                // the width in drawing units: 0.6 at size 30 gives 18.
                advanceWidths[0] = glyphTypeface.AdvanceWidths[glyphIndexes[0]] * font_size;
                // A one-glyph, left-to-right run (bidi level 0) whose baseline origin is the
                // rotated point. The extra arrays are left null because a single glyph needs no
                // offsets or cluster map.
                GlyphRun gr = new GlyphRun(glyphTypeface, 0, false, font_size, glyphIndexes, point, advanceWidths, null, null, null, null, null, null);

                drawingContext.DrawGlyphRun(Foreground, gr);

                drawingContext.Pop();

                // With diameter 200 and an advance of 18, this adds 18·360/628.3 ≈ 10.3 degrees,
                // plus the fixed InterChar angle, before the next character.
                angle_degrees += GetSemicercleAngle(diameter, advanceWidths[0]) + semicircle_char_sep_angle;
            }
        }
    }
}
