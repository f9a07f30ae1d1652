using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Forms = System.Windows.Forms;

namespace TalraNia.util
{
    /// <summary>
    /// Shows the web page at Uri in a browser of WebSize put into the parent's WindowsFormsHost.
    /// While the host waits in the buffer panel (InRender) the page is drawn from a snapshot,
    /// which is what the transitions show. Once its swap is done the live page is shown, and
    /// InPlay switches between the live page and the snapshot.
    /// </summary>
    public class MediaWeb : MediaBase
    {
        protected Forms.WebBrowser Browser;
        protected ImageDrawing RDrawing;

        public Size WebSize { get; set; }

        private bool _InRender = true;
        public bool InRender
        {
            get { return _InRender; }
            set
            {
                _InRender = value;
                // Leaving the live page, the snapshot is taken again so it shows the page as left.
                if (value) this.Snapshot();
            }
        }

        public override Drawing Drawing
        {
            get { return this.RDrawing; }
        }

        public override MediaShow Parent
        {
            get { return base.Parent; }
            set
            {
                if (base.Parent != null) base.Parent.MediaInShow -= Parent_MediaInShow;
                base.Parent = value;
                if (value != null) value.MediaInShow += Parent_MediaInShow;
            }
        }

        public override bool InPlay
        {
            get { return base.InPlay; }
            set
            {
                base.InPlay = value;
                if (this.IsLoaded && this.Parent != null && this.Parent.Current == this)
                    this.Parent.IsShowWinHost = value;
            }
        }

        private void Parent_MediaInShow()
        {
            if (this.Parent.Current == this) this.InPlay = true;
        }

        /// <summary>
        /// Navigates; the loading completes when the page is complete and its snapshot taken.
        /// </summary>
        public override void Load()
        {
            if (this.IsLoaded || this.Browser != null)
                return;

            this.SizeMedia = this.WebSize;
            this.RDrawing = new ImageDrawing();
            this.Browser = new Forms.WebBrowser
            {
                ScriptErrorsSuppressed = true,
                Size = new System.Drawing.Size((int)this.WebSize.Width, (int)this.WebSize.Height)
            };
            this.Browser.DocumentCompleted += Browser_DocumentCompleted;
            this.Parent.WinHost.Child = this.Browser;
            this.Browser.Navigate(this.Uri);
        }

        private void Browser_DocumentCompleted(object sender, Forms.WebBrowserDocumentCompletedEventArgs e)
        {
            // Each frame of the page completes on its own; the page is done when the browser is.
            if (this.Browser.ReadyState != Forms.WebBrowserReadyState.Complete)
                return;
            this.Snapshot();
            if (!this.IsLoaded) base.Load();
        }

        private void Snapshot()
        {
            if (this.Browser == null)
                return;

            using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(this.Browser.Width, this.Browser.Height))
            using (MemoryStream stream = new MemoryStream())
            {
                this.Browser.DrawToBitmap(bmp, new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height));
                bmp.Save(stream, System.Drawing.Imaging.ImageFormat.Bmp);
                stream.Position = 0;
                this.RDrawing.ImageSource = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            }
        }

        public override void Redraw()
        {
            base.Redraw();

            if (this.RDrawing == null) return;

            this.RDrawing.Rect = this.RectMedia;
        }

        public override void Dispose()
        {
            if (this.Browser != null)
            {
                this.Browser.DocumentCompleted -= Browser_DocumentCompleted;
                this.Browser.Dispose();
                this.Browser = null;
            }
            this.RDrawing = null;
            base.Dispose();
        }
    }
}
