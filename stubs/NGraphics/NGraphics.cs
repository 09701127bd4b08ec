// Stand-in for NGraphics (the cross-platform 2D renderer), not served by any registry: a plain stand-in renderer that lets the code run. It draws shapes into an RGBA buffer and writes PNG; text is measured by a fixed-width estimate and not drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace NGraphics
{
    public struct Point
    {
        public double X;
        public double Y;

        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }
    }

    public struct Size
    {
        public double Width;
        public double Height;

        public Size(double width, double height)
        {
            Width = width;
            Height = height;
        }
    }

    public struct Rect
    {
        public double X;
        public double Y;
        public double Width;
        public double Height;

        public Rect(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public Rect(Size size) : this(0, 0, size.Width, size.Height)
        {
        }

        public Rect(Point position, Size size) : this(position.X, position.Y, size.Width, size.Height)
        {
        }

        public double Left => X;
        public double Top => Y;
        public double Right => X + Width;
        public double Bottom => Y + Height;

        public Rect Inflate(double dx, double dy)
        {
            return new Rect(X - dx, Y - dy, Width + 2 * dx, Height + 2 * dy);
        }
    }

    public struct Color
    {
        public double R;
        public double G;
        public double B;
        public double A;

        public Color(double red, double green, double blue, double alpha = 1.0)
        {
            R = red;
            G = green;
            B = blue;
            A = alpha;
        }

        public Color WithAlpha(double alpha)
        {
            return new Color(R, G, B, alpha);
        }

        /// <summary>
        /// Hue, saturation and brightness in 0..1.
        /// </summary>
        public static Color FromHSB(double hue, double saturation, double brightness, double alpha = 1.0)
        {
            if (saturation <= 0)
            {
                return new Color(brightness, brightness, brightness, alpha);
            }

            double h = (hue - Math.Floor(hue)) * 6.0;
            int sector = (int)Math.Floor(h);
            double f = h - sector;
            double p = brightness * (1 - saturation);
            double q = brightness * (1 - saturation * f);
            double t = brightness * (1 - saturation * (1 - f));
            switch (sector)
            {
                case 0: return new Color(brightness, t, p, alpha);
                case 1: return new Color(q, brightness, p, alpha);
                case 2: return new Color(p, brightness, t, alpha);
                case 3: return new Color(p, q, brightness, alpha);
                case 4: return new Color(t, p, brightness, alpha);
                default: return new Color(brightness, p, q, alpha);
            }
        }
    }

    public static class Colors
    {
        public static readonly Color Clear = new Color(0, 0, 0, 0);
        public static readonly Color Black = new Color(0, 0, 0, 1);
        public static readonly Color White = new Color(1, 1, 1, 1);
        public static readonly Color LightGray = new Color(0.75, 0.75, 0.75, 1);
        public static readonly Color Gray = new Color(0.5, 0.5, 0.5, 1);
        public static readonly Color Red = new Color(1, 0, 0, 1);
    }

    public class Font
    {
        public Font(string family, double size)
        {
            Family = family;
            Size = size;
        }

        public string Family { get; set; }

        public double Size { get; set; }
    }

    public class TextMetrics
    {
        public double Width { get; set; }
        public double Ascent { get; set; }
        public double Descent { get; set; }
        public Size Size => new Size(Width, Ascent + Descent);
    }

    public enum TextAlignment
    {
        Left,
        Center,
        Right,
        Justified,
    }

    public abstract class Brush
    {
    }

    public class SolidBrush : Brush
    {
        public SolidBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }

    public class Pen
    {
        public Pen(Color color, double width = 1.0)
        {
            Color = color;
            Width = width;
        }

        public Color Color { get; set; }

        public double Width { get; set; }
    }

    public abstract class PathOp
    {
    }

    public class MoveTo : PathOp
    {
        public MoveTo(double x, double y)
        {
            Point = new Point(x, y);
        }

        public MoveTo(Point point)
        {
            Point = point;
        }

        public Point Point { get; set; }
    }

    public class LineTo : PathOp
    {
        public LineTo(double x, double y)
        {
            Point = new Point(x, y);
        }

        public LineTo(Point point)
        {
            Point = point;
        }

        public Point Point { get; set; }
    }

    public class ClosePath : PathOp
    {
    }

    public interface IImage
    {
        Size Size { get; }

        double Scale { get; }

        void SaveAsPng(Stream stream);
    }

    public interface ICanvas
    {
        void SaveState();

        void RestoreState();

        void Transform(double a, double b, double c, double d, double e, double f);

        TextMetrics MeasureText(string text, Font font);

        void DrawText(string text, Rect frame, Font font, TextAlignment alignment = TextAlignment.Left, Pen pen = null, Brush brush = null);

        void DrawPath(IEnumerable<PathOp> ops, Pen pen = null, Brush brush = null);

        void DrawRectangle(Rect frame, Size corner, Pen pen = null, Brush brush = null);

        void DrawEllipse(Rect frame, Pen pen = null, Brush brush = null);

        void DrawImage(IImage image, Rect frame, double alpha = 1.0);
    }

    public interface IImageCanvas : ICanvas
    {
        IImage GetImage();
    }

    /// <summary>
    /// The helper calls of NGraphics' CanvasExtensions, all in terms of the ICanvas primitives.
    /// </summary>
    public static class CanvasExtensions
    {
        public static void Translate(this ICanvas canvas, double dx, double dy)
        {
            canvas.Transform(1, 0, 0, 1, dx, dy);
        }

        public static void Scale(this ICanvas canvas, double sx, double sy)
        {
            canvas.Transform(sx, 0, 0, sy, 0, 0);
        }

        public static void Scale(this ICanvas canvas, double scale)
        {
            canvas.Transform(scale, 0, 0, scale, 0, 0);
        }

        public static void Rotate(this ICanvas canvas, double angleDegrees)
        {
            double r = angleDegrees * Math.PI / 180.0;
            double cos = Math.Cos(r);
            double sin = Math.Sin(r);
            canvas.Transform(cos, sin, -sin, cos, 0, 0);
        }

        public static void DrawText(this ICanvas canvas, string text, Point point, Font font, Brush brush)
        {
            var metrics = canvas.MeasureText(text, font);
            canvas.DrawText(text, new Rect(point.X, point.Y, metrics.Width, metrics.Size.Height), font, TextAlignment.Left, null, brush);
        }

        public static void DrawRectangle(this ICanvas canvas, Rect frame, Pen pen = null, Brush brush = null)
        {
            canvas.DrawRectangle(frame, new Size(), pen, brush);
        }

        public static void DrawRectangle(this ICanvas canvas, double x, double y, double width, double height, Pen pen = null, Brush brush = null)
        {
            canvas.DrawRectangle(new Rect(x, y, width, height), new Size(), pen, brush);
        }

        public static void FillRectangle(this ICanvas canvas, Rect frame, Brush brush)
        {
            canvas.DrawRectangle(frame, new Size(), null, brush);
        }

        public static void FillRectangle(this ICanvas canvas, Rect frame, Color color)
        {
            canvas.DrawRectangle(frame, new Size(), null, new SolidBrush(color));
        }

        public static void FillRectangle(this ICanvas canvas, double x, double y, double width, double height, Color color)
        {
            canvas.DrawRectangle(new Rect(x, y, width, height), new Size(), null, new SolidBrush(color));
        }

        public static void StrokeRectangle(this ICanvas canvas, Rect frame, Color color, double width = 1.0)
        {
            canvas.DrawRectangle(frame, new Size(), new Pen(color, width), null);
        }

        public static void DrawEllipse(this ICanvas canvas, double x, double y, double width, double height, Pen pen = null, Brush brush = null)
        {
            canvas.DrawEllipse(new Rect(x, y, width, height), pen, brush);
        }

        public static void DrawLine(this ICanvas canvas, double x1, double y1, double x2, double y2, Color color, double width = 1.0)
        {
            canvas.DrawPath(new PathOp[] { new MoveTo(x1, y1), new LineTo(x2, y2) }, new Pen(color, width), null);
        }
    }

    /// <summary>
    /// A canvas drawing into an RGBA pixel buffer. Fills are scanline polygon fills, strokes are
    /// lines of the pen's width; both blend with the pixel's alpha.
    /// </summary>
    public class ImageCanvas : IImageCanvas
    {
        private readonly int pixelWidth;
        private readonly int pixelHeight;
        private readonly double scale;
        private readonly byte[] pixels;
        private readonly Stack<double[]> states = new Stack<double[]>();
        private double[] matrix;

        public ImageCanvas(Size size, double scale = 1.0)
        {
            this.scale = scale;
            pixelWidth = Math.Max(1, (int)Math.Ceiling(size.Width * scale));
            pixelHeight = Math.Max(1, (int)Math.Ceiling(size.Height * scale));
            pixels = new byte[pixelWidth * pixelHeight * 4];
            matrix = new double[] { scale, 0, 0, scale, 0, 0 };
        }

        public void SaveState()
        {
            states.Push((double[])matrix.Clone());
        }

        public void RestoreState()
        {
            if (states.Count > 0)
            {
                matrix = states.Pop();
            }
        }

        public void Transform(double a, double b, double c, double d, double e, double f)
        {
            var m = matrix;
            matrix = new double[]
            {
                m[0] * a + m[2] * b,
                m[1] * a + m[3] * b,
                m[0] * c + m[2] * d,
                m[1] * c + m[3] * d,
                m[0] * e + m[2] * f + m[4],
                m[1] * e + m[3] * f + m[5],
            };
        }

        public TextMetrics MeasureText(string text, Font font)
        {
            double size = font == null ? 12 : font.Size;
            return new TextMetrics
            {
                Width = (text ?? "").Length * size * 0.6,
                Ascent = size * 0.8,
                Descent = size * 0.2,
            };
        }

        public void DrawText(string text, Rect frame, Font font, TextAlignment alignment = TextAlignment.Left, Pen pen = null, Brush brush = null)
        {
            // No glyph rasteriser in this stand-in: text is measured but not drawn.
        }

        public void DrawPath(IEnumerable<PathOp> ops, Pen pen = null, Brush brush = null)
        {
            var figures = new List<List<Point>>();
            List<Point> current = null;
            foreach (var op in ops)
            {
                if (op is MoveTo move)
                {
                    current = new List<Point> { Apply(move.Point) };
                    figures.Add(current);
                }
                else if (op is LineTo line)
                {
                    if (current == null)
                    {
                        current = new List<Point>();
                        figures.Add(current);
                    }

                    current.Add(Apply(line.Point));
                }
                else if (op is ClosePath && current != null && current.Count > 0)
                {
                    current.Add(current[0]);
                }
            }

            if (brush is SolidBrush fill)
            {
                FillPolygons(figures, fill.Color);
            }

            if (pen != null)
            {
                foreach (var figure in figures)
                {
                    for (int i = 1; i < figure.Count; i++)
                    {
                        StrokeSegment(figure[i - 1], figure[i], pen);
                    }
                }
            }
        }

        public void DrawRectangle(Rect frame, Size corner, Pen pen = null, Brush brush = null)
        {
            var ops = new PathOp[]
            {
                new MoveTo(frame.X, frame.Y),
                new LineTo(frame.Right, frame.Y),
                new LineTo(frame.Right, frame.Bottom),
                new LineTo(frame.X, frame.Bottom),
                new ClosePath(),
            };
            DrawPath(ops, pen, brush);
        }

        public void DrawEllipse(Rect frame, Pen pen = null, Brush brush = null)
        {
            const int segments = 48;
            var ops = new List<PathOp>();
            double cx = frame.X + frame.Width / 2;
            double cy = frame.Y + frame.Height / 2;
            for (int i = 0; i < segments; i++)
            {
                double t = 2 * Math.PI * i / segments;
                double x = cx + Math.Cos(t) * frame.Width / 2;
                double y = cy + Math.Sin(t) * frame.Height / 2;
                ops.Add(i == 0 ? (PathOp)new MoveTo(x, y) : new LineTo(x, y));
            }

            ops.Add(new ClosePath());
            DrawPath(ops, pen, brush);
        }

        public void DrawImage(IImage image, Rect frame, double alpha = 1.0)
        {
            // Images are not composited by this stand-in.
        }

        public IImage GetImage()
        {
            return new PixelImage(pixelWidth, pixelHeight, scale, (byte[])pixels.Clone());
        }

        private Point Apply(Point p)
        {
            return new Point(matrix[0] * p.X + matrix[2] * p.Y + matrix[4], matrix[1] * p.X + matrix[3] * p.Y + matrix[5]);
        }

        private double PenScale()
        {
            return Math.Sqrt(Math.Abs(matrix[0] * matrix[3] - matrix[1] * matrix[2]));
        }

        private void StrokeSegment(Point a, Point b, Pen pen)
        {
            double half = Math.Max(0.5, pen.Width * PenScale() / 2);
            double dx = b.X - a.X;
            double dy = b.Y - a.Y;
            double length = Math.Sqrt(dx * dx + dy * dy);
            if (length < 1e-9)
            {
                return;
            }

            double nx = -dy / length * half;
            double ny = dx / length * half;
            var quad = new List<Point>
            {
                new Point(a.X + nx, a.Y + ny),
                new Point(b.X + nx, b.Y + ny),
                new Point(b.X - nx, b.Y - ny),
                new Point(a.X - nx, a.Y - ny),
                new Point(a.X + nx, a.Y + ny),
            };
            FillPolygons(new List<List<Point>> { quad }, pen.Color);
        }

        /// <summary>
        /// Even-odd scanline fill, sampling each pixel row at its centre.
        /// </summary>
        private void FillPolygons(List<List<Point>> figures, Color color)
        {
            double minY = double.MaxValue;
            double maxY = double.MinValue;
            foreach (var figure in figures)
            {
                foreach (var p in figure)
                {
                    minY = Math.Min(minY, p.Y);
                    maxY = Math.Max(maxY, p.Y);
                }
            }

            int rowStart = Math.Max(0, (int)Math.Floor(minY));
            int rowEnd = Math.Min(pixelHeight - 1, (int)Math.Ceiling(maxY));
            var crossings = new List<double>();
            for (int row = rowStart; row <= rowEnd; row++)
            {
                double y = row + 0.5;
                crossings.Clear();
                foreach (var figure in figures)
                {
                    int count = figure.Count;
                    if (count < 2)
                    {
                        continue;
                    }

                    for (int i = 0; i < count; i++)
                    {
                        var p1 = figure[i];
                        var p2 = figure[(i + 1) % count];
                        if ((p1.Y <= y && p2.Y > y) || (p2.Y <= y && p1.Y > y))
                        {
                            crossings.Add(p1.X + (y - p1.Y) / (p2.Y - p1.Y) * (p2.X - p1.X));
                        }
                    }
                }

                crossings.Sort();
                for (int i = 0; i + 1 < crossings.Count; i += 2)
                {
                    int colStart = Math.Max(0, (int)Math.Round(crossings[i]));
                    int colEnd = Math.Min(pixelWidth - 1, (int)Math.Round(crossings[i + 1]) - 1);
                    for (int col = colStart; col <= colEnd; col++)
                    {
                        Blend(col, row, color);
                    }
                }
            }
        }

        private void Blend(int x, int y, Color color)
        {
            int index = (y * pixelWidth + x) * 4;
            double alpha = Math.Max(0, Math.Min(1, color.A));
            double destAlpha = pixels[index + 3] / 255.0;
            double outAlpha = alpha + destAlpha * (1 - alpha);
            if (outAlpha <= 0)
            {
                return;
            }

            double[] source = { color.R, color.G, color.B };
            for (int c = 0; c < 3; c++)
            {
                double dest = pixels[index + c] / 255.0;
                double value = (Math.Max(0, Math.Min(1, source[c])) * alpha + dest * destAlpha * (1 - alpha)) / outAlpha;
                pixels[index + c] = (byte)Math.Round(value * 255);
            }

            pixels[index + 3] = (byte)Math.Round(outAlpha * 255);
        }
    }

    /// <summary>
    /// An RGBA image that encodes itself as PNG (8-bit RGBA, no filtering, zlib-compressed).
    /// </summary>
    public class PixelImage : IImage
    {
        private static uint[] crcTable;
        private readonly int width;
        private readonly int height;
        private readonly byte[] pixels;

        public PixelImage(int width, int height, double scale, byte[] pixels)
        {
            this.width = width;
            this.height = height;
            this.pixels = pixels;
            Scale = scale;
        }

        public Size Size => new Size(width / Scale, height / Scale);

        public double Scale { get; private set; }

        public byte[] Pixels => pixels;

        public void SaveAsPng(Stream stream)
        {
            stream.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);

            var header = new byte[13];
            WriteUInt32(header, 0, (uint)width);
            WriteUInt32(header, 4, (uint)height);
            header[8] = 8;
            header[9] = 6;
            WriteChunk(stream, "IHDR", header);

            byte[] compressed;
            using (var buffer = new System.IO.MemoryStream())
            {
                using (var zlib = new ZLibStream(buffer, CompressionLevel.Optimal, true))
                {
                    for (int y = 0; y < height; y++)
                    {
                        zlib.WriteByte(0);
                        zlib.Write(pixels, y * width * 4, width * 4);
                    }
                }

                compressed = buffer.ToArray();
            }

            WriteChunk(stream, "IDAT", compressed);
            WriteChunk(stream, "IEND", new byte[0]);
        }

        private static void WriteChunk(Stream stream, string type, byte[] data)
        {
            var length = new byte[4];
            WriteUInt32(length, 0, (uint)data.Length);
            stream.Write(length, 0, 4);

            var typeBytes = System.Text.Encoding.ASCII.GetBytes(type);
            stream.Write(typeBytes, 0, 4);
            stream.Write(data, 0, data.Length);

            uint crc = Crc(0xFFFFFFFFu, typeBytes);
            crc = Crc(crc, data) ^ 0xFFFFFFFFu;
            var crcBytes = new byte[4];
            WriteUInt32(crcBytes, 0, crc);
            stream.Write(crcBytes, 0, 4);
        }

        private static void WriteUInt32(byte[] target, int offset, uint value)
        {
            target[offset] = (byte)(value >> 24);
            target[offset + 1] = (byte)(value >> 16);
            target[offset + 2] = (byte)(value >> 8);
            target[offset + 3] = (byte)value;
        }

        private static uint Crc(uint crc, byte[] data)
        {
            if (crcTable == null)
            {
                var table = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++)
                    {
                        c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    }

                    table[n] = c;
                }

                crcTable = table;
            }

            foreach (var b in data)
            {
                crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }

            return crc;
        }
    }
}
