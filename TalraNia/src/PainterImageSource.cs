/*
 * Paints soft stamps into a 32-bit BGRA WriteableBitmap along a pointer stroke. The brush image is
 * drawn from a colour or geometry or loaded from a file, converted to Bgra32, and its pixels are
 * cached as bytes. AddDraw stamps the first four stroke points directly, then fills each gap
 * between the middle two of the last four with a straight run or a cubic spline. DrawPenel spaces
 * the stamps and passes each to a pointer loop that blends colour in or subtracts alpha in the
 * back buffer. SetBrush must come before AddDraw, and EndDraw separates strokes.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace TalraNia {
    unsafe public class PainterImageSource : IDisposable {

        public WriteableBitmap WriteableBitmap { get; protected set; }

        private BitmapFrame _ImageBrush;
        private BitmapFrame ImageBrush {
            get { return _ImageBrush; }
            set {
                _ImageBrush = value;
                // For Bgra32, (32+7)/8 gives 4 bytes per pixel, so a 20-pixel-wide brush has an
                // 80-byte stride with no row padding.
                float pixelStep = (_ImageBrush.Format.BitsPerPixel + 7) / 8;
                int stride = (int)(ImageBrush.PixelWidth * pixelStep);
                int totalSize = stride * ImageBrush.PixelHeight;
                this.ImageBrushData = new byte[totalSize];
                ImageBrush.CopyPixels(ImageBrushData, stride, 0);
            }
        }
        private byte[] ImageBrushData;

        // Parametri penello
        private double FATTORE_DISTANZA_PUNTI = 5; //numero maggiore più punti
        private float AMMONTARE_SU_PRECEDENTE = 0.8f; //tra 0 e 1 0=niente 1= stesso colore

        // Stato del disegno
        private int NumberPoint;
        /// <summary>
        /// The last four stroke points, already moved to stamp top-left corners.
        /// </summary>
        private Point[] BufferLastPoint;

        public enum EFFECT { PAINT, ERASE }
        public EFFECT Effect;


        public PainterImageSource(int width, int height) {
            BufferLastPoint = new Point[4];
            WriteableBitmap = new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgra32, null);
        }

        /// <summary>
        /// The loops write 4 bytes per pixel in B, G, R, A order, so wb must be a 32-bit BGRA
        /// bitmap.
        /// </summary>
        public PainterImageSource(WriteableBitmap wb)
        {
            BufferLastPoint = new Point[4];
            WriteableBitmap = wb;
        }

        public void SetBrush(Color color, int size) {
            Color opaqueColor = color;
            // Same colour with alpha 0, so the gradient fades from the full colour at the centre
            // to transparent at the rim.
            opaqueColor.A = 0;

            RadialGradientBrush brush = new RadialGradientBrush();
            brush.GradientStops.Add(new GradientStop(color, 0));
            brush.GradientStops.Add(new GradientStop(opaqueColor, 1));

            Geometry geom = new EllipseGeometry(new Rect(0, 0, size, size));
            SetBrush(brush, geom);
        }

        public void SetBrush(Brush brush, Geometry geom) {
            RenderTargetBitmap renderBitmap;
            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext context = drawingVisual.RenderOpen()) {
                context.DrawGeometry(brush, null, geom);
            }
            Rect bounds = drawingVisual.ContentBounds;
            // RenderTargetBitmap renders in Pbgra32; the conversion below gives the straight-alpha
            // Bgra32 layout that the loops read. Bounds are truncated to whole pixels.
            renderBitmap = new RenderTargetBitmap((int)bounds.Width, (int)bounds.Height, 96, 96, PixelFormats.Pbgra32);
            renderBitmap.Render(drawingVisual);

            ImageBrush = BitmapFrame.Create(new FormatConvertedBitmap(renderBitmap, PixelFormats.Bgra32, null, 0));
        }

        public void SetBrush(Uri file) {
            // Converted to Bgra32 like the drawn brush, whatever the file's own format.
            ImageBrush = BitmapFrame.Create(new FormatConvertedBitmap(BitmapFrame.Create(file), PixelFormats.Bgra32, null, 0));
        }




        public void AddDraw(Point p) {

            // Moves the point to the stamp's top-left so the stamp is centred on it; Width and
            // Height are 96-dpi units, which equal pixels at 96 dpi.
            p.Offset(-ImageBrush.Width / 2, -ImageBrush.Height / 2);

            // From the fifth point on, the window slides and only the stretch between its middle
            // points is drawn, so the stroke trails the pointer by one point.
            if(NumberPoint>3) {
                BufferLastPoint[0] = BufferLastPoint[1];
                BufferLastPoint[1] = BufferLastPoint[2];
                BufferLastPoint[2] = BufferLastPoint[3];
                BufferLastPoint[3] = p;
                DrawCubicBezier(BufferLastPoint[0], BufferLastPoint[1], BufferLastPoint[2], BufferLastPoint[3]);
            } else {
                BufferLastPoint[NumberPoint] = p;
                DrawPenel(p);
            }

            NumberPoint++;

        }

        public void EndDraw() {
            // Without this reset, the next stroke's first point would be joined by a spline to the
            // previous stroke's points.
            this.NumberPoint = 0;
        }

        public void Clear() {
            this.NumberPoint = 0;
            // Replaces the bitmap object instead of wiping it, so callers must read
            // WriteableBitmap again to see the blank one.
            if (WriteableBitmap != null)
                WriteableBitmap = new WriteableBitmap(WriteableBitmap.PixelWidth, WriteableBitmap.PixelHeight, 96, 96, PixelFormats.Bgra32, null);
        }



        //=======================================================================
        //         FUNZIONI RISERVATE AD UTILIZZO INTERNO

        public void Dispose() {
        }

        private void DrawCubicBezier(Point p1, Point p2, Point p3, Point p4) {
            double dx = p3.X - p2.X;
            double dy = p3.Y - p2.Y;
            // Truncated to whole pixels, the distance picks the mode and the sample count: 2 px
            // stamps both ends, 12 px a straight run with 11 stamps between, 25 px a curve.
            double dist = (int)Math.Sqrt(dx * dx + dy * dy);
            if (dist < 3) {
                DrawPenel(p2);
                DrawPenel(p3);
                return;
            }
            
            if (dist < 20) {
                //"poco lungo uso linea"
                DrawPenel(p2);
                for (int m = 1; m < dist; m++) {
                    double v = m / dist;
                    int startx = (int)(p2.X + dx * v);
                    int starty = (int)(p2.Y + dy * v);
                    DrawPenel(startx, starty);
                }
                DrawPenel(p3);
                return;
            }


            double[] cx = new double[4];
            double[] cy = new double[4];
            // Uniform cubic B-spline basis: at v=0 the curve starts at (p1+4·p2+p3)/6, near p2,
            // and it approaches (p2+4·p3+p4)/6 as v nears 1, smoothing past the points.
            cx[0] = (-p1.X + 3 * p2.X - 3 * p3.X + p4.X) / 6.0;
            cx[1] = (3 * p1.X - 6 * p2.X + 3 * p3.X) / 6.0;
            cx[2] = (-3 * p1.X + 3 * p3.X) / 6.0;
            cx[3] = (p1.X + 4 * p2.X + p3.X) / 6.0;
            cy[0] = (-p1.Y + 3 * p2.Y - 3 * p3.Y + p4.Y) / 6.0;
            cy[1] = (3 * p1.Y - 6 * p2.Y + 3 * p3.Y) / 6.0;
            cy[2] = (-3 * p1.Y + 3 * p3.Y) / 6.0;
            cy[3] = (p1.Y + 4 * p2.Y + p3.Y) / 6.0;

            DrawPenel((int)cx[3], (int)cy[3]);
            for (int m = 1; m < dist; m++) {
                double v = m / dist;
                // Horner form of cx[0]v³ + cx[1]v² + cx[2]v + cx[3].
                int startx = (int)(cx[3] + v * (cx[2] + v * (cx[1] + v * cx[0])));
                int starty = (int)(cy[3] + v * (cy[2] + v * (cy[1] + v * cy[0])));
                DrawPenel(startx, starty);
            }
        }


        private void DrawPenel(Point p) {
            DrawPenel((int)p.X, (int)p.Y);
        }


        private int LastPosX, LastPosY;
        private void DrawPenel(int xStart, int yStart) {
            // The whole stamp must fit; a stamp crossing any edge is dropped, not clipped.
            if (xStart < 0 || yStart < 0 || xStart + ImageBrush.PixelWidth > WriteableBitmap.PixelWidth || yStart + ImageBrush.PixelHeight > WriteableBitmap.PixelHeight)
                return;

            double xdx = xStart - LastPosX;
            double ydx = yStart - LastPosY;
            // A 40-pixel brush gives stamps at least 8 pixels apart. LastPosX and LastPosY start
            // at 0, so a first stamp that close to the origin is skipped too.
            if ((Math.Sqrt(xdx * xdx + ydx * ydx)) < (ImageBrush.PixelWidth / FATTORE_DISTANZA_PUNTI)) {
                return;
            }
            LastPosX = xStart; LastPosY = yStart;

            switch (Effect) {
                case EFFECT.PAINT:
                    PaintEffect(xStart, yStart);
                    break;
                case EFFECT.ERASE:
                    ClearEffect(xStart, yStart);
                    break;
            }
        }



        private void PaintEffect(int xStart, int yStart) {
            WriteableBitmap.Lock();

            float pixelStep = (ImageBrush.Format.BitsPerPixel + 7) / 8;
            int stride = (int)(ImageBrush.PixelWidth * pixelStep);
            int totalSize = stride * ImageBrush.PixelHeight;
            int outStride = WriteableBitmap.BackBufferStride;
            byte* pData = (byte*)(WriteableBitmap.BackBuffer + (yStart * outStride) + (xStart * 4));
            byte* pStart = pData;
            for (int k = 0, x = 0; k < totalSize; x += 4) {
                // At the end of each brush row, the destination pointer skips the rest of the
                // bitmap row to the stamp's start on the next row.
                if (x == stride) {
                    x = 0;
                    pData += (outStride - stride);
                }
                // Brush alpha 255 gives v = 0.8: destination blue 0 toward brush blue 200 becomes
                // 160, and destination alpha 0 becomes 204, capped at 255.
                float v = (ImageBrushData[k + 3] / 255f) * AMMONTARE_SU_PRECEDENTE;
                byte bd = *(pData), gd = *(pData + 1), rd = *(pData + 2);
                int db_b = (int)(bd + (ImageBrushData[k] - bd) * v);
                *pData = (byte)db_b;
                int db_g = (int)(gd + (ImageBrushData[k + 1] - gd) * v);
                *(pData + 1) = (byte)db_g;
                int db_r = (int)(rd + (ImageBrushData[k + 2] - rd) * v);
                *(pData + 2) = (byte)db_r;
                int db_a = (int)((*(pData + 3)) + (ImageBrushData[k + 3] * (v)));
                if (db_a > 255) db_a = 255;
                *(pData + 3) = (byte)db_a;

                pData += 4;
                k += 4;
            }
            // The dirty rect is added while locked so WPF redraws that region.
            WriteableBitmap.AddDirtyRect(new Int32Rect(xStart, yStart, ImageBrush.PixelWidth, ImageBrush.PixelHeight));
            WriteableBitmap.Unlock();
        }

        private void ClearEffect(int xStart, int yStart) {
            WriteableBitmap.Lock();

            float pixelStep = (ImageBrush.Format.BitsPerPixel + 7) / 8;
            int stride = (int)(ImageBrush.PixelWidth * pixelStep);
            int totalSize = stride * ImageBrush.PixelHeight;
            int outStride = WriteableBitmap.BackBufferStride;
            byte* pData = (byte*)(WriteableBitmap.BackBuffer + (yStart * outStride) + (xStart * 4));
            byte* pStart = pData;
            for (int k = 0, x = 0; k < totalSize; x += 4) {
                if (x == stride) {
                    x = 0;
                    pData += (outStride - stride);
                }
                // Only alpha drops: 200 minus a brush alpha of 255 clamps to 0, and the colour
                // bytes stay.
                int db_a = (int)((*(pData + 3)) - (ImageBrushData[k + 3]));

                if (db_a < 0)
                    db_a = 0;

                *(pData + 3) = (byte)db_a;

                pData += 4;
                k += 4;
            }
            WriteableBitmap.AddDirtyRect(new Int32Rect(xStart, yStart, ImageBrush.PixelWidth, ImageBrush.PixelHeight));
            WriteableBitmap.Unlock();
        }

    }
}
