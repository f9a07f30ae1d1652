/*
 * Draws a ring slice: the area between two circles centred in the element, bounded by a start
 * angle and an end angle given in degrees. Each of the four dependency properties invalidates the
 * visual when it changes, as does a change of visual parent. On the next render the geometry is
 * rebuilt from the current size and property values. The outer radius defaults to fitting the
 * element. With the default inner radius of 0, the inner edge collapses to the centre and the
 * shape is a pie wedge.
 */
using System;
using System.Linq;
using System.Windows.Shapes;
using System.Windows;
using System.Windows.Media;

namespace TalraNia.Multitouch.WPF
{
    public class Sector : Shape
    {
        /// <summary>
        /// The default end of 90 with the default start of 0 makes an unconfigured Sector a quarter
        /// wedge.
        /// </summary>
        public static PropertyMetadata AngleEndPropertyMetadata = new PropertyMetadata(90d, AngleEndChange);
        /// <summary>
        /// Specifies the Angle of the Sector where it ends.
        /// </summary>
        public static readonly DependencyProperty AngleEndProperty = DependencyProperty.Register(
                                    "AngleEnd",
                                    typeof(double),
                                    typeof(Sector),
                                    AngleEndPropertyMetadata
        );
        // Simple .NET property
        public double AngleEnd
        {
            get { return (double)GetValue(AngleEndProperty); }
            set { SetValue(AngleEndProperty, value); }
        }
        /// <summary>
        /// Each change callback only calls InvalidateVisual, so DefiningGeometry is evaluated again
        /// on the next render rather than cached.
        /// </summary>
        static void AngleEndChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Sector s = (Sector)d;
            s.InvalidateVisual();
        }

