/*
 * Wraps a MediaPlayer for a video resource and shows it as a VideoDrawing sized to RectMedia. Load
 * only opens the player. Loading finishes asynchronously in the MediaOpened handler, which takes
 * the natural video size before calling base.Load. Speed and Volume are kept in fields, so values
 * set before Load reach the player when it is created. The MediaEnded handler clears the play
 * state and raises OnShowComplete.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace TalraNia.util
{
    /// <summary>
    /// Plays a video file of the resource through a MediaPlayer drawn as a VideoDrawing. InPlay
    /// plays or pauses it; its end raises OnShowComplete.
    /// </summary>
    public class MediaVideo : MediaBase
    {
        protected MediaPlayer Player;
        protected VideoDrawing RDrawing;

        public override event Action OnShowComplete;

        public override Drawing Drawing
        {
            get { return this.RDrawing; }
        }

        private double _Speed = 1;
        public double Speed
        {
            get { return _Speed; }
            set
            {
                _Speed = value;
                if (this.Player != null) this.Player.SpeedRatio = value;
            }
        }

        private double _Volume = 1;
        public double Volume
        {
            get { return _Volume; }
            set
            {
                _Volume = value;
                if (this.Player != null) this.Player.Volume = value;
            }
        }

        public override bool InPlay
        {
            get { return base.InPlay; }
            set
            {
                // The flag is stored even before a player exists, and Play or Pause is sent only
                // to an existing player.
                base.InPlay = value;
                if (this.Player == null) return;
                if (value) this.Player.Play();
                else this.Player.Pause();
            }
        }

        /// <summary>
        /// Rewinds to the start and pauses.
        /// </summary>
        public override void Stop()
        {
            // Sets the base flag directly so that the override does not also Pause, and
            // Player.Stop rewinds to the start.
            base.InPlay = false;
            if (this.Player != null) this.Player.Stop();
        }

        /// <summary>
        /// Opens the file; the loading completes when the player knows the video's size.
        /// </summary>
        public override void Load()
        {
            // The Player check keeps a second call from opening another player while the first
            // still waits for MediaOpened, since IsLoaded is still false then.
            if (this.IsLoaded || this.Player != null)
                return;

            this.Player = this.ResourceMedia.LoadSource(ResourceCollection.FILE_MEDIA_TYPE.VIDEO) as MediaPlayer;
            this.Player.MediaOpened += Player_MediaOpened;
            this.Player.MediaEnded += Player_MediaEnded;
            this.Player.SpeedRatio = this.Speed;
            this.Player.Volume = this.Volume;
            this.RDrawing = new VideoDrawing { Player = this.Player };
        }

        private void Player_MediaOpened(object sender, EventArgs e)
        {
            this.SizeMedia = new Size(this.Player.NaturalVideoWidth, this.Player.NaturalVideoHeight);
            base.Load();
        }

        private void Player_MediaEnded(object sender, EventArgs e)
        {
            // Goes through base, so no Pause is sent to a player that has already ended.
            base.InPlay = false;
            if (this.OnShowComplete != null)
                this.OnShowComplete();
        }

        public override void Redraw()
        {
            base.Redraw();

            if (this.RDrawing == null) return;

            this.RDrawing.Rect = this.RectMedia;
        }

        public override void Dispose()
        {
            if (this.Player != null)
            {
                // The handlers are detached before Close, so the closed player no longer calls
                // into this object.
                this.Player.MediaOpened -= Player_MediaOpened;
                this.Player.MediaEnded -= Player_MediaEnded;
                this.Player.Close();
                this.Player = null;
            }
            this.RDrawing = null;
            base.Dispose();
        }
    }
}
