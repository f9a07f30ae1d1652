/*
 * Abstract base for displayable media items. Static factories pick a concrete subclass from a
 * resource's file type, or return a web item for a non-file URI. The base keeps the loaded flag,
 * the stretch mode and the media's natural size, SizeMedia. From those and the size of the parent
 * MediaShow it computes RectMedia, the target rectangle. Subclasses supply Drawing and override
 * Redraw, Load and Dispose. Load sets IsLoaded, redraws and then raises OnLoadingComplete, so a
 * subclass that builds its drawing before calling base.Load gets its first draw from this call.
 */
using System;
using System.Windows.Threading;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Media;

namespace TalraNia.util
{
    public abstract class MediaBase : IDisposable
    {
        /// <summary>
        /// Returns null for a null resource, and also for a file type outside the six handled
        /// kinds, because mb then stays null.
        /// </summary>
        public static MediaBase CreateFromResource(Resource res)
        {
            if (res == null)
                return null;

            // The media type is taken from the resource's SourceWork local path, so SourceWork
            // must be set.
            string fn = res.SourceWork.LocalPath;
            ResourceCollection.FILE_MEDIA_TYPE fm = ResourceCollection.GetFileMediaType(fn);
            MediaBase mb = null;
            switch (fm)
            {
                case ResourceCollection.FILE_MEDIA_TYPE.DIRECTORY: mb = new MediaAni() { ResourceMedia = res }; break;
                case ResourceCollection.FILE_MEDIA_TYPE.IMAGE:     mb = new MediaImage() { ResourceMedia = res }; break;
                case ResourceCollection.FILE_MEDIA_TYPE.VIDEO:     mb = new MediaVideo() { ResourceMedia = res }; break;
                case ResourceCollection.FILE_MEDIA_TYPE.SWF:       mb = new MediaSwf() { ResourceMedia = res }; break;
                case ResourceCollection.FILE_MEDIA_TYPE.XAML:      mb = new MediaXAML() { ResourceMedia = res }; break;
                case ResourceCollection.FILE_MEDIA_TYPE.MODEL3D:   mb = new MediaModel3D() { ResourceMedia = res }; break;
            }
            return mb;

        }

        /// <summary>
        /// A file URI is wrapped in a Resource whose SourceWork is the same URI and goes through
        /// CreateFromResource, so the result can be null. Every other URI gets a MediaWeb with an
        /// 800×600 web size.
        /// </summary>
        public static MediaBase CreateFromUri(Uri uri)
        {
            if (uri.IsFile)
            {
                Resource res = new Resource(uri) { SourceWork = uri };
                return CreateFromResource(res);
            }
            else
            {
                return new MediaWeb() { Uri = uri, WebSize = new Size(800, 600) };
            }
        }

        public virtual MediaShow Parent { get; set; }

        public virtual event Action OnLoadingComplete;
        public virtual event Action OnShowComplete;

        public enum STRETCH
        {
            [System.ComponentModel.Description("None")]
            NONE,
            [System.ComponentModel.Description("Fill")]
            FILL, 
            [System.ComponentModel.Description("No border")]
            NO_BORDER, 
            [System.ComponentModel.Description("Border")]
            BORDER}

        /// <summary>
        /// Defaults to FILL; assigning the current value again skips the redraw.
        /// </summary>
        private STRETCH _Stretch = STRETCH.FILL;
        public STRETCH Stretch
        {
            get { return _Stretch; }
            set 
            {
                if (_Stretch == value) return;
                _Stretch = value;
                Redraw();
            }
        }

        public virtual System.Windows.Media.Drawing Drawing { get; protected set; }

        public virtual Uri Uri { get; set; }

        public virtual Resource ResourceMedia { get; set; }

        public virtual bool InPlay { get; set; }

        public virtual void Stop()
        {
        }

        public virtual bool IsLoaded { get; set; }

        /// <summary>
        /// Returns Size.Empty without a parent. An explicit Width and Height are used only when
        /// both are set; otherwise the laid-out ActualWidth and ActualHeight are used.
        /// </summary>
        public virtual System.Windows.Size Size
        {
            get
            {
                if (Parent == null)
                    return Size.Empty;
                if (!double.IsNaN(Parent.Width) && !double.IsNaN(Parent.Height))
                    return new Size(Parent.Width, Parent.Height);
                else
                    return new Size(Parent.ActualWidth, Parent.ActualHeight);
            }
        }

        public Size SizeMedia { get; set; }

        /// <summary>
        /// Gives the rectangle, in the parent's coordinates, where the media is drawn, based on
        /// Size, SizeMedia and Stretch.
        /// </summary>
        protected virtual System.Windows.Rect RectMedia
        {
            get
            {
                Rect rect = new Rect(Size);

                switch (Stretch)
                {
                    // The media is centred at its natural size, so the offset turns negative when
                    // the media is larger: a 400×300 box with 800×600 media gives an origin of
                    // (-200,-150).
                    case STRETCH.NONE:
                        {
                            rect = new Rect(new Point((Size.Width - SizeMedia.Width) / 2, (Size.Height - SizeMedia.Height) / 2), SizeMedia);
                            break;
                        }
                    case STRETCH.FILL:
                        {
                            rect = new Rect(Size);
                            break;
                        }
                    case STRETCH.NO_BORDER:
                    // BORDER fits the whole media inside the box and leaves bars; NO_BORDER covers
                    // the box and lets the overflow spill past its edges.
                    case STRETCH.BORDER:
                        {
                            bool first_scale = true;
                            Size s = Size.Empty;

                            if (Stretch == STRETCH.BORDER)
                            {
                                // This compares aspect ratios; true means the media is relatively
                                // wider than the box. For a 400×300 box and 800×400 media, BORDER
                                // scales to the width, giving 400×200 at (0,50). NO_BORDER scales
                                // to the height, giving 600×300 at (-100,0).
                                if (Size.Width / Size.Height < SizeMedia.Width / SizeMedia.Height)
                                    first_scale = true;
                                else
                                    first_scale = false;
                            }
                            else
                            {
                                if (Size.Width / Size.Height < SizeMedia.Width / SizeMedia.Height)
                                    first_scale = false;
                                else
                                    first_scale = true;
                            }


                            // first_scale matches the box width and scales the height
                            // proportionally; otherwise the box height is matched.
                            if (first_scale)
                                s = new Size(Size.Width, Size.Width / SizeMedia.Width * SizeMedia.Height);
                            else
                                s = new Size(Size.Height / SizeMedia.Height * SizeMedia.Width, Size.Height);

                            rect = new Rect(new Point((Size.Width - s.Width) / 2, (Size.Height - s.Height) / 2), s);
                            break;
                        }
                }
                return rect;
            }
        }

        /// <summary>
        /// Subclasses set up their drawing before calling this, because Redraw runs here before
        /// listeners are notified.
        /// </summary>
        public virtual void Load()
        {
            IsLoaded = true;
            Redraw();
            if (OnLoadingComplete != null) OnLoadingComplete();
        }

        /// <summary>
        /// Delegates to the parent's Redraw, so Parent must be set.
        /// </summary>
        public virtual void Reload()
        {
            Parent.Redraw();
        }

        /// <summary>
        /// Only clears the loaded flag; subclasses release their own drawing resources.
        /// </summary>
        public virtual void Dispose()
        {
            IsLoaded = false;
        }

        public virtual void Redraw()
        {
        }
    }
}
