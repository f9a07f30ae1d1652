#region USING_DIRECTIVES

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using TalraNia.Multitouch.WPF;
using System.Windows.Media.Imaging;

#endregion USING_DIRECTIVES

namespace TalraNia
{
    /// <summary>
    /// Collection of ImageSource for paint actitivies.
    /// </summary>
    public class PainterImageSourceCollection : IDisposable
    {

        /// <summary>
        /// Paints per TUIO tracker
        /// </summary>
        private Dictionary<int, PainterImageSource> LibraryPaint;

        /// <summary>
        /// Every painter created by this collection draws into this one Bgra32 bitmap at 96 dpi,
        /// with width and height given in pixels.
        /// </summary>
        public PainterImageSourceCollection(int width, int height)
        {
            this.LibraryPaint = new Dictionary<int, PainterImageSource>();

            this.WriteableBitmap = new WriteableBitmap(
                                width,
                                height,
                                96,
                                96,
                                System.Windows.Media.PixelFormats.Bgra32,
                                null);
        }

        /// <summary>
        /// Escritura de los pintados
        /// </summary>
        public WriteableBitmap WriteableBitmap { get; private set; }


        /// <summary>
        /// Paint size and color
        /// </summary>
        public PaintBrush Brush { get; set; }

        /// <summary>
        /// Dispose all paint render diferents
        /// </summary>
        public void Dispose()
        {
            foreach (PainterImageSource r in this.LibraryPaint.Values)
            {
                r.Dispose();
            }
        }

        /// <summary>
        /// Get PaintRender from TUIO ID
        /// </summary>
        /// <param name="id">TUIO ID</param>
        /// <returns>PaintRender</returns>
        public PainterImageSource GetPaint(int id)
        {
            PainterImageSource pintura = null;

            // On a miss TryGetValue leaves null, so an unknown id returns null.
            LibraryPaint.TryGetValue(id, out pintura);

            return pintura;
        }

        /// <summary>
        /// Get or Create from TUIO ID
        /// </summary>
        /// <param name="id">TUIO ID</param>
        /// <returns>PaintRender</returns>
        public PainterImageSource GetOrCreatePaint(int id)
        {
            PainterImageSource pintura = this.GetPaint(id);

            if (pintura == null)
            {

                // New painters share the collection's bitmap rather than getting their own.
                pintura = new PainterImageSource(this.WriteableBitmap);

                // Brush must be set before the first call for a new id. Its color, size and effect
                // are applied only here, when the painter is created.
                pintura.SetBrush(this.Brush.Color, this.Brush.Size);
                pintura.Effect = this.Brush.Effect;

                this.LibraryPaint.Add(id, pintura);

            }

            return pintura;
        }

        public void RemovePaint(int id)
        {
            // This only drops the entry. Dispose later reaches just the painters still held in the
            // dictionary.
            LibraryPaint.Remove(id);
        }

        public void ClearPaint()
        {
            LibraryPaint.Clear();
        }

    }

}
