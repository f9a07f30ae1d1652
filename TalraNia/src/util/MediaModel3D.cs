/*
 * Loads the resource's 3-D model, lights it, and renders it in an off-screen 512-square Viewport3D
 * whose camera is pulled back until the model's bounding sphere fits the view. That viewport
 * becomes a VisualBrush painting a rectangle. Load builds this GeometryDrawing and reports a fixed
 * square SizeMedia. Redraw later sizes the rectangle to RectMedia, so it has no effect before Load
 * succeeds.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace TalraNia.util
{
    /// <summary>
    /// Shows a 3-D model file of the resource in a viewport whose camera frames the whole model,
    /// placed in the frame by Stretch.
    /// </summary>
    public class MediaModel3D : MediaBase
    {
        const double VIEW_SIZE = 512;

        protected GeometryDrawing RDrawing;

        public override Drawing Drawing
        {
            get { return this.RDrawing; }
        }

        public override void Load()
        {
            if (this.IsLoaded)
                return;

            Model3D model = this.ResourceMedia.LoadSource(ResourceCollection.FILE_MEDIA_TYPE.MODEL3D) as Model3D;
            if (model == null)
            {
                // A missing source, or one that is not a Model3D, goes to the parent's error
                // handler, and base.Load is not reached.
                this.ResourceMedia.Parent.ManageMemLoadingError(this.ResourceMedia);
                return;
            }

            // The camera looks down -Z at the model's centre, far enough for its bounding sphere
            // to fill the 45-degree view.
            Rect3D b = model.Bounds;
            Point3D center = new Point3D(b.X + b.SizeX / 2, b.Y + b.SizeY / 2, b.Z + b.SizeZ / 2);
            // Half the box diagonal is the sphere radius, and with a 45-degree view the camera
            // sits radius / sin(22.5°) away, about 2.61 radii: a 2×2×2 box gives radius 1.73 and
            // distance 4.53. The 1e-6 floor keeps a zero-size model from putting the camera on its
            // centre.
            double radius = Math.Max(new Vector3D(b.SizeX, b.SizeY, b.SizeZ).Length / 2, 1e-6);
            Viewport3D view = new Viewport3D
            {
                Width = VIEW_SIZE,
                Height = VIEW_SIZE,
                Camera = new PerspectiveCamera(center + new Vector3D(0, 0, radius / Math.Sin(Math.PI / 8)),
                    new Vector3D(0, 0, -1), new Vector3D(0, 1, 0), 45)
            };
            Model3DGroup scene = new Model3DGroup();
            scene.Children.Add(new AmbientLight(Color.FromRgb(96, 96, 96)));
            scene.Children.Add(new DirectionalLight(Colors.White, new Vector3D(-1, -1, -2)));
            scene.Children.Add(model);
            view.Children.Add(new ModelVisual3D { Content = scene });
            // The viewport belongs to no window, so it is laid out here to give the brush its
            // 512-square size.
            view.Measure(new Size(VIEW_SIZE, VIEW_SIZE));
            view.Arrange(new Rect(0, 0, VIEW_SIZE, VIEW_SIZE));

            this.RDrawing = new GeometryDrawing
            {
                Geometry = new RectangleGeometry(),
                Brush = new VisualBrush(view)
            };
            this.SizeMedia = new Size(VIEW_SIZE, VIEW_SIZE);

            base.Load();
        }

        public override void Redraw()
        {
            base.Redraw();

            if (this.RDrawing == null) return;

            (this.RDrawing.Geometry as RectangleGeometry).Rect = this.RectMedia;
        }

        public override void Dispose()
        {
            this.RDrawing = null;
            base.Dispose();
        }
    }
}
