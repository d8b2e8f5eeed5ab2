using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;

namespace HardwareLibrary
{
    /// <summary>
    /// Draws the signature an Ingenico RBA device returns: the same compressed points as the other
    /// Ingenico signatures (Utilities.GetValuesFromSignature) without the approval characters mixed
    /// in. 0x70 lifts the pen, a byte in 0x60..0x6F starts a 4-byte absolute point, any other byte a
    /// 3-byte relative move. The strokes are scaled to fit the 512x207 signature box.
    /// </summary>
    public static class IngenicoSignature
    {
        private const int Width = 512;
        private const int Height = 207;

        private static List<List<Point>> _strokes = new List<List<Point>>();

        public static void Load(byte[] data, int length)
        {
            var strokes = new List<List<Point>> { new List<Point>() };
            int x = 0, y = 0;
            length = Math.Min(length, data.Length);
            for (var j = 0; j < length; j++)
            {
                int b = data[j];
                if (b == 0x70)
                {
                    strokes.Add(new List<Point>());
                    x = y = 0;
                }
                else if (b >= 0x60 && b < 0x70)
                {
                    if (j + 3 >= length) break;
                    var last = data[j + 3] - 0x20;
                    x = (((b - 0x60) & 0x0C) << 7) | ((data[j + 1] - 0x20) << 3) | ((last & 0x38) >> 3);
                    y = (((b - 0x60) & 0x03) << 9) | ((data[j + 2] - 0x20) << 3) | (last & 0x07);
                    strokes[strokes.Count - 1].Add(new Point(x, y));
                    j += 3;
                }
                else
                {
                    if (j + 2 >= length) break;
                    var shared = data[j + 2] - 0x20;
                    x += Signed9(((b - 0x20) << 3) | ((shared & 0x38) >> 3));
                    y += Signed9(((data[j + 1] - 0x20) << 3) | (shared & 0x07));
                    if (x >= 0 && y >= 0) strokes[strokes.Count - 1].Add(new Point(x, y));
                    j += 2;
                }
            }
            _strokes = strokes.Where(s => s.Count > 0).ToList();
        }

        private static int Signed9(int value)
        {
            value &= 0x1FF;
            return value >= 0x100 ? value - 0x200 : value;
        }

        /// <summary>The loaded strokes in black on white; the device's y grows upward.</summary>
        public static Bitmap Draw()
        {
            var bitmap = new Bitmap(Width, Height, PixelFormat.Format24bppRgb);
            using (var graphics = Graphics.FromImage(bitmap))
            using (var pen = new Pen(Color.Black, 2.0f))
            {
                graphics.Clear(Color.White);
                var points = _strokes.SelectMany(s => s).ToList();
                if (points.Count == 0) return bitmap;
                var scale = Math.Min((Width - 1) / (double)Math.Max(1, points.Max(p => p.X)),
                                     (Height - 1) / (double)Math.Max(1, points.Max(p => p.Y)));
                foreach (var stroke in _strokes)
                {
                    var scaled = stroke.Select(p => new Point((int)(p.X * scale), Height - 1 - (int)(p.Y * scale))).ToArray();
                    if (scaled.Length == 1)
                        graphics.FillRectangle(Brushes.Black, scaled[0].X, scaled[0].Y, 2, 2);
                    else
                        graphics.DrawLines(pen, scaled);
                }
            }
            return bitmap;
        }
    }
}
