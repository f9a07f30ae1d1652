/*
 * Load gets an image source from the resource once and wraps it in an ImageDrawing. Redraw fits
 * that drawing to RectMedia. Reload swaps in the resource's current data on the parent's
 * dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace TalraNia.util
{
    /// <summary>
    /// Shows an image file of the resource, placed in the frame by Stretch.
    /// </summary>
    public class MediaImage : MediaBase
    {
        protected ImageDrawing RDrawing;

        public override Drawing Drawing
        {
            get { return this.RDrawing; }
        }

        public override void Load()
        {
            if (this.IsLoaded)
                return;

            ImageSource source;
            try
            {
                source = this.ResourceMedia.LoadSource(ResourceCollection.FILE_MEDIA_TYPE.IMAGE) as ImageSource;
            }
            catch (OutOfMemoryException)
            {
                // Running out of memory while loading counts as no image. It goes to
                // ManageMemLoadingError, and the media stays unloaded.
                source = null;
            }
            if (source == null)
            {
                this.ResourceMedia.Parent.ManageMemLoadingError(this.ResourceMedia);
                return;
            }

            this.RDrawing = new ImageDrawing { ImageSource = source };
            this.SizeMedia = this.ResourceMedia.OriginalSize;

            base.Load();
        }

        /// <summary>
        /// Takes the resource's current bitmap, which the memory manager may have loaded again at
        /// another resolution.
        /// </summary>
        public override void Reload()
        {
            // Reload does nothing before Load or after Dispose, since RDrawing is null then, or
            // when the resource data is not an image.
            ImageSource source = this.ResourceMedia.ResourceData as ImageSource;
            if (source == null || this.RDrawing == null)
                return;

            // The swap and base.Reload are posted to the parent's dispatcher and run later on its
            // thread, so Reload returns before the new image is shown.
            this.Parent.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.RDrawing.ImageSource = source;
                    base.Reload();
                }));
        }

        public override void Redraw()
        {
            base.Redraw();

            if (this.RDrawing == null) return;

            this.RDrawing.Rect = this.RectMedia;
        }

        public override void Dispose()
        {
            this.RDrawing = null;
            base.Dispose();
        }
    }
}
