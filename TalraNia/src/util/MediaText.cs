/*
 * Renders a text string as vector geometry so it can be shown as media. Each appearance setter
 * stores its value and calls Redraw. Redraw does nothing until Load has created the
 * GeometryDrawing; after that, every change rebuilds the geometry. Load runs only while the item
 * is not loaded: base.Load redraws and raises OnLoadingComplete, then OnShowComplete fires
 * straight away. Dispose drops the drawing, so Drawing returns null until the next Load.
 */
using System;
using System.Windows.Media;
using System.Windows;

namespace TalraNia.util
{
    public class MediaText : MediaBase
    {
        private Color _Color = Colors.Black;
        public Color Color
        {
            get { return _Color; }
            set 
            {
                _Color = value;
                Redraw();
            }
        }

        private string _Text = "The quick brown fox jumps over the lazy dog";
        public string Text
        {
            get { return _Text; }
            set 
            {
                _Text = value;
                Redraw();
            }
        }

        private FontFamily _Font = new FontFamily("Arial");
        public FontFamily Font
        {
            get { return _Font; }
            set 
            {
                _Font = value;
                Redraw();
            }
        }

        /// <summary>
        /// When this is null, Redraw builds the typeface from the family name alone.
        /// </summary>
        private FamilyTypeface _FontTypeface;
        public FamilyTypeface FontTypeface
        {
            get { return _FontTypeface; }
            set 
            {
                _FontTypeface = value;
                Redraw();
            }
        }

        private TextAlignment _Alignment;
        public TextAlignment Alignment
        {
            get { return _Alignment; }
            set 
            {
                _Alignment = value;
                Redraw();
            }
        }

        private double _FontSize = 10;
        public double FontSize
        {
            get { return _FontSize; }
            set
            {
                _FontSize = value;
                Redraw();
            }
        }

        protected GeometryDrawing GDrawing;

        /// <summary>
        /// Subscribers are kept in this delegate, which is raised only from Load, right after
        /// loading completes.
        /// </summary>
        private Action _OnShowComplete;
        public override event Action OnShowComplete
        {
            add
            {
                _OnShowComplete += value;
            }
            remove
            {
                _OnShowComplete -= value;
            }
        }

        public override void Load()
        {
            if (IsLoaded)
                return;

            // Reset here; Redraw, reached through base.Load, sets it from the measured text.
            SizeMedia = Size.Empty;

            GDrawing = new GeometryDrawing();

            base.Load();
            if (_OnShowComplete != null) _OnShowComplete();
        }

        public override void Redraw()
        {
            base.Redraw();
            if (GDrawing == null)
                return;

            Typeface typeface = null;
            if (FontTypeface == null)
                typeface = new Typeface(Font.Source);
            else
                typeface = new Typeface(Font, FontTypeface.Style, FontTypeface.Weight, FontTypeface.Stretch);

            FormattedText ft = new FormattedText(Text, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, FontSize, new SolidColorBrush(Color));
            ft.TextAlignment = Alignment;
            // The size is measured before MaxTextWidth is set, so it is the unwrapped size.
            // RectMedia then uses it, and its width becomes the wrap limit. In FILL mode the wrap
            // limit is the parent's width instead.
            SizeMedia = new Size(ft.Width, ft.Height);
            ft.MaxTextWidth = RectMedia.Width;
            // An unlimited height means no lines are cut off vertically.
            ft.MaxTextHeight = Double.MaxValue;

            // BuildGeometry yields outlines only, so the fill colour comes from this brush rather
            // than the FormattedText foreground. The geometry is placed at (0,0), not at
            // RectMedia's offset.
            GDrawing.Brush = new SolidColorBrush(Color);
            GDrawing.Geometry = ft.BuildGeometry(new Point(0, 0));
        }

        public override void Dispose()
        {
            // Returning early when not loaded makes a second call do nothing.
            if (!IsLoaded)
                return;

            GDrawing = null;

            base.Dispose();
        }

        /// <summary>
        /// Returns the GeometryDrawing, which is null before Load and after Dispose.
        /// </summary>
        public override Drawing Drawing
        {
            get { return GDrawing; }
        }
    }
}
