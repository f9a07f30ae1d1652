/*
 * Shows one media item at a time and animates from the previous item to the next. Show attaches
 * the item and starts its Load. When loading completes, the new drawing goes to
 * DrawingShowMedia.Swap, which runs a transition effect and then sets State back to NORMAL. That
 * State change finishes the swap and shows any media that Show queued while the control was busy.
 * For MediaWeb items, a WindowsFormsHost is created and is either put in place of the drawing
 * visual or parked in a buffer panel of the main window.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Interop;
using System.Windows.Forms.Integration;
using System.Windows.Controls;
using Microsoft.Expression.Media.Effects;
using Microsoft.Expression.Media;

namespace TalraNia.util
{
    public class MediaShow : FrameworkElement, IDisposable
    {
        /// <summary>
        /// Runs once, after the next completed swap. It is cleared before it is invoked, so the
        /// callback may set a new one.
        /// </summary>
        public System.Action CallBackSwap;
        /// <summary>
        /// Used for the next transition only, because Swap clears it. A null value falls back to a
        /// fade.
        /// </summary>
        public TransitionEffect NextTransitionEffect;
        
        public event System.Action MediaEnded
        {
            add { OnMediaEnded += value; }
            remove { OnMediaEnded -= value; }
        }
        /// <summary>
        /// Raised when the current media reports that its show is complete.
        /// </summary>
        private event System.Action OnMediaEnded;

        public event System.Action MediaLoaded;
        public event System.Action MediaInShow;
        #region "Properties"
        private STATE _State = STATE.NORMAL;
        /// <summary>
        /// Leaving SWAPPING for NORMAL first finishes the swap while the state still reads
        /// SWAPPING. On reaching NORMAL, queued media is shown; Next is cleared before Show so the
        /// same item is not shown twice. With nothing queued, the current media is redrawn.
        /// </summary>
        public STATE State
        {
            get { return _State; }
            set
            {
                if (_State == value) return;
                if (_State == STATE.SWAPPING && value == STATE.NORMAL) Current_OnCompleteSwapping();
                _State = value;
                if (_State == STATE.NORMAL)
                    if (Next != null)
                    {
                        MediaBase TmpMedia = Next;
                        Next = null;
                        Show(TmpMedia);
                    }
                    else if (Current != null) Redraw();
            }
        }

        public MediaBase Current
        {
            get;
            private set;
        }

        /// <summary>
        /// The previous media during a swap. It is detached when the swap completes and disposed on
        /// unload.
        /// </summary>
        MediaBase Old;
        /// <summary>
        /// Holds only the latest media passed to Show while State is not NORMAL; earlier queued
        /// items are overwritten.
        /// </summary>
        MediaBase Next;

        DrawingShowMedia SlideMedia;

        public enum STATE
        {
            NORMAL,
            LOADING,
            SWAPPING
        }


        public WindowsFormsHost WinHost;
        private bool _IsShowWinHost = false;

        /// <summary>
        /// Chooses which object is the single visual child. True puts the host in place of
        /// SlideMedia. False moves the host back into the buffer panel, where it stays out of this
        /// control's visual tree. Relies on the WinHost and PanelBufferHost that IsCreateWinHost
        /// sets up.
        /// </summary>
        public bool IsShowWinHost
        {
            get { return _IsShowWinHost; }
            set
            {
                if (value == this._IsShowWinHost) return;
                _IsShowWinHost = value;
                if (!_IsShowWinHost)
                {
                    // Only web media have a live page, which is drawn from its snapshot again.
                    if (Current is MediaWeb) (Current as MediaWeb).InRender = true;
                    this.AddVisualChild(SlideMedia);
                    this.AddLogicalChild(SlideMedia);
                    this.RemoveVisualChild(WinHost);
                    this.RemoveLogicalChild(WinHost);
                    this.PanelBufferHost.Children.Add(WinHost);
                }
                else
                {
                    // While the live host is shown, the web media is not drawn from its snapshot.
                    if (Current is MediaWeb) (Current as MediaWeb).InRender = false;
                    this.PanelBufferHost.Children.Remove(WinHost);
                    this.AddVisualChild(WinHost);
                    this.AddLogicalChild(WinHost);
                    this.RemoveVisualChild(SlideMedia);
                    this.RemoveLogicalChild(SlideMedia);
                }
            }
        }
        private bool _IsCreateWinHost = false;
        /// <summary>
        /// Ignored while the element has no parent. The buffer panel is looked up by name in the
        /// main window on first use. False removes, disposes and drops the host; true creates a
        /// host and parks it in that panel.
        /// </summary>
        public bool IsCreateWinHost
        {
            get { return _IsCreateWinHost; }
            set
            {
                if (value == this._IsCreateWinHost || this.Parent == null) return;
                _IsCreateWinHost = value;
                if (PanelBufferHost == null) PanelBufferHost = System.Windows.Application.Current.MainWindow.FindName("_PART_buffer_host") as Canvas;
                if (!value && WinHost != null)
                {
                    PanelBufferHost.Children.Remove(WinHost);
                    WinHost.Dispose();
                    WinHost.LayoutError -= WinHost_LayoutError;
                    WinHost = null;
                }
                else if (value && WinHost == null)
                {
                    WinHost = new WindowsFormsHost();
                    WinHost.LayoutError += WinHost_LayoutError;
                    PanelBufferHost.Children.Add(WinHost);
                }
            }
        }

        private bool _IsPaintable = false;
        /// <summary>
        /// Every change throws away the paint canvas, so earlier strokes are lost. Enabling creates
        /// a new canvas from ActualWidth and ActualHeight truncated to whole pixels (640.7 by 480.2
        /// gives 640 by 480), with a red brush of size 30.
        /// </summary>
        public bool IsPaintable
        {
            get { return _IsPaintable; }
            set
            {
                if (_IsPaintable == value) return;
                _IsPaintable = value;
                if (PaintCanvas != null) 
				{
					PaintCanvas.Dispose();
					PaintCanvas = null;
                }
                if (_IsPaintable)
                {
                    PaintCanvas = new PainterImageSourceCollection((int)ActualWidth, (int)ActualHeight);
                    PaintCanvas.Brush = new PaintBrush { Color = Colors.Red, Size = 30 };
                }
                Redraw();
            }
        }

        private Canvas PanelBufferHost;

        public PainterImageSourceCollection PaintCanvas;
        #endregion
        /// <summary>
        /// Starts with SlideMedia as the only visual and logical child; the media is released when
        /// the element is unloaded.
        /// </summary>
        public MediaShow()
        {
            SlideMedia = new DrawingShowMedia { Container = this };
            this.AddVisualChild(SlideMedia);
            this.AddLogicalChild(SlideMedia);
            Unloaded += MediaShow_Unloaded;
        }

        /// <summary>
        /// Disposes the media, then hides the host before dropping it. The host is therefore back
        /// in the buffer panel when IsCreateWinHost removes it from there and disposes it.
        /// </summary>
        void MediaShow_Unloaded(object sender, RoutedEventArgs e)
        {
            if (Old != null)
            {
                Old.Dispose();
                Old = null;
            }
            if (Current != null)
            {
                Current.Dispose();
                Current = null;
            }
            this.IsShowWinHost = false;
            this.IsCreateWinHost = false;
        }

        /// <summary>
        /// Stops layout errors from the hosted control from being thrown.
        /// </summary>
        void WinHost_LayoutError(object sender, LayoutExceptionEventArgs e)
        {
            e.ThrowException = false;
        }



        /// <summary>
        /// Showing the current media again only reloads it. While State is not NORMAL, the media is
        /// queued in Next instead. Otherwise the previous media stops playing and loses this
        /// control's handlers, a null argument becomes a MediaVoid, and the new media is attached
        /// and asked to load. The visible switch happens later, in Current_OnLoadingComplete.
        /// </summary>
        public void Show(MediaBase media)
        {
            if (Current == media)
            {
                Reload();
                return;
            }
            if (State != STATE.NORMAL)
            {
                Next = media;
                return;
            }
            Old = Current;
            if (Old != null)
            {
                Old.OnLoadingComplete -= Current_OnLoadingComplete;
                Old.OnShowComplete -= Current_OnShowComplete;
                Old.InPlay = false;
            }
            if (media == null) Current = new MediaVoid();
            else Current = media;
            // The host is created before web media starts loading.
            if (Current is MediaWeb) this.IsCreateWinHost = true;
            Current.Parent = this;
            Current.OnLoadingComplete += Current_OnLoadingComplete;
            Current.OnShowComplete += Current_OnShowComplete;
            Current.Load();
        }

        public void Dispose()
        {
            if (Current != null)Current.Dispose();
            SlideMedia.Dispose();
        }

		public void Reload()
        {
            if (Current == null) return;
            Current.Reload();
        }

        /// <summary>
        /// Does nothing during a swap, so the drawings in transition are not replaced. Otherwise
        /// the current media redraws and its drawing becomes the one SlideMedia shows.
        /// </summary>
        public void Redraw()
        {
            if (State != STATE.NORMAL) return;
            if (Current == null) return;
            Current.Redraw();
            SlideMedia.DrawingShow = Current.Drawing;
            SlideMedia.Redraw();
        }

        
        /// <summary>
        /// Ignored when this element is not loaded. Raises MediaLoaded. If Old and Current are the
        /// same object, it redraws in place. Otherwise it hands the new drawing to SlideMedia.Swap,
        /// which sets SWAPPING and later NORMAL.
        /// </summary>
        void Current_OnLoadingComplete()
        {
            if (!IsLoaded) return;
            if (MediaLoaded != null) MediaLoaded(); //fire CurrentLoaded
            if (Old == Current)
            {
                State = STATE.NORMAL;
                Redraw();
            }
            else
            {
                SlideMedia.Swap(Current.Drawing);
            }
        }

        /// <summary>
        /// Called from the State setter when a swap ends. The host is kept only if the new media is
        /// web media, and the one-shot callback runs last.
        /// </summary>
        void Current_OnCompleteSwapping()
        {
            if (Old != null)
            {
                Old.Parent = null;
            }
            if (!(Current is MediaWeb)) IsCreateWinHost = false;
            if (MediaInShow != null) MediaInShow();
            if (CallBackSwap != null)
            {
                System.Action callBack = CallBackSwap;
                CallBackSwap = null;
                callBack();
            }
        }

        void Current_OnShowComplete()
        {
            if (OnMediaEnded != null) OnMediaEnded();
        }

        /// <summary>
        /// Always one child: the host or SlideMedia, as picked by GetVisualChild.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            if (index != 0) throw new ArgumentOutOfRangeException();
            // The host is the child only when the current media is web media and the host has been
            // both created and shown.
            if ((Current is MediaWeb) && IsShowWinHost && IsCreateWinHost)
                return WinHost;
            else
                return SlideMedia;
        }

        /// <summary>
        /// Only a shown host is arranged, and it fills the whole final size.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            if (IsShowWinHost && IsCreateWinHost)
                WinHost.Arrange(
                    new Rect(finalSize));
            return finalSize;
        }

        /// <summary>
        /// With the host shown, the host's desired size is reported; otherwise the size from the
        /// previous measure is returned.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            if (IsShowWinHost && IsCreateWinHost)
            {
                WinHost.Measure(availableSize);
                return WinHost.DesiredSize;
            }
            return this.DesiredSize;
        }
    }

    /// <summary>
    /// A drawing visual that holds the shown drawing and the paint overlay, and runs the transition
    /// between drawings for its MediaShow.
    /// </summary>
    class DrawingShowMedia : DrawingVisual, IDisposable
    {
        internal MediaShow Container;
        /// <summary>
        /// The drawing currently displayed. MediaShow.Redraw sets it, or it is promoted from
        /// DrawingHide when a transition ends.
        /// </summary>
        internal Drawing DrawingShow;
        /// <summary>
        /// The incoming drawing while a transition runs.
        /// </summary>
        Drawing DrawingHide;
        DoubleAnimation Animation;

        public DrawingShowMedia()
        {
            Animation = new DoubleAnimation();
            Animation.From = 1;
            Animation.To = 0;
            // Progress runs from 1 to 0 over 400 ms, with the shown drawing under the effect and the
            // new one given as OldImage.
            Animation.Duration = TimeSpan.FromMilliseconds(400);
            Animation.EasingFunction = new CircleEase { EasingMode = EasingMode.EaseInOut };
            Animation.Completed += animation_Completed;
        }

        /// <summary>
        /// Re-renders the shown drawing and, when painting is on, the paint bitmap stretched over
        /// the container's render size.
        /// </summary>
        internal void Redraw()
        {
            using (DrawingContext dc = RenderOpen())
            {
                dc.DrawDrawing(DrawingShow);
                if (Container.PaintCanvas != null)
                    dc.DrawImage(Container.PaintCanvas.WriteableBitmap, new Rect(new Point(0, 0), Container.RenderSize));
            }
        }

        /// <summary>
        /// Marks the container as SWAPPING. If no drawing is shown yet, the new one appears at once
        /// and the state returns to NORMAL. Otherwise the transition animates Progress on an effect
        /// applied to this visual.
        /// </summary>
        internal void Swap(Drawing drawing)
        {
            Container.State = MediaShow.STATE.SWAPPING;
            // A swap that starts during a running transition ends that transition at once (its
            // clock is removed, so it cannot complete later); only the newest drawing is kept.
            if (VisualEffect != null)
            {
                VisualEffect.BeginAnimation(TransitionEffect.ProgressProperty, null);
                DrawingHide = drawing;
                animation_Completed(null, null);
                return;
            }
            if (DrawingShow == null)
            {
                DrawingShow = drawing;
                Redraw();
                Container.State = MediaShow.STATE.NORMAL;
                return;
            }
            DrawingHide = drawing;
            // The chosen effect is used for this swap only; if none was chosen, a fade is used.
            TransitionEffect Transition = Container.NextTransitionEffect == null ? new FadeTransitionEffect() : Container.NextTransitionEffect;
            Container.NextTransitionEffect = null;
            Transition.OldImage = new ImageBrush(new DrawingImage(DrawingHide));
            Transition.BeginAnimation(TransitionEffect.ProgressProperty, Animation);
            VisualEffect = Transition;
        }
        
        /// <summary>
        /// Ends a transition: it removes the effect, makes the incoming drawing the shown one,
        /// redraws and sets NORMAL. Setting NORMAL lets MediaShow finish the swap and show queued
        /// media. Swap also calls this directly when it cuts a transition short.
        /// </summary>
        private void animation_Completed(object sender, EventArgs e)
        {
            VisualEffect = null;
            DrawingShow = DrawingHide;
            DrawingHide = null;
            Redraw();
            Container.State = MediaShow.STATE.NORMAL;
        }

        /// <summary>
        /// Drops both drawings and clears the rendered content through the Dispatcher, so the
        /// clearing runs on the thread that owns this visual.
        /// </summary>
        public void Dispose()
        {
            DrawingShow = null;
            DrawingHide = null;
            this.Dispatcher.Invoke(new Action(() => { if (Drawing != null) Drawing.Children.Clear(); }));
        }
    }
}
