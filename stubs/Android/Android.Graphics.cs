// Stand-in for the Android.Graphics and Android.Graphics.Drawables APIs; bitmaps and drawing are done with Mono's System.Drawing.
using System;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using SD = System.Drawing;

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int a, int r, int g, int b)
        {
            A = (byte)a;
            R = (byte)r;
            G = (byte)g;
            B = (byte)b;
        }

        public static Color White => new Color(255, 255, 255, 255);

        public static Color Black => new Color(255, 0, 0, 0);

        public static Color Transparent => new Color(0, 0, 0, 0);

        public byte A { get; }

        public byte R { get; }

        public byte G { get; }

        public byte B { get; }

        public static Color Rgb(int red, int green, int blue) => new Color(255, red, green, blue);

        public static Color Argb(int alpha, int red, int green, int blue) => new Color(alpha, red, green, blue);

        public override string ToString() => A == 255 ? $"#{R:x2}{G:x2}{B:x2}" : $"#{A:x2}{R:x2}{G:x2}{B:x2}";

        internal SD.Color ToDrawing() => SD.Color.FromArgb(A, R, G, B);
    }

    [Flags]
    public enum PaintFlags
    {
        AntiAlias = 1,
        Dither = 4
    }

    public class Paint : Java.Lang.Object
    {
        public Paint()
        {
        }

        public Paint(PaintFlags flags)
        {
            AntiAlias = flags.HasFlag(PaintFlags.AntiAlias);
            Dither = flags.HasFlag(PaintFlags.Dither);
        }

        public enum Style
        {
            Fill,
            Stroke,
            FillAndStroke
        }

        public enum Join
        {
            Miter,
            Round,
            Bevel
        }

        public enum Cap
        {
            Butt,
            Round,
            Square
        }

        public bool AntiAlias { get; set; }

        public bool Dither { get; set; }

        public Color Color { get; set; } = Color.Black;

        public Join StrokeJoin { get; set; }

        public Cap StrokeCap { get; set; }

        public float StrokeWidth { get; set; }

        internal Style PaintStyle { get; private set; }

        public void SetStyle(Style style)
        {
            PaintStyle = style;
        }

        internal SD.Pen ToPen()
        {
            var cap = StrokeCap == Cap.Round ? LineCap.Round : StrokeCap == Cap.Square ? LineCap.Square : LineCap.Flat;
            return new SD.Pen(Color.ToDrawing(), Math.Max(1, StrokeWidth))
            {
                StartCap = cap,
                EndCap = cap,
                LineJoin = StrokeJoin == Join.Round ? LineJoin.Round : StrokeJoin == Join.Bevel ? LineJoin.Bevel : LineJoin.Miter
            };
        }
    }

    /// <summary>
    /// Quadratic curves are kept as the equal cubic Bézier curves.
    /// </summary>
    public class Path : Java.Lang.Object
    {
        private SD.PointF last;

        internal GraphicsPath Figure { get; } = new GraphicsPath();

        /// <summary>
        /// True until a line or curve is added; a MoveTo alone leaves the path empty.
        /// </summary>
        public bool IsEmpty => Figure.PointCount == 0;

        public void Reset()
        {
            Figure.Reset();
            last = SD.PointF.Empty;
        }

        public void MoveTo(float x, float y)
        {
            Figure.StartFigure();
            last = new SD.PointF(x, y);
        }

        public void LineTo(float x, float y)
        {
            var to = new SD.PointF(x, y);
            Figure.AddLine(last, to);
            last = to;
        }

        public void QuadTo(float x1, float y1, float x2, float y2)
        {
            var to = new SD.PointF(x2, y2);
            var c1 = new SD.PointF(last.X + 2f / 3 * (x1 - last.X), last.Y + 2f / 3 * (y1 - last.Y));
            var c2 = new SD.PointF(x2 + 2f / 3 * (x1 - x2), y2 + 2f / 3 * (y1 - y2));
            Figure.AddBezier(last, c1, c2, to);
            last = to;
        }
    }

    public class Bitmap : Java.Lang.Object
    {
        internal Bitmap(SD.Bitmap image)
        {
            Image = image;
        }

        public enum Config
        {
            Argb8888
        }

        public enum CompressFormat
        {
            Webp
        }

        public int Width => Image.Width;

        public int Height => Image.Height;

        internal SD.Bitmap Image { get; }

        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            if (width <= 0 || height <= 0)
            {
                throw new ArgumentException("width and height must be > 0");
            }

            return new Bitmap(new SD.Bitmap(width, height, PixelFormat.Format32bppArgb));
        }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            // The filter argument is ignored, unlike Android, which uses it to choose bilinear
            // filtering when scaling.
            return new Bitmap(new SD.Bitmap(src.Image, dstWidth, dstHeight));
        }

        /// <summary>
        /// Webp, which System.Drawing cannot write, is written as PNG.
        /// </summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            // The quality argument is ignored as well.
            Image.Save(stream, ImageFormat.Png);
            return true;
        }
    }

    public static class BitmapFactory
    {
        /// <summary>
        /// Null when the bytes are not an image.
        /// </summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            try
            {
                return new Bitmap(new SD.Bitmap(new MemoryStream(data, offset, length)));
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        /// <summary>
        /// Null when the file is missing or not an image.
        /// </summary>
        public static Bitmap DecodeFile(string pathName)
        {
            try
            {
                using (var stream = File.OpenRead(pathName))
                {
                    return new Bitmap(new SD.Bitmap(stream));
                }
            }
            catch (Exception e) when (e is IOException || e is ArgumentException || e is UnauthorizedAccessException)
            {
                return null;
            }
        }
    }

    public class Canvas : Java.Lang.Object
    {
        private readonly SD.Graphics graphics;

        public Canvas(Bitmap bitmap)
        {
            graphics = SD.Graphics.FromImage(bitmap.Image);
            // Smoothing is on for all drawing, whatever the paint's AntiAlias says, unlike
            // Android, which smooths only with an anti-aliased paint.
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
        }

        public void DrawColor(Color color)
        {
            // Clear replaces every pixel, so a translucent color is not blended over the old
            // content as Android's DrawColor does.
            graphics.Clear(color.ToDrawing());
        }

        public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint)
        {
            // The paint is ignored here, unlike Android.
            graphics.DrawImage(bitmap.Image, left, top);
        }

        public void DrawPath(Path path, Paint paint)
        {
            // The path is always outlined with the pen, whatever style SetStyle gave, unlike
            // Android, where a paint fills by default.
            using (var pen = paint.ToPen())
            {
                graphics.DrawPath(pen, path.Figure);
            }
        }

        /// <summary>
        /// A point is a dot as wide as the stroke.
        /// </summary>
        public void DrawPoint(float x, float y, Paint paint)
        {
            var size = Math.Max(1, paint.StrokeWidth);
            using (var brush = new SD.SolidBrush(paint.Color.ToDrawing()))
            {
                // The dot is always round, unlike Android, which takes its shape from the paint's
                // cap and draws a square one with the default butt cap.
                graphics.FillEllipse(brush, x - size / 2, y - size / 2, size, size);
            }
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color)
        {
            Color = color;
        }

        internal Color Color { get; }
    }
}
