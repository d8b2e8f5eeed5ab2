/*
 * Feeds signature text to the static Utilities savers and checks the files they write. BMP and JPG
 * must open with the right format and size, and the PCL output is read row by row against the
 * bitmap that GetBitmap draws from the same text. Each test writes into its own temp folder, which
 * Dispose removes. The reduction is set on the shared hub's Utilities before saving, and the sizes
 * checked are those at a reduction of 50.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace HardwareLibrary.Tests
{
    public class SignatureTests : IDisposable
    {
        // A MagTek signature: Base64 of (x, y) byte pairs, y = 255 lifting the pen.
        static readonly string Signature = "MAIP:" + Convert.ToBase64String(new byte[]
        {
            10, 10, 100, 60, 200, 20, 0, 255, 50, 100, 150, 110, 250, 5
        });

        readonly string _dir = Path.Combine(Path.GetTempPath(), "signatures-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
        }

        [Fact]
        public void Signature_is_saved_as_BMP_JPG_and_PCL_at_the_reduction_asked_for()
        {
            // As the EI server does for SaveSignatureAs*: the request's reduction goes to the hub's
            // Utilities, then the static savers run.
            Hub.Ei.Utilities.SignatureReduction = 50;
            var bmpFile = Path.Combine(_dir, "sig.bmp");
            var jpgFile = Path.Combine(_dir, "sig.jpg");
            var pclFile = Path.Combine(_dir, "sig.pcl");

            Assert.True(Utilities.SaveSignatureAsBmp(Signature, bmpFile));
            using (var bmp = Image.FromFile(bmpFile))
            {
                Assert.Equal(ImageFormat.Bmp.Guid, bmp.RawFormat.Guid);
                // BMP and JPG come out at the same size for the same signature and reduction.
                Assert.Equal(new Size(256, 104), bmp.Size);
            }
            Assert.True(Utilities.SaveSignatureAsJPG(Signature, jpgFile));
            using (var jpg = Image.FromFile(jpgFile))
            {
                Assert.Equal(ImageFormat.Jpeg.Guid, jpg.RawFormat.Guid);
                Assert.Equal(new Size(256, 104), jpg.Size);
            }

            Assert.True(Utilities.SaveSignatureAsPCL(Signature, pclFile));
            // The PCL bits are compared with a fresh bitmap from GetBitmap, so the saver and
            // GetBitmap must draw the same image.
            using (var drawn = Utilities.GetBitmap(Signature))
                AssertPclRowsMatch(File.ReadAllBytes(pclFile), drawn);
        }

        [Fact]
        public void An_Ingenico_signature_of_more_than_a_thousand_bytes_is_saved()
        {
            // Text with no device prefix is read as Ingenico's coordinate bytes, "!!!" one move.
            var file = Path.Combine(_dir, "long.bmp");
            Assert.True(Utilities.SaveSignatureAsBmp(new string('!', 1500), file));
            Assert.True(File.Exists(file));
        }

        [Fact]
        public void A_blank_signature_is_not_saved()
        {
            // A single space counts as blank: false is returned and no file is created.
            Assert.False(Utilities.SaveSignatureAsBmp(" ", Path.Combine(_dir, "blank.bmp")));
            Assert.False(File.Exists(Path.Combine(_dir, "blank.bmp")));
        }

        // Each PCL raster row ("ESC*b<n>W" then n bytes, one bit a pixel, MSB first) must hold
        // exactly the black pixels of the drawn signature.
        static void AssertPclRowsMatch(byte[] pcl, Bitmap drawn)
        {
            var text = Encoding.ASCII.GetString(pcl);
            const string header = "\x1b*r0F\x1b*t0300R\x1b*r1A\x1b&l0E";
            // The fixed header must open the file and the end sequence must close it; the rows are
            // read starting right after the header.
            Assert.StartsWith(header, text);
            Assert.EndsWith("\x1b*rB", text);
            var pos = header.Length;
            var black = 0;
            for (var row = 0; row < drawn.Height; row++)
            {
                Assert.Equal("\x1b*b", text.Substring(pos, 3));
                var w = text.IndexOf('W', pos);
                // n is the decimal byte count between the row escape and W, one bit per pixel
                // rounded up to whole bytes; a width of 250 would give (250 + 7) / 8 = 32.
                var n = int.Parse(text.Substring(pos + 3, w - pos - 3));
                Assert.Equal((drawn.Width + 7) / 8, n);
                for (var x = 0; x < drawn.Width; x++)
                {
                    // Pixel x is in byte x / 8 after the W, at bit 7 - x % 8. For x = 10 that is
                    // byte 1, bit 5.
                    var bit = (pcl[w + 1 + x / 8] >> (7 - x % 8)) & 1;
                    // A pixel counts as black when its red channel is 0.
                    var isBlack = drawn.GetPixel(x, row).R == 0;
                    Assert.True(isBlack == (bit == 1), $"pixel {x},{row}");
                    if (isBlack) black++;
                }
                // pos skips past the n data bytes to the start of the next row.
                pos = w + 1 + n;
            }
            // More than 100 black pixels are required, so an empty drawing whose raster is all
            // zero bits cannot pass.
            Assert.True(black > 100);
        }
    }
}
