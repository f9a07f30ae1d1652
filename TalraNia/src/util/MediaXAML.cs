/*
 * Shows a loaded XAML resource as a drawing. Load asks the resource to load its XAML
 * synchronously, then builds a GeometryDrawing whose brush is a VisualBrush of the parsed visual,
 * sets a default size of 100 by 100, runs the base loading and raises OnShowComplete. Redraw fits
 * the drawing's rectangle to RectMedia. Reload and Dispose run their drawing changes on the
 * parent's dispatcher.
 */
#region USING_DIRECTIVES

using System;
using System.Windows;
using System.Windows.Media;

#endregion USING_DIRECTIVES

namespace TalraNia.util
{
    /// <summary>
    /// Utilty Class to handle and show a XAML file
    /// </summary>
    public class MediaXAML : MediaBase
    {
        #region FIELDS

        /// <summary>
        /// The Geometry Drawing Asociated
        /// </summary>
        protected GeometryDrawing RDrawing;

        /// <summary>
        /// Raised at the end of a load that did not fail.
        /// </summary>
        public override event Action OnShowComplete;

        /// <summary>
        /// XAML Drawing instance
        /// </summary>
        public override Drawing Drawing
        {
            get { return this.RDrawing; }
        }

        #endregion FIELDS

        #region METHODS

        public override void Load()
        {
            // A second Load on an already loaded media does nothing.
            if (this.IsLoaded)
                return;

            // A null result from LoadSource counts as a failed load. The handler is then called
            // directly instead of waiting for the resource's event.
            bool error = this.ResourceMedia.LoadSource(ResourceCollection.FILE_MEDIA_TYPE.XAML) == null;

            this.ResourceMedia_OnLoadSource(this.ResourceMedia, error);
        }

        /// <summary>
        /// On Source XAML Load, create the drawing
        /// </summary>
        /// <param name="res">The Resource</param>
        /// <param name="error">Load with errors?</param>
        private void ResourceMedia_OnLoadSource(Resource res, bool error)
        {
            // Detaching the handler stops it from running again through OnLoadSource; detaching a
            // handler that is not attached has no effect.
            this.ResourceMedia.OnLoadSource -= this.ResourceMedia_OnLoadSource;

            if (error)
            {
                // On failure the owning collection handles the error and the method stops, so
                // RDrawing stays unset and OnShowComplete is not raised.
                this.ResourceMedia.Parent.ManageMemLoadingError(res);
                return;
            }

            try
            {
                // The rectangle starts empty and gets its bounds in Redraw. If building the
                // drawing throws, the error is only logged and the rest of the load still runs.
                this.RDrawing = new GeometryDrawing
                {
                    Geometry = new RectangleGeometry(),
                    Brush = new VisualBrush(this.ResourceMedia.ResourceData as Visual)
                };
            }
            catch (Exception)
            {
                Console.WriteLine("ERROR:MediaXAML:ResourceMedia_OnLoadSource:Loading");
            }

            //Medida por defecto
            this.SizeMedia = new Size(100, 100);

            base.Load();

            if (this.OnShowComplete != null)
                this.OnShowComplete();
        }

        public override void Reload()
        {
            // Reload does nothing unless the resource data is a Visual.
            Visual visualData = this.ResourceMedia.ResourceData as Visual;
            if (visualData == null)
                return;

            // BeginInvoke only queues the work, so Reload returns before the drawing has been
            // replaced.
            this.Parent.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.RDrawing = new GeometryDrawing
                    {
                        Geometry = new RectangleGeometry(),
                        Brush = new VisualBrush(this.ResourceMedia.ResourceData as Visual)
                    };

                    base.Reload();
                }));
        }

        public override void Redraw()
        {
            base.Redraw();

            // Until a load has succeeded there is no drawing to resize.
            if (RDrawing == null) return;

            (RDrawing.Geometry as RectangleGeometry).Rect = this.RectMedia;
        }

        public override void Dispose()
        {
            if (this.RDrawing == null)
                return;

            // Clears the brush and geometry before dropping the drawing, then runs the base
            // cleanup.
            Action dispose = () =>
                {
                    this.RDrawing.Brush = null;
                    this.RDrawing.Geometry = null;
                    this.RDrawing = null;

                    base.Dispose();
                };

            if (this.Parent == null)
            {
                dispose();
            }
            else
            {
                // Invoke blocks until dispose has run on the parent's dispatcher, so the drawing
                // is gone when Dispose returns.
                this.Parent.Dispatcher.Invoke(dispose);
            }
        }

        #endregion METHODS
    }
}
