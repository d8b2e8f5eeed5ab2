// Stand-in for the PAX POSLink SDK: the signature points the pretend terminal's customer "writes"
// on the pad, and ManageRequest.ConvertSigToPic's drawing of such points into a picture.
// Points are "x,y" joined by '^'; "0,65535" lifts the pen; "~" ends the signature.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.IO;
using System.Linq;
using System.Text;

namespace POSLink
{
    internal static class Signature
    {
        private const string PenUp = "0,65535";

        /// <summary>A signature on the pad (x 15-135, y 20-105): a wavy stroke and an underline, varying with the count.</summary>
        internal static string Points(int count)
        {
            var points = new List<string>();
            var frequency = 0.45 + 0.06 * (count % 7);
            for (int i = 0; i <= 40; i++)
                points.Add($"{15 + i * 3},{60 + (int)Math.Round(25 * Math.Sin(i * frequency) * (1 - i / 80.0))}");
            points.Add(PenUp);
            for (int i = 0; i <= 10; i++)
                points.Add($"{25 + i * 10},{100 + (i + count) % 3}");
            points.Add(PenUp);
            points.Add("~");
            return string.Join("^", points);
        }

        /// <summary>Draws the points in sigFile into a picture of picType at outFile; 0 when written, -1 otherwise.</summary>
        internal static int ToPicture(string sigFile, string picType, string outFile)
        {
            ImageFormat format;
            switch ((picType ?? string.Empty).Trim().TrimStart('.').ToLowerInvariant())
            {
                case "bmp": format = ImageFormat.Bmp; break;
                case "png": format = ImageFormat.Png; break;
                case "jpg":
                case "jpeg": format = ImageFormat.Jpeg; break;
                case "gif": format = ImageFormat.Gif; break;
                default: return -1;
            }

            try
            {
                var strokes = Strokes(File.ReadAllText(sigFile, Encoding.ASCII));
                var all = strokes.SelectMany(s => s).ToList();
                if (all.Count == 0) return -1;

                using (var bitmap = new Bitmap(all.Max(p => p.X) + 10, all.Max(p => p.Y) + 10))
                using (var graphics = Graphics.FromImage(bitmap))
                using (var pen = new Pen(Color.Black, 2f))
                {
                    graphics.Clear(Color.White);
                    foreach (var stroke in strokes)
                    {
                        if (stroke.Count == 1) graphics.FillRectangle(Brushes.Black, stroke[0].X, stroke[0].Y, 2, 2);
                        for (int i = 1; i < stroke.Count; i++) graphics.DrawLine(pen, stroke[i - 1], stroke[i]);
                    }
                    bitmap.Save(outFile, format);
                }
                return 0;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is FormatException ||
                                      e is OverflowException || e is ArgumentException || e is ExternalException)
            {
                return -1;
            }
        }

        /// <summary>The pen strokes in point text; a point that is not two numbers makes the text no signature.</summary>
        private static List<List<Point>> Strokes(string text)
        {
            var strokes = new List<List<Point>>();
            var stroke = new List<Point>();
            foreach (var part in text.Trim().Split('^'))
            {
                if (part == "~") break;
                var xy = part.Split(',');
                if (xy.Length != 2) throw new FormatException("not a signature point: " + part);
                int x = int.Parse(xy[0]), y = int.Parse(xy[1]);
                if (y == 65535)
                {
                    if (stroke.Count > 0) strokes.Add(stroke);
                    stroke = new List<Point>();
                }
                else
                    stroke.Add(new Point(x, y));
            }
            if (stroke.Count > 0) strokes.Add(stroke);
            return strokes;
        }
    }
}
