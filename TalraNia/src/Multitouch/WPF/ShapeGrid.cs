/*
 * Draws a grid of Cols by Rows cells as a WPF shape. DefiningGeometry builds the grid as one open,
 * unfilled PathFigure in which each grid line is a stroked LineSegment preceded by an unstroked
 * move to its start point, so separate lines share a single figure. Changing Cols or Rows sets
 * invalidateGeometry and calls InvalidateVisual, a size change only sets the flag, and a new
 * visual parent only calls InvalidateVisual. The getter rebuilds the figure on every read, stores
 * it in PathGeom and clears the flag.
 */
using System.Windows;
using System.Windows.Media;

namespace TalraNia.Multitouch.WPF
{
    public class ShapeGrid : System.Windows.Shapes.Shape  
    {
        /// <summary>
        /// Last calculated geometry
        /// </summary>
        private PathGeometry PathGeom;

        #region PUBLIC globals..

        #region DEPENDENCY PROPERTIES

        /// <summary>
        /// The default column count is 2; ColsChange runs after every change to the value.
        /// </summary>
        public static PropertyMetadata ColsPropertyMetadata = new PropertyMetadata(2, ColsChange);
        public static readonly DependencyProperty ColsProperty = DependencyProperty.Register("Cols", typeof(int), typeof(ShapeGrid), ColsPropertyMetadata);
        /// <summary>
        /// Casts the changed object to ShapeGrid, marks the geometry stale and asks for a new
        /// render so the line count follows the new value.
        /// </summary>
        static void ColsChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ShapeGrid sender = (ShapeGrid)d;
            sender.invalidateGeometry = true;
            sender.InvalidateVisual();
        }

        public int Cols
        {
            get { return (int)GetValue(ShapeGrid.ColsProperty); }
            set { SetValue(ShapeGrid.ColsProperty, value); }
        }


        /// <summary>
        /// The default row count is 2; RowsChange handles changes the same way ColsChange does.
        /// </summary>
        public static PropertyMetadata RowsPropertyMetadata = new PropertyMetadata(2, RowsChange); 
        public static readonly DependencyProperty RowsProperty = DependencyProperty.Register("Rows", typeof(int), typeof(ShapeGrid), RowsPropertyMetadata);
        static void RowsChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ShapeGrid sender = (ShapeGrid)d;
            sender.invalidateGeometry = true;
            sender.InvalidateVisual();
        }

        public int Rows
        {
            get { return (int)GetValue(ShapeGrid.RowsProperty); }
            set { SetValue(ShapeGrid.RowsProperty, value); }
        }



        #endregion

        #endregion PUBLIC globals..

        #region INTERNAL globals..

        // We need to know whether to recalculate... 
        private bool invalidateGeometry = true; //always do the first one..
        #endregion INTERNAL globals..


        #region CONSTRUCTOR

        public ShapeGrid()
        {


            // A change in layout size moves every line, so the geometry is marked stale whenever
            // the size changes.
            this.SizeChanged += new SizeChangedEventHandler(ShapeGrid_SizeChanged);
        }

        #endregion

        void ShapeGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.invalidateGeometry = true;
            
        }

        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);

            // We must redraw if our parent ever changes..
            this.InvalidateVisual();


        }


        // draw the grid lines as a single path figure..
        protected override Geometry DefiningGeometry
        {
            get
            {
                // Half the pen width is used as an inset so the outer lines are not cut off at the
                // edges. For example, Width 100 and StrokeThickness 2 give an inset of 1 and
                // newWidth 99.
                double strokeThickness = this.StrokeThickness / 2;
                // Without an explicit Width or Height the size given by layout is used.
                double newWidth = (double.IsNaN(Width) ? ActualWidth : Width) - strokeThickness;
                double newHeight = (double.IsNaN(Height) ? ActualHeight : Height) - strokeThickness;


                // no points? no geometry....
                if (newWidth <= 0 || newHeight <= 0) return new PathGeometry();

                // Cell size is the inset span divided by the count. With newWidth 99, an inset of
                // 1 and Cols 2, each cell is (99 - 1) / 2 = 49 wide, so the vertical lines fall at
                // x = 1, 50 and 99.
                Size segmentSize = new Size((newWidth - strokeThickness) / Cols, (newHeight - strokeThickness) / Rows);
                PathFigure figure = new PathFigure
                {
                    StartPoint = new Point(0, 0), 
                    IsClosed = false, 
                    IsFilled = false
                };


                // The loop runs from 0 to Cols inclusive, so it draws Cols + 1 vertical lines, the
                // two borders included.
                for (int i = 0; i <= Cols; i++)
                {
                    double xTrans = (i * segmentSize.Width) + strokeThickness;
                    // isStroked is false, so this segment is a pen-up move to the top of the line;
                    // without it a diagonal would join the end of one line to the start of the
                    // next.
                    figure.Segments.Add(new LineSegment(new Point(xTrans, strokeThickness), false) { IsSmoothJoin = false });
                    figure.Segments.Add(new LineSegment(new Point(xTrans, newHeight), true) { IsSmoothJoin = false });
                }

                // Horizontal lines are built the same way: Rows + 1 pen-up moves to the left edge,
                // each followed by a stroked line to the right edge.
                for (int i = 0; i <= Rows; i++)
                {
                    double yTrans = (i * segmentSize.Height) + strokeThickness;
                    figure.Segments.Add(new LineSegment(new Point(strokeThickness, yTrans), false) { IsSmoothJoin = false });
                    figure.Segments.Add(new LineSegment(new Point(newWidth, yTrans), true) { IsSmoothJoin = false });
                }

                // The figure is cached in PathGeom and the stale flag is cleared after each
                // rebuild.
                this.PathGeom = new PathGeometry { Figures = { figure } };
                this.invalidateGeometry = false;

                return this.PathGeom;

                


            }
        }


    }
}
