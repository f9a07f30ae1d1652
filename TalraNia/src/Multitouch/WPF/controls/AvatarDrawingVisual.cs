/*
 * Presents a WPF DrawingVisual as a 2D avatar. Static factories render an image, video or
 * rectangle Drawing into a new DrawingVisual and can add it to a FrameworkDrawingHost. Setting a
 * position applies a reused MatrixTransform that first shifts the visual back by half its size, so
 * the position's location refers to the center. Reading a position copies that transform, or falls
 * back to the center of the drawn bounds. Hit tests rely on the manager's last point hit or on
 * comparing filled geometries in VisualRoot space.
 */
using System;

using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Media.Media3D;

using TalraNia.Multitouch.core;

using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace TalraNia.Multitouch.WPF.controls
{
    public class AvatarDrawingVisual : AvatarBase
    {
        /// <summary>
        /// One instance reused for every position update and reassigned to the visual each time.
        /// </summary>
        MatrixTransform MatrixTransform;
        DrawingVisual _DrawingVisual;
        /// <summary>
        /// Nothing in this class assigns it, so Size always falls back to the drawn bounds.
        /// </summary>
        Size _Size = Size.Empty;

        public static AvatarDrawingVisual Create(Drawing d, Position position){ return Create(null,d,position); }
        /// <summary>
        /// Renders the Drawing once into a new DrawingVisual and closes the context before use.
        /// With a null host the visual is in no tree, and the caller must attach it.
        /// </summary>
        public static AvatarDrawingVisual Create(FrameworkDrawingHost host, Drawing d, Position position)
        {
            DrawingVisual ImageVisual = new DrawingVisual();

            using (DrawingContext ImageContext = ImageVisual.RenderOpen())
            {
                ImageContext.DrawDrawing(d);
            }

            AvatarDrawingVisual avatar = new AvatarDrawingVisual(ImageVisual) { Position=position };

            if (host != null)
                //Disegno il tutto all'interno del controllo host
                host.Children.Add(ImageVisual);

            return avatar;
        }

        public static ImageDrawing CreateDrawingImage(Uri uri)
        {
            BitmapImage src = new BitmapImage(uri);
            // The drawing rectangle matches the bitmap's own width and height.
            return new ImageDrawing(src, new Rect(0, 0, src.Width, src.Height));
        }

        public static ImageDrawing CreateDrawingImage(Uri uri, Rect bounds)
        {
            BitmapImage src=new BitmapImage(uri);
            return new ImageDrawing(src,bounds);
        }

        /// <summary>
        /// The rectangle is a fixed 300 by 250 whatever the video's size. The player is opened but
        /// not started, and the caller receives it to control playback.
        /// </summary>
        public static VideoDrawing CreateDrawingVideo(Uri uri, out MediaPlayer player)
        {
            player = new MediaPlayer();
            player.Open(uri);
            return new VideoDrawing() { Rect = new Rect(0, 0, 300, 250), Player = player };
        }

        public static VideoDrawing CreateDrawingVideo(Uri uri, bool repeat)
        {
            MediaPlayer Mediaplayer;
            VideoDrawing drawingVideo = CreateDrawingVideo(uri, out Mediaplayer);
            Mediaplayer.Play();

            if (repeat)
                Mediaplayer.MediaEnded += (object sender, EventArgs e) => { Mediaplayer.Position = TimeSpan.Zero; };
            
            return drawingVideo;
        }

        public static GeometryDrawing CreateDrawingRectangle(Rect rect)
        {
            // Blue fill with no outline.
            return new GeometryDrawing(){ Brush = Brushes.Blue, Pen=null, Geometry=new RectangleGeometry(rect)};
        }

        public DrawingVisual DrawingVisual
        {
            get
            {
                return _DrawingVisual;
            }
            set
            {
                // Replacing the visual clears IsLoad, and any non-null visual sets it again, so
                // assigning null leaves the avatar unloaded.
                if (_DrawingVisual != null)
                {
                    IsLoad=false;
                }
                _DrawingVisual = value;
                if (_DrawingVisual != null)
                {
                    IsLoad = true;
                }
            }
        }

        public AvatarDrawingVisual(DrawingVisual drawing)
        {
            // In design mode the constructor returns early and MatrixTransform stays null.
            if (IIUtilWPF.IsInDesignMode)
                return;

            this.DrawingVisual = drawing;
            MatrixTransform = new MatrixTransform();
        }

        protected override void OnSetPositionOfVisualElement(Position newPos)
        {
            // Runs synchronously on the visual's dispatcher thread.
            DrawingVisual.Dispatcher.Invoke((Action)(() =>
            {
                System.Windows.Media.Matrix m = newPos.Matrix;
                Size s = Size;
                // Shifts by half the size before the position matrix; for example, a 200 by 100
                // drawing is moved by (-100,-50), so its center lands on the position's location.
                m.TranslatePrepend(-s.Width / 2, -Size.Height/2);

                MatrixTransform.Matrix = m;
                DrawingVisual.Transform = MatrixTransform;
            }));
        }

        protected override void OnGetPositionOfVisualElement()
        {
            // An existing MatrixTransform is copied whole, including the half-size offset added
            // when the position was set.
            MatrixTransform matrixTransform = DrawingVisual.Transform as MatrixTransform;
            if (matrixTransform!=null)
            {
                _Position.Matrix=matrixTransform.Matrix;
                return;
            }

            Rect bounds = VisualTreeHelper.GetDescendantBounds(DrawingVisual);

            // With no matrix transform the location is the bounds' center, for example (60,45) for
            // bounds at (10,20) sized 100 by 50, with scale 1 and rotation 0.
            _Position.Location = new Point(bounds.Location.X + (bounds.Width / 2),
              bounds.Location.Y + (bounds.Height / 2));
            _Position.Scale = 1;
            _Position.Rotation = 0;
        }

        public override Size Size
        {
            get
            {
                if (_Size != Size.Empty)
                    return _Size;

                Rect bounds = VisualTreeHelper.GetDescendantBounds(DrawingVisual);
                return new Size(bounds.Width, bounds.Height);
            }
        }

        public override bool IsVisible
        {
            get
            {
                // Visibility is carried as opacity, so a hidden visual stays in the tree; any
                // opacity above zero counts as visible.
                return DrawingVisual.Opacity > 0;
            }
            set
            {
                DrawingVisual.Opacity = value ? 1 : 0;
                base.IsVisible = value;
            }
        }

        public override bool HitTest(System.Windows.Point point)
        {
            // The point is not read; the test passes only when the manager's last result is a
            // point hit whose element lies under DrawingVisual.
            if (!IsLoad  || !IsVisible) return false;
            CursorsManagerWPF host = this.Parent.Manager as CursorsManagerWPF;

            PointHitTestResult hitTest = host.LastHitTestResult as PointHitTestResult;

            if (hitTest != null && host.LastHitElement!=null && DrawingVisual.IsAncestorOf(host.LastHitElement))
                return true;

            return false;
        }

        /// <summary>
        /// The other avatar must be an AvatarDrawingVisual. Both geometries are compared in
        /// VisualRoot space, and the test returns true for overlap or containment either way.
        /// </summary>
        public override bool HitTest(AvatarBase avatar)
        {
            Geometry g = this.GetGeometry();
            Geometry h = (avatar as AvatarDrawingVisual).GetGeometry();

            IntersectionDetail i = g.FillContainsWithDetail(h);
            if ( (i == IntersectionDetail.Intersects ||
                 i == IntersectionDetail.FullyContains ||
                 i == IntersectionDetail.FullyInside) )
                return true;

            return false;
        }

        /// <summary>
        /// Without a DrawingVisual this returns Geometry.Empty. The root transform is attached only
        /// when TransformToVisual yields a Transform.
        /// </summary>
        private Geometry GetGeometry()
        {
            Visual root=(this.Parent.Manager as CursorsManagerWPF).VisualRoot;
            if (DrawingVisual != null)
            {
                Geometry geome;
                geome = IIUtilWPF.GetGeometry(DrawingVisual);

                if (root != null)
                {
                    GeneralTransform t = DrawingVisual.TransformToVisual(root);
                    geome.Transform = t as Transform;
                }
                return geome;
            }
            return  System.Windows.Media.Geometry.Empty;
        }

        /// <summary>
        /// The target must be an AvatarVisual. The mapping starts at this visual's parent, and
        /// identity is returned when the target has no element.
        /// </summary>
        public override System.Windows.Media.Matrix TransformFromThisParentToOther(AvatarBase to)
        {
            Visual vto = (to as AvatarVisual).VisualElement;
            if (vto == null)
                return System.Windows.Media.Matrix.Identity;

            Transform t = ((Visual)DrawingVisual.Parent).TransformToVisual(vto) as Transform;
            return t.Value;
        }
        /// <summary>
        /// Maps from the parent of the other avatar's element into this visual; identity is
        /// returned when that parent is missing.
        /// </summary>
        public override System.Windows.Media.Matrix TransformFromOtherParentToThis(AvatarBase from)
        {
            Visual vfrom = (from as AvatarVisual).VisualElement?.Parent as Visual;
            if (vfrom == null)
                return System.Windows.Media.Matrix.Identity;

            Transform t = vfrom.TransformToVisual(DrawingVisual) as Transform;
            return t.Value;
        }
        /// <summary>
        /// Maps this visual itself into the other avatar's element; identity is returned when that
        /// element is null.
        /// </summary>
        public override System.Windows.Media.Matrix TransformFromThisToOther(AvatarBase to)
        {
            Visual vto = (to as AvatarVisual).VisualElement;
            if (vto == null )
                return System.Windows.Media.Matrix.Identity;
            
            Transform t=DrawingVisual.TransformToVisual(vto) as Transform;            
            return t.Value;
        }
        /// <summary>
        /// Maps the other avatar's element into this visual; identity is returned when that element
        /// is null.
        /// </summary>
        public override System.Windows.Media.Matrix TransformFromOtherToThis(AvatarBase from)
        {
            Visual vfrom = (from as AvatarVisual).VisualElement;
            if (vfrom == null)
                return System.Windows.Media.Matrix.Identity;
            
            Transform t = vfrom.TransformToVisual(DrawingVisual) as Transform;            
            return t.Value;
        }
        /// <summary>
        /// Maps DrawingVisual into the manager's VisualRoot, or returns identity when no root is
        /// set.
        /// </summary>
        public override System.Windows.Media.Matrix TransformFromThisParentToRoot()
        {
            FrameworkElement root=(this.Parent.Manager as CursorsManagerWPF).VisualRoot;
            if (root==null)
                return System.Windows.Media.Matrix.Identity;

            Transform t = DrawingVisual.TransformToVisual(root) as Transform;
            return t.Value;


        }
        public override AvatarBase CloneMirror()
        {
            return base.CloneMirror();
        }

    }
}
