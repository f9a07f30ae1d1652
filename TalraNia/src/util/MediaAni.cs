/*
 * Load takes the folder's frames from the resource once, shows frame 0 in an ImageDrawing and
 * builds a DispatcherTimer at FrameRate. InPlay starts and stops that timer, and each tick moves
 * on one frame. Redraw fits the drawing to RectMedia, and Dispose detaches the timer. FrameRate
 * and InPlay only reach the timer after Load; before that they just store their value.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace TalraNia.util
{
    /// <summary>
    /// Plays the pictures of a folder resource (jpg and png, in name order) as an animation of
    /// FrameRate frames a second while InPlay. After the last frame it stops there and raises
    /// OnShowComplete.
    /// </summary>
    public class MediaAni : MediaBase
    {
        protected ImageDrawing RDrawing;
        protected BitmapSource[] Frames;
        private DispatcherTimer Timer;
        private int Frame;

        public override event Action OnShowComplete;

        public override Drawing Drawing
        {
            get { return this.RDrawing; }
        }

        private int _FrameRate = 30;
        public int FrameRate
        {
            get { return _FrameRate; }
            set
            {
                _FrameRate = value;
                // At the default 30 the interval is 1/30 s, about 33.3 ms. Without a timer the
                // rate is kept, and Load reads it.
                if (this.Timer != null) this.Timer.Interval = TimeSpan.FromSeconds(1.0 / value);
            }
        }

        public override bool InPlay
        {
            get { return base.InPlay; }
            set
            {
                base.InPlay = value;
                // Load never starts the timer, so InPlay set to true before Load does not begin
                // playback; it must be set again after Load.
                if (this.Timer == null) return;
                if (value) this.Timer.Start();
                else this.Timer.Stop();
            }
        }

        /// <summary>
        /// Pauses on the first frame.
        /// </summary>
        public override void Stop()
        {
            this.InPlay = false;
            this.ShowFrame(0);
        }

        public override void Load()
        {
            if (this.IsLoaded)
                return;

            // A result that is not a BitmapSource array becomes null. It is reported to the
            // resource's parent, and the method returns before base.Load.
            this.Frames = this.ResourceMedia.LoadSource(ResourceCollection.FILE_MEDIA_TYPE.DIRECTORY) as BitmapSource[];
            if (this.Frames == null)
            {
                this.ResourceMedia.Parent.ManageMemLoadingError(this.ResourceMedia);
                return;
            }

            this.RDrawing = new ImageDrawing();
            // The drawing must exist before ShowFrame, which skips the image when RDrawing is
            // null.
            this.ShowFrame(0);
            this.SizeMedia = this.ResourceMedia.OriginalSize;
            this.Timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1.0 / this.FrameRate) };
            this.Timer.Tick += Timer_Tick;

            base.Load();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // With 10 frames, a tick at Frame 8 shows frame 9. The next tick turns InPlay off,
            // which stops the timer, and raises OnShowComplete, leaving frame 9 on screen.
            if (this.Frame + 1 < this.Frames.Length)
            {
                this.ShowFrame(this.Frame + 1);
                return;
            }
            this.InPlay = false;
            if (this.OnShowComplete != null)
                this.OnShowComplete();
        }

        private void ShowFrame(int index)
        {
            this.Frame = index;
            if (this.RDrawing != null) this.RDrawing.ImageSource = this.Frames[index];
        }

        public override void Redraw()
        {
            base.Redraw();

            if (this.RDrawing == null) return;

            this.RDrawing.Rect = this.RectMedia;
        }

        public override void Dispose()
        {
            if (this.Timer != null)
            {
                // Stopping and unhooking first keeps a pending tick from reading the Frames array
                // cleared below.
                this.Timer.Stop();
                this.Timer.Tick -= Timer_Tick;
                this.Timer = null;
            }
            this.RDrawing = null;
            this.Frames = null;
            base.Dispose();
        }
    }
}
