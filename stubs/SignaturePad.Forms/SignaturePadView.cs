// Stand-in for Xamarin.Controls.SignaturePad.Forms (not served): the pad takes the signer's strokes
// and draws them, black on white, into a PNG image; a blank pad gives no image.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SignaturePad.Forms
{
    public enum SignatureImageFormat
    {
        /// <summary>
        /// This stub offers only Png, unlike SignaturePad, whose SignatureImageFormat also has
        /// Jpeg.
        /// </summary>
        Png
    }

    public class SignaturePadView : View
    {
        private const int Margin = 2;

        /// <summary>
        /// The signature as it is drawn: each stroke is the points the pen passed through.
        /// </summary>
        public IEnumerable<IEnumerable<Point>> Strokes { get; set; } = new List<IEnumerable<Point>>();

        public Image BackgroundImageView { get; } = new Image();

        public void Clear()
        {
            Strokes = new List<IEnumerable<Point>>();
        }

        public Task<Stream> GetImageStreamAsync(SignatureImageFormat format)
        {
            return GetImageStreamAsync(format, true, true);
        }

        /// <summary>
        /// The strokes as a PNG, cropped to the signature or else the size of the pad; null when
        /// nothing is drawn.
        /// </summary>
        public Task<Stream> GetImageStreamAsync(SignatureImageFormat format, bool shouldCrop, bool keepAspectRatio)
        {
            // The format argument is never read here, so the stream always holds a PNG, whereas
            // SignaturePad encodes the image in the format it is asked for.
            var strokes = Strokes.Select(s => s.ToList()).Where(s => s.Count > 0).ToList();
            if (strokes.Count == 0)
            {
                return Task.FromResult<Stream>(null);
            }
            var points = strokes.SelectMany(s => s).ToList();
            var left = shouldCrop ? points.Min(p => p.X) - Margin : 0;
            var top = shouldCrop ? points.Min(p => p.Y) - Margin : 0;
            var width = (int)Math.Ceiling((shouldCrop ? points.Max(p => p.X) + Margin : Math.Max(Width, points.Max(p => p.X) + Margin)) - left) + 1;
            var height = (int)Math.Ceiling((shouldCrop ? points.Max(p => p.Y) + Margin : Math.Max(Height, points.Max(p => p.Y) + Margin)) - top) + 1;
            var pixels = Enumerable.Repeat((byte)255, width * height).ToArray();
            foreach (var stroke in strokes)
            {
                for (var i = 0; i < stroke.Count; i++)
                {
                    var from = stroke[Math.Max(0, i - 1)];
                    DrawLine(pixels, width, height, (int)(from.X - left), (int)(from.Y - top), (int)(stroke[i].X - left), (int)(stroke[i].Y - top));
                }
            }
            return Task.FromResult<Stream>(new MemoryStream(Png(pixels, width, height)));
        }

        private static void DrawLine(byte[] pixels, int width, int height, int x0, int y0, int x1, int y1)
        {
            int dx = Math.Abs(x1 - x0), dy = -Math.Abs(y1 - y0), sx = x0 < x1 ? 1 : -1, sy = y0 < y1 ? 1 : -1, error = dx + dy;
            while (true)
            {
                if (x0 >= 0 && x0 < width && y0 >= 0 && y0 < height)
                {
                    pixels[y0 * width + x0] = 0;
                }
                if (x0 == x1 && y0 == y1)
                {
                    return;
                }
                var e2 = 2 * error;
                if (e2 >= dy) { error += dy; x0 += sx; }
                if (e2 <= dx) { error += dx; y0 += sy; }
            }
        }

        /// <summary>
        /// An 8-bit greyscale PNG of the pixels.
        /// </summary>
        private static byte[] Png(byte[] pixels, int width, int height)
        {
            var raw = new MemoryStream();
            for (var y = 0; y < height; y++)
            {
                raw.WriteByte(0);
                raw.Write(pixels, y * width, width);
            }
            var data = new MemoryStream();
            data.WriteByte(0x78);
            data.WriteByte(0x9C);
            using (var deflate = new DeflateStream(data, CompressionLevel.Optimal, true))
            {
                raw.Position = 0;
                raw.CopyTo(deflate);
            }
            WriteInt(data, Adler32(raw.ToArray()));

            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var header = new MemoryStream();
            WriteInt(header, (uint)width);
            WriteInt(header, (uint)height);
            header.Write(new byte[] { 8, 0, 0, 0, 0 }, 0, 5);
            Chunk(png, "IHDR", header.ToArray());
            Chunk(png, "IDAT", data.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void Chunk(Stream png, string type, byte[] data)
        {
            var typed = type.Select(c => (byte)c).Concat(data).ToArray();
            WriteInt(png, (uint)data.Length);
            png.Write(typed, 0, typed.Length);
            WriteInt(png, Crc32(typed));
        }

        private static void WriteInt(Stream stream, uint value)
        {
            stream.Write(new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value }, 0, 4);
        }

        private static uint Adler32(byte[] bytes)
        {
            uint a = 1, b = 0;
            foreach (var x in bytes)
            {
                a = (a + x) % 65521;
                b = (b + a) % 65521;
            }
            return (b << 16) | a;
        }

        private static uint Crc32(byte[] bytes)
        {
            var crc = 0xFFFFFFFFu;
            foreach (var x in bytes)
            {
                crc ^= x;
                for (var k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
                }
            }
            return ~crc;
        }
    }
}