        public static PropertyMetadata AngleStartPropertyMetadata = new PropertyMetadata(0d, AngleStartChange);
        /// <summary>
        /// Specifies the Angle of the Sector where it starts.
        /// </summary>
        public static readonly DependencyProperty AngleStartProperty = DependencyProperty.Register(
                                    "AngleStart",
                                    typeof(double),
                                    typeof(Sector),
                                    AngleStartPropertyMetadata
        );
        // Simple .NET property
        public double AngleStart
        {
            get { return (double)GetValue(AngleStartProperty); }
            set { SetValue(AngleStartProperty, value); }
        }
        static void AngleStartChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Sector s = (Sector)d;
            s.InvalidateVisual();
        }

        public static PropertyMetadata RadiusInternPropertyMetadata = new PropertyMetadata(0d, RadiusInternChange);
        /// <summary>
        /// Specifies the Radius of the inner part of the Sector.
        /// </summary>
        public static readonly DependencyProperty RadiusInternProperty = DependencyProperty.Register(
                                    "RadiusIntern",
                                    typeof(double),
                                    typeof(Sector),
                                    RadiusInternPropertyMetadata
        );
        // Simple .NET property
        public double RadiusIntern 
        {
            get { return (double)GetValue(RadiusInternProperty); }
            set { SetValue(RadiusInternProperty, value); }
        }
        static void RadiusInternChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Sector s = (Sector)d;
            s.InvalidateVisual();
        }

        /// <summary>
        /// NaN is the default and means "not set". DefiningGeometry then sizes the outer edge from
        /// ActualWidth and ActualHeight.
        /// </summary>
        public static PropertyMetadata RadiusExternPropertyMetadata = new PropertyMetadata(double.NaN, RadiusExternChange);
        /// <summary>
        /// Specifies the Radius of the extern part of the Sector.
        /// </summary>
        public static readonly DependencyProperty RadiusExternProperty = DependencyProperty.Register(
                                    "RadiusExtern",
                                    typeof(double),
                                    typeof(Sector),
                                    RadiusExternPropertyMetadata
        );
        // Simple .NET property
        public double RadiusExtern
        {
            get { return (double)GetValue(RadiusExternProperty); }
            set { SetValue(RadiusExternProperty, value); }
        }
        static void RadiusExternChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Sector s = (Sector)d;
            s.InvalidateVisual();
        }

        const double DegreesToRadian = Math.PI / 180.0;
        const double RadianToDegrees = 180.0 / Math.PI;

        /// <summary>
        /// Point is a struct, so Offset moves only this local copy and the caller's centre is
        /// unchanged. Angle 0 points right, and positive angles turn clockwise on screen because
        /// WPF's y axis points down.
        /// </summary>
        static Point GetPolar(Point origin, double length, double angle_radians)
        {
            origin.Offset(Math.Cos(angle_radians) * length, Math.Sin(angle_radians) * length);
            return origin;
        }

        /// <summary>
        /// Re-rendering here lets the geometry pick up the size the element gets in its new parent.
        /// </summary>
        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);
            this.InvalidateVisual();
        }

        protected override System.Windows.Media.Geometry DefiningGeometry
        {
            get
            {
                double width = this.ActualWidth, height = this.ActualHeight,
                    angle_degrees = this.AngleEnd - this.AngleStart;

                // A zero span draws nothing. Only exact equality is tested here, not a tiny or
                // negative span.
                if (angle_degrees == 0d)
                {
                    return System.Windows.Media.Geometry.Empty;
                }

                double radius_extern;

                // Example: on a 200 by 100 element with RadiusExtern unset, the radius is
                // min(200,100)*0.5 = 50, so the arc touches the shorter sides. Negative values are
                // clamped to 0 rather than rejected.
                if (Double.IsNaN(this.RadiusExtern))
                    radius_extern = Math.Min(width, height) * 0.5d;
                else if (this.RadiusExtern < 0d)
                    radius_extern = 0d;
                else
                    radius_extern = this.RadiusExtern;

                double radius_intern = this.RadiusIntern;
                if (radius_intern < 0d)
                {
                    radius_intern = 0d;
                }

                double angle_start = this.AngleStart * DegreesToRadian,
                    angle_end = this.AngleEnd * DegreesToRadian;

                // Example: centre (100,50), radius 50, AngleStart 0, AngleEnd 90. Then p1 =
                // (100,100) straight down, p2 = (150,50) to the right, and p3 = p4 = (100,50) when
                // the inner radius is 0.
                Point center = new Point(width * 0.5d, height * 0.5d);

                Point p1 = GetPolar(center, radius_extern, angle_end);
                Point p2 = GetPolar(center, radius_extern, angle_start);
                Point p3 = GetPolar(center, radius_intern, angle_start);
                Point p4 = GetPolar(center, radius_intern, angle_end);

                // The outline runs from the outer end point to the outer start point, in to the
                // inner start point, and round to the inner end point. IsClosed then adds the
                // closing edge back out to p1.
                PathFigure pf = new PathFigure
                {
                    StartPoint = p1,
                    IsClosed = true,
                    IsFilled = true
                };

                // With the default Counterclockwise sweep, the outer arc runs on screen from the
                // end angle back to the start angle.
                var arcSegement1 = new ArcSegment
                {
                    Size = new Size(radius_extern, radius_extern),
                    Point = p2,
                    IsLargeArc = angle_degrees > 180d
                };
                var lineSegment = new LineSegment
                {
                    Point = p3
                };
                // The inner arc runs the other way, clockwise from start to end, so the two arcs
                // and the straight edges form one outline. IsLargeArc picks the longer arc once
                // the span passes 180 degrees.
                var arcSegement2 = new ArcSegment
                {
                    Size = new Size(radius_intern, radius_intern),
                    Point = p4,
                    SweepDirection = SweepDirection.Clockwise,
                    IsLargeArc = angle_degrees > 180d
                };

                var psc = new PathSegmentCollection();
                psc.Add(arcSegement1);
                psc.Add(lineSegment);
                psc.Add(arcSegement2);
                pf.Segments = psc;

                var figs = new PathFigureCollection();
                figs.Add(pf);
                return new PathGeometry
                {
                    Figures = figs
                };
            }
        }
    }
}
