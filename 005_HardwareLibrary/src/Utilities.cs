/*
 * Turns signature strings captured by various PIN pads into bitmaps, and shows them in a dialog or
 * saves them as BMP, JPEG or PCL files. The string's prefix picks the decoder.
 * DetermineSelectedPinpad chooses a pad and strips some prefixes, GetBitmap dispatches to a
 * per-pad drawing routine, and the save methods resize or rasterise the result. The Ingenico path
 * keeps its decoded points, scale bounds and extracted text in static fields:
 * GetValuesFromSignature fills them and IngenicoDraw then reads them, so the two must run in that
 * order. The settings, including the size reduction percentage, are static and shared by every
 * instance; the save methods log failures over MessageBus and return false instead of throwing.
 */
namespace HardwareLibrary
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Threading;
    using ZalraVex.Interface;
    using RentaLia.Interfaces;
    using Messaging;
    using Messaging.Messages;
    using SimpleInjector.Lifestyles;

    /// <summary>
    /// ClassInterfaceType.None generates no class interface for COM, so COM clients reach this
    /// class only through IUtilities.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class Utilities : IUtilities
    {
        #region Constructors

        /// <summary>
        /// The integrator is used only for ShowSignature's error log; the static drawing and saving
        /// methods need no instance.
        /// </summary>
        public Utilities(IEasyIntegrator easyIntegrator)
        {
            _easyIntegrator = easyIntegrator;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Blocks the caller until the dialog closes. Any failure, in resolving the screen, sending
        /// the messages or showing the dialog, is logged and published as a ShowException message
        /// instead of being thrown.
        /// </summary>
        public void ShowSignature(string signature)
        {
            try
            {
                Exception threadError = null;
                var t = new Thread(() =>
                {
                    try
                    {
                     // A thread-scoped lifestyle needs a scope on this new thread, otherwise
                     // resolving IBritetecScreen here would fail.
                     using (ThreadScopedLifestyle.BeginScope(IOC.Kernel.Container))
                    {
                    // The screen is resolved inside the scope, so thread-scoped instances live
                    // until the scope ends, which is after ShowDialog returns.
                    var screen = IOC.Kernel.Container.GetInstance<IBritetecScreen>();
                    // The signature text is published first, then the progress label, and both go
                    // out after the screen instance has been resolved and before the dialog opens.
                    MessageBus.Send(new SignatureCaptured {Signature = signature});
                    MessageBus.Send(new UpdateProgressLabel {Text = "Display Signature"});
                    screen.ShowDialog();
                    }
                    }
                    catch (Exception e)
                    {
                        threadError = e;
                    }

                }) {IsBackground = false};

                // SetApartmentState must be called before Start; once the thread is running it
                // throws.
                t.SetApartmentState(ApartmentState.STA);
                t.Start();
                // Exceptions thrown inside the thread body are captured there and rethrown after
                // Join, so they reach the surrounding try.
                t.Join();
                if (threadError != null) throw threadError;
            }
            catch (Exception ex)
            {
                // Sig could not be displayed
                this._easyIntegrator.Log.log($"Exception in Utilities.ShowSignature : {ex.Message}", Verbosity.error);
                // The caller never sees the exception; the message wraps only the original message
                // text, not the exception itself.
                MessageBus.Send(new ShowException
                {
                    Exception = new Exception($"Unable to show signature. Probably wrong format. Error {ex.Message}")
                });
            }
        }
        /// <summary>
        /// Returns false for a blank signature or any exception, and true once the file is written.
        /// The pad is detected once here and passed to GetBitmap, because detection may strip the
        /// prefix, and detecting again on the stripped string would pick another pad.
        /// </summary>
        public static bool SaveSignatureAsBmp(string signature, string fileName)
        {
            MessageBus.Send(new LogMessage {Text = $"Saving signature as BMP to file: {fileName}"});

            if (!ValidateSignature(signature)) return false;

            short bmpXSize;
            short bmpYSize;
            var bmpPicMult = 40; // Displayed bmp with values we have is wrong.  We need to multiply by 40.  40 is experimental.

            try
            {
                // For example, "MAIP:" data stripped to its payload no longer starts with a known
                // prefix, so a second detection would class it as Ingenico.
                SelectedPINPad Pinpad = DetermineSelectedPinpad(ref signature);
                // The name is resolved against the original working directory, and a missing
                // parent directory is created so that Save does not fail on a new folder.
                var path = FilePathHelper.GetPathFromOriginalWorkingDirectory(fileName);

                DirectoryInfo parentDirectory = Directory.GetParent(path);
                if (!Directory.Exists(parentDirectory.FullName))
                    Directory.CreateDirectory(parentDirectory.FullName);

                using (var bitmap = GetBitmap(signature, Pinpad))
                {
                    // An out-of-range value is written back to the shared static: 150 becomes 60
                    // for every later reader. Exactly 100 passes but yields a 0-pixel size, so the
                    // Bitmap constructor throws and the method returns false.
                    if (m_SignatureReduction < 0 || m_SignatureReduction > 100) m_SignatureReduction = 60;
                    var sigWidth = GetPictureBoxWidth(Pinpad);
                    // Example: the default width 512 at 60% reduction gives 512 * 0.4 = 204.8,
                    // stored as 205; the height keeps the drawing's proportions, 207 giving 82.8,
                    // stored as 83.
                    bmpXSize = Convert.ToInt16(sigWidth * (1 - m_SignatureReduction / 100d));
                    // Convert.ToInt16 rounds halves to even, so a height of 82.5 would be stored
                    // as 82.
                    bmpYSize = Convert.ToInt16(sigWidth * (double)bitmap.Height / bitmap.Width * (1 - m_SignatureReduction / 100d));
                    var size = new Size(bmpXSize, bmpYSize);
                    using (var defaultPbxBitmap = new Bitmap(bmpXSize, bmpYSize, PixelFormat.Format24bppRgb))
                    {
                        using (var graphics = Graphics.FromImage(defaultPbxBitmap))
                        {
                            graphics.ScaleTransform(bmpPicMult, bmpPicMult);
                            graphics.DrawImage(defaultPbxBitmap, new Point(0, 0));

                            // Bitmap(Image, Size) resamples the decoded drawing to the reduced
                            // size, and this copy is the image written to disk.
                            using (var copy = new Bitmap(bitmap, size)) copy.Save(path, ImageFormat.Bmp);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Sig could not be saved
                MessageBus.Send(new LogMessage {Text = $"Exception in Utilities.SaveSignatureAsBmp : {ex.Message}"});
                return false;
            }
            return true;
        }

        private static int HexToDecimal(string hex)
        {
            // Parses the fixed hex literals of the decoder, e.g. "70" gives 112 and "0C" gives 12.
            return int.Parse(hex, NumberStyles.HexNumber);
        }
        /// <summary>
        /// Deletes twelve characters: at step i it removes index _primes[i]-1 of the already
        /// shortened string, or the last character once the string is too short. Each removal
        /// shifts later characters left, so the removed ones sit at original indices 0, 3, 6, 9,
        /// 14, 17, 22, 25, 30, 37, 40 and 47. These are the same indices that GetApproval reads.
        /// </summary>
        private static string GetRawSignature(string signature)
        {
            var rawSignature = signature;

            try
            {
                for (var i = 0; i < 12; i++)
                {
                    if (rawSignature.Length > _primes[i])
                        rawSignature = rawSignature.Remove(_primes[i] - 1, 1);
                    else
                        rawSignature = rawSignature.Remove(rawSignature.Length - 1, 1);
                }
            }
            catch (Exception e)
            {
                // Inputs of twelve characters or fewer end up empty; with fewer than twelve,
                // Remove(-1, 1) throws on the emptied string and this returns string.Empty.
                MessageBus.Send(new LogMessage
                {
                    Text = $"Exception in Utilities.GetRawSignature - {e.Message}"
                });
                return string.Empty;
            }
            return rawSignature;
        }

        /// <summary>
        /// Collects the characters at index _primes[i] + i - 1 of the unmodified string (0, 3, 6,
        /// 9, 14 … 47) and skips indices past the end. IngenicoDraw prints the result under the
        /// strokes.
        /// </summary>
        private static string GetApproval(string signature)
        {
            var approved = "";
            for (var i = 0; i < 12; i++)
                if (signature.Length > _primes[i] + (i - 1))
                    approved += signature[_primes[i] + (i - 1)].ToString();
            return approved;
        }

        /// <summary>
        /// Fills the static x/y arrays with decoded points and sets the fixed scale bounds 0..1899
        /// by 0..383. A -11/-11 pair marks the start of the list and each pen lift. Both arrays
        /// hold at least 1000 entries and grow with longer input.
        /// </summary>
        private static void GetValuesFromSignature(string signature)
        {
            var hexRow = "";
            var allPoints = "";
            // The arrays are sized past the input length, so the unchecked look-ahead reads in the
            // loop stay inside the buffer and land on zeros.
            var buffer = new int[Math.Max(1000, signature.Length + 3)];

            x = new int[Math.Max(1000, signature.Length + 2)];
            y = new int[Math.Max(1000, signature.Length + 2)];


            // Both calls read the original string: one drops the twelve interleaved characters,
            // leaving coordinate data, and the other keeps only them.
            var rawSignature = GetRawSignature(signature);
            approval = GetApproval(signature);

            int tempX, tempY, tempX1, tempX2, tempY1, tempY2, numElements;
            short tempSignedByteX, tempSignedByteY;
            tempY = 0;
            tempX = 0;
            numElements = rawSignature.Length;
            for (var ndx = 0; ndx < numElements; ndx++)
            {
                // Each char is narrowed to its low byte.
                buffer[ndx] = (byte)rawSignature[ndx];
            }

            _numPoints = 0;
            x[_numPoints] = -11;
            y[_numPoints] = -11;
            _numPoints++;

            var hexLength = numElements;
            // The first byte of each record picks its type. 0x70 lifts the pen, 0x60..0x6F starts
            // a 4-byte absolute point, and any other byte starts a 3-byte relative move. The
            // in-branch increments plus the loop's j++ consume exactly one record per pass.
            for (var j = 0; j < hexLength; j++)
            {
                hexRow = hexRow + buffer[j] + ",";
                if (buffer[j] == HexToDecimal("70"))
                {
                    // A pen lift also resets the running position to 0, so relative moves after it
                    // count from the origin until an absolute point arrives.
                    x[_numPoints] = -11;
                    y[_numPoints] = -11;
                    allPoints = allPoints + x[_numPoints] + "/" + y[_numPoints] + ",";
                    _numPoints++;
                    tempY = 0;
                    tempX = 0;
                }
                else
                {
                    // Absolute point example: bytes 0x61, 0x30, 0x28, 0x2B give x = (1 & 0x0C) <<
                    // 7 | 16 << 3 | (11 & 0x38) >> 3 = 129 and y = (1 & 0x03) << 9 | 8 << 3 | (11
                    // & 0x07) = 579.
                    if (buffer[j] >= HexToDecimal("60") && buffer[j] < HexToDecimal("70"))
                    {
                        tempX1 = buffer[j] - HexToDecimal("60");
                        tempX1 &= HexToDecimal("0C");
                        tempX1 <<= 7;
                        // Reads j+1..j+3 without a bounds check, so a truncated trailing group
                        // reads the buffer's zero padding.
                        tempX2 = buffer[j + 1] - HexToDecimal("20");
                        tempX2 <<= 3;
                        tempX = buffer[j + 3] - HexToDecimal("20");
                        tempX &= HexToDecimal("38");
                        tempX >>= 3;

                        // From here on tempY carries the x coordinate and tempX the y coordinate,
                        // whatever their names. Both also hold the running position that relative
                        // moves add to.
                        tempY = tempX1 | tempX2 | tempX;

                        tempY1 = buffer[j] - HexToDecimal("60");
                        tempY1 &= HexToDecimal("03");
                        tempY1 <<= 9;
                        tempY2 = buffer[j + 2] - HexToDecimal("20");
                        tempY2 <<= 3;
                        tempX = buffer[j + 3] - HexToDecimal("20");
                        tempX &= HexToDecimal("07");

                        tempX = tempY1 | tempY2 | tempX;
                        // This skips the three operand bytes; with the loop's increment the record
                        // is four bytes long.
                        j += 3;
                        x[_numPoints] = tempY;
                        y[_numPoints] = tempX;
                        allPoints = allPoints + x[_numPoints] + "/" + y[_numPoints] + ",";
                        _numPoints++;
                    }
                    else
                    {
                        // Relative move: dx comes from byte j and bits 3..5 of byte j+2, and dy
                        // comes from byte j+1 and bits 0..2 of byte j+2.
                        tempX1 = buffer[j] - HexToDecimal("20");
                        tempX1 <<= 3;
                        tempX2 = buffer[j + 2] - HexToDecimal("20");
                        tempX2 &= HexToDecimal("38");
                        tempX2 >>= 3;

                        tempSignedByteX = (short)(tempX1 | tempX2);
                        // Shifting the short left and then right by 7 sign-extends the 9-bit
                        // value. Bytes 0x5F and 0x38 give 63 << 3 | 3 = 507, which becomes 507 -
                        // 512 = -5, while 0x21 and 0x28 give +9.
                        tempSignedByteX <<= 7;
                        tempSignedByteX >>= 7;
                        j++;
                        tempX1 = buffer[j] - HexToDecimal("20");
                        tempX1 <<= 3;
                        tempX2 = buffer[j + 1] - HexToDecimal("20");
                        tempX2 &= HexToDecimal("07");
                        tempSignedByteY = (short)(tempX1 | tempX2);

                        tempSignedByteY <<= 7;
                        tempSignedByteY >>= 7;
                        // j now stands on byte j+1 of the record; the loop's increment moves past
                        // byte j+2, making a three-byte record.
                        j++;

                        tempY = tempY + tempSignedByteX;
                        tempX = tempX + tempSignedByteY;
                        // A move that takes the position below zero still updates it but adds no
                        // point, so a later move can bring it back into range.
                        if (tempY >= 0 && tempX >= 0)
                        {
                            x[_numPoints] = tempY;
                            y[_numPoints] = tempX;
                            allPoints = allPoints + x[_numPoints] + "/" + y[_numPoints] + ",";
                            _numPoints++;
                        }
                    }
                }
            }

            // The bounds are fixed whatever points were decoded; GetBitmap raises neither bound
            // but replaces both maxima for the iSC250 after this call.
            xMin = 0;
            yMin = 0;
            xMax = 1899;
            yMax = 383;
        }

        /// <summary>
        /// Callers in this class dispose the returned bitmap, and null comes back for Acculynk,
        /// LanePro and unmatched pads. With pinpad None the pad is detected here, which may strip a
        /// prefix from the local copy of signature. An explicit pad expects a string that
        /// DetermineSelectedPinpad has already handled. Bad base64 or bad numbers throw to the
        /// caller.
        /// </summary>
        public static Bitmap GetBitmap(string signature, SelectedPINPad pinpad = SelectedPINPad.None)
        {
            if (pinpad == SelectedPINPad.None)
                pinpad = DetermineSelectedPinpad(ref signature);

            switch (pinpad)
            {
                // a920
                case SelectedPINPad.A920:
                    return PaxDraw(signature);
                // Clover
                case SelectedPINPad.Clover:
                    return CloverDraw(signature);
                // Ingenico
                case SelectedPINPad.Ingenico:
                    // iSC250 data is base64 behind its prefix; the decoded text may still be
                    // RBADevice data or plain coordinate text, so the checks below run on the
                    // decoded string.
                    var is250 = signature.StartsWith(ISC250PRESIG);
                    if (is250)
                        signature = Encoding.UTF8.GetString(Convert.FromBase64String(signature.Substring(ISC250PRESIG.Length)));
                    if (signature.StartsWith(RBADEVICEPRESIG))
                    {
                        // RBADevice data is decoded a second time and handed to IngenicoSignature,
                        // which draws it itself; the static point arrays are left untouched on
                        // this path.
                        signature = Encoding.UTF8.GetString(Convert.FromBase64String(signature.Substring(RBADEVICEPRESIG.Length)));
                        byte[] signatureBytes = System.Text.ASCIIEncoding.ASCII.GetBytes(signature);
                        IngenicoSignature.Load(signatureBytes, signature.Length);
                        return IngenicoSignature.Draw();
                    }

                    if (StaticMethods.IsBase64String(signature))
                        signature = Encoding.UTF8.GetString(Convert.FromBase64String(signature));
                    // This must come before IngenicoDraw, because it fills the static points,
                    // bounds and approval text that IngenicoDraw reads.
                    GetValuesFromSignature(signature);
                    if (is250)
                    {
                        // signature coordinates from the iSC250 is based off of 150x450, not 207x512 like the other Ingenicos
                        xMax = 450;
                        yMax = 150;
                    }
                    return IngenicoDraw();
                //"MAIP:":
                case SelectedPINPad.Magtek:
                    return MagtekDraw(signature);
                // TranslinkBase64Signature
                case SelectedPINPad.VantivEncryptedDevice:
                    // A GDI+ Bitmap loaded from a stream needs that stream for its whole lifetime,
                    // so a copy is returned and the stream and the loaded bitmap are disposed
                    // here.
                    using (var ms = new MemoryStream())
                    {
                        var asByte = Convert.FromBase64String(signature);
                        ms.Write(asByte, 0, asByte.Length);
                        ms.Position = 0;
                        using (var bitmap = new Bitmap(ms))
                            return new Bitmap(bitmap);
                    }
                // A null result makes each save method throw inside its try when it sizes or
                // copies the bitmap, so the save returns false.
                case SelectedPINPad.Acculynk:
                case SelectedPINPad.LanePro:
                default:
                    return null;
            }
        }

        /// <summary>
        /// Maps a decoded x onto 0..512 across xMin..xMax. The division is integer arithmetic, so
        /// the value is truncated: with bounds 0..1899, x = 950 gives 486400 / 1899 = 256.
        /// </summary>
        private static int ScaleX(int xVal)
        {
            return Convert.ToInt16(Math.Round((double)(DefaultPictureBoxWidth * (xVal - xMin) / (xMax - xMin))));
        }

        /// <summary>
        /// Maps y the same way onto 0..207. With bounds 0..383, y = 192 gives 39744 / 383 = 103;
        /// with the iSC250 bounds 0..150, y = 75 gives 15525 / 150 = 103.
        /// </summary>
        private static int ScaleY(int yVal)
        {
            return Convert.ToInt16(Math.Round((double)(DefaultPictureBoxHeight * (yVal - yMin) / (yMax - yMin))));
        }

        /// <summary>
        /// Draws the static point list on a new white 512 x 207 canvas and prints the approval text
        /// at (1, 177) in 18-point sans serif. Consecutive points are joined, and each -11
        /// separator starts a new stroke. With only the leading separator (_numPoints of 1 or less)
        /// it returns the blank canvas with no text.
        /// </summary>
        private static Bitmap IngenicoDraw()
        {
            var defaultPbxBitmap = new Bitmap(DefaultPictureBoxWidth, DefaultPictureBoxHeight, PixelFormat.Format24bppRgb);

            using (var graphics = Graphics.FromImage(defaultPbxBitmap))
            {
                graphics.Clear(Color.White);

                using (var pen = new Pen(Color.Black, 2.0f))
                {
                    if (x != null && _numPoints > 1 && pen != null)
                    {
                        // Index 0 is the leading separator, so the first stroke starts from index
                        // 1.
                        int preX = ScaleX(x[1]);
                        // Y is flipped: a scaled 0 lands at 207 and the top bound at 0, so a
                        // larger decoded y is drawn higher.
                        int preY = DefaultPictureBoxHeight - ScaleY(y[1]);
                        for (var i = 2; i < _numPoints; i++)
                        {
                            // A separator draws nothing and moves the stroke start to the
                            // following point; the next pass then draws a zero-length segment to
                            // that same point.
                            if (x[i] == -11 && y[i] == -11)
                            {
                                if (i < _numPoints)
                                {
                                    // A separator at the last index reads x[i+1], which is still
                                    // inside the array but holds a stale value.
                                    preX = ScaleX(x[i + 1]);
                                    preY = DefaultPictureBoxHeight - ScaleY(y[i + 1]);
                                }
                            }
                            else
                            {
                                graphics.DrawLine(pen, preX, preY, ScaleX(x[i]), DefaultPictureBoxHeight - ScaleY(y[i]));
                                preX = ScaleX(x[i]);
                                preY = DefaultPictureBoxHeight - ScaleY(y[i]);
                            }
                        }

                        // Moved the approval statement to this ingenico section only
                        graphics.DrawString(approval,
                            new Font(FontFamily.GenericSansSerif, 18),
                            new SolidBrush(Color.Black), 1, 177);

                        graphics.Save();
                    }
                }
            }
            return defaultPbxBitmap;
        }

        /// <summary>
        /// Reads the base64 payload as byte pairs (x, y), each 0..255, and joins each point to the
        /// previous one on a 512 x 207 canvas scaled by 1.6, so (100, 50) lands at (160, 80). A Y
        /// of 255 at either end suppresses that segment. Fewer than two bytes, or an odd count,
        /// makes an index throw.
        /// </summary>
        private static Bitmap MagtekDraw(string signature)
        {
            var defaultPbxBitmap = new Bitmap(DefaultPictureBoxWidth, DefaultPictureBoxHeight);
            var imageBytes = Convert.FromBase64String(signature);

            var graphics = Graphics.FromImage(defaultPbxBitmap);
            graphics.ScaleTransform(PCL_SHOW_SCALE, PCL_SHOW_SCALE);
            graphics.Clear(Color.White);
            using (var pen = new Pen(Color.Black, 1.0f))
            {
                var prevPoint = new Point(imageBytes[0], imageBytes[1]);
                var curPoint = new Point();

                var i = 0x2;
                while (i < imageBytes.Length)
                {
                    curPoint = new Point(imageBytes[i], imageBytes[i + 1]);
                    if (curPoint.Y != 255 && prevPoint.Y != 255)
                    {
                        graphics.DrawLine(pen, prevPoint, curPoint);
                    }
                    prevPoint = curPoint;
                    i += 2;
                }
            }
            return defaultPbxBitmap;
        }

        /// <summary>
        /// Order matters. The PAX prefixes come first, and while IsPaxAndroidDevice() is true every
        /// string is classed A920, whatever its prefix. Only the Magtek and TransLink prefixes are
        /// stripped through ref; PAX and Clover strings keep theirs because their drawing methods
        /// read them. Any other string is Ingenico unless it ends with ",65535^~".
        /// </summary>
        private static SelectedPINPad DetermineSelectedPinpad(ref string signature)
        {
            // The prefix decides the pad, so after a switch between two PIN pads a signature is not
            // displayed as the other pad's.
            if (signature.StartsWith(MT30PRESIG) || signature.StartsWith(D210PRESIG) || signature.StartsWith(Q30PRESIG) || StaticMethods.IsPaxAndroidDevice())
            {
                return SelectedPINPad.A920;
            }
            else if (signature.StartsWith(CLOVERPRESIG) || signature.StartsWith(CLOVERPNGPRESIG))
            {
                return SelectedPINPad.Clover;
            }
            else if (signature.StartsWith(PRESIGNATURE))
            {
                // Magtek coordinates don't need all of the translation functions below, just need to take the pure signature and display it.
                signature = signature.Substring(PRESIGNATURE.Length);
                return SelectedPINPad.Magtek;
            }
            else if (signature.StartsWith(PRECIDIAPRESIG))
            {
                signature = signature.Substring(PRECIDIAPRESIG.Length);
                return SelectedPINPad.VantivEncryptedDevice;
            }
            return signature.EndsWith(",65535^~") ? SelectedPINPad.LanePro : SelectedPINPad.Ingenico;
        }

        /// <summary>
        /// Writes the bitmap as a 1-bit raster. The fixed start text comes first, then each row as
        /// a header carrying that row's byte count followed by getLine's packed bytes, then the end
        /// text. FileMode.Create replaces an existing file.
        /// </summary>
        private static void WritePclFile(Bitmap bitmapToConvert, string fileName)
        {
            // Works on a copy, so the caller's bitmap is only read.
            using (var bitmap = new Bitmap(bitmapToConvert))
            {
                // The path is sanitised before it is resolved against the original working
                // directory, and the parent directory is created if it is missing.
                fileName = fileName.SanitizePath();
                var path = FilePathHelper.GetPathFromOriginalWorkingDirectory(fileName);

                DirectoryInfo parentDirectory = Directory.GetParent(path);
                if (!Directory.Exists(parentDirectory.FullName))
                    Directory.CreateDirectory(parentDirectory.FullName);

                var signatureStart = "\x1b*r0F\x1b*t0300R\x1b*r1A\x1b&l0E";
                var signatureEnd = "\x1b*rB";

                using (var fs = new FileStream(path, FileMode.Create, FileAccess.Write))
                using (var bw = new BinaryWriter(fs))
                {
                    WriteString(bw, signatureStart);
                    for (int i = 0; i < bitmap.Height; i++)
                    {
                        byte[] data = getLine(bitmap, i);
                        // A 512-pixel row packs into 64 bytes, so its header is the escape
                        // character followed by "*b64W".
                        string line = "\x1b*b" + data.Length + "W";
                        WriteString(bw, line);
                        bw.Write(data);
                    }
                    WriteString(bw, signatureEnd);
                    bw.Close();
                }
            }
        }

        /// <summary>
        /// The prefix up to and including the first colon picks the canvas size and the x scale.
        /// Unlisted prefixes such as "MT30:" use 512 x 207 with x doubled. A string with no colon
        /// gives an empty prefix, falls into that default, and is decoded whole.
        /// </summary>
        private static Bitmap PaxDraw(string signature)
        {
            var preFix = signature.Substring(0, signature.IndexOf(":") + 1);
            double xScale;
            int width, height;
            switch (preFix)
            {
                case D210PRESIG:
                    xScale = 1;
                    width = DefaultPictureBoxWidth;
                    height = DefaultPictureBoxHeight;
                    break;
                case A35PRESIG:
                    xScale = 1;
                    width = A35PictureBoxWidth;
                    height = A35PictureBoxHeight;
                    break;
                case A35RCPRESIG:
                    xScale = 1;
                    width = A35RapidConnectPictureBoxWidth;
                    height = A35RapidConnectPictureBoxHeight;
                    break;
                case A920PRESIG:
                    xScale = 1;
                    width = A920PictureBoxWidth;
                    height = A920PictureBoxHeight;
                    break;
                case A920RCPRESIG:
                    xScale = 1;
                    width = A920RapidConnectPictureBoxWidth;
                    height = A920RapidConnectPictureBoxHeight;
                    break;
                case ARIES6PRESIG:
                    xScale = 1;
                    width = Aries6PictureBoxWidth;
                    height = Aries6PictureBoxHeight;
                    break;
                case ARIES6RCPRESIG:
                    xScale = 1;
                    width = Aries6RapidConnectPictureBoxWidth;
                    height = Aries6RapidConnectPictureBoxHeight;
                    break;
                case ARIES8PRESIG:
                    xScale = 1;
                    width = Aries8PictureBoxWidth;
                    height = Aries8PictureBoxHeight;
                    break;
                case ARIES8RCPRESIG:
                    xScale = 1;
                    width = Aries8RapidConnectPictureBoxWidth;
                    height = Aries8RapidConnectPictureBoxHeight;
                    break;
                case Q30PRESIG:
                    xScale = 1;
                    width = Q30PictureBoxWidth;
                    height = Q30PictureBoxHeight;
                    break;
                //older pax
                default:
                    xScale = _mt30XMultiplier;
                    width = DefaultPictureBoxWidth;
                    height = DefaultPictureBoxHeight;
                    break;
            }

            var pView = new List<String>();
            // The payload is base64 UTF-8 text. Splitting on '^' and then ',' flattens it into
            // alternating x and y tokens, with "~" as a token of its own:
            // "10,20,30,40^65535,65535^~" becomes 10, 20, 30, 40, 65535, 65535, ~.
            var fullString = Encoding.UTF8.GetString(Convert.FromBase64String(signature.Substring(preFix.Length)));
            var bufferList = fullString.Split('^').ToList();

            foreach (var s in bufferList)
            {
                pView.AddRange(s.Split(','));
            }

            var result = new Bitmap(width, height);
            var graphics = Graphics.FromImage(result);
            // Drawing is scaled by 1.6, so on a 512 x 207 canvas only points up to about 320 x 129
            // are visible.
            graphics.ScaleTransform(PCL_SHOW_SCALE, PCL_SHOW_SCALE);
            graphics.Clear(Color.White);
            using (var pen = new Pen(Color.Black, 1.5f))
            {
                // The first pair is the starting point. Fewer than two tokens, or a non-numeric
                // token, throws to the caller.
                var prePoint = new Point((int)Math.Round(int.Parse(pView[0]) * xScale, MidpointRounding.AwayFromZero), int.Parse(pView[1]));
                var i = 2;
                // Tracing the example at x scale 1: (10,20) to (30,40) is drawn and (30,40) to
                // (65535,65535) is not. Then the pair after the 65535 point is skipped, which here
                // passes the end and stops the loop.
                while (i < pView.Count)
                {
                    // After a point holding 65535 the next pair is skipped as well, so it never
                    // becomes the start of a segment.
                    if (prePoint.X == 65535 || prePoint.Y == 65535)
                    {
                        i = i + 2;
                    }
                    if (i >= pView.Count)
                    {
                        // i is already past the end, so this continue ends the loop.
                        continue;
                    }
                    // A "~" token, or an x with no y after it, skips two tokens and leaves the
                    // start point unchanged.
                    if (pView[i] == "~" || i + 1 >= pView.Count || pView[i + 1] == "~")
                    {
                        i = i + 2;
                        continue;
                    }
                    var curPoint = new Point((int)Math.Round(int.Parse(pView[i]) * xScale, MidpointRounding.AwayFromZero), int.Parse(pView[i + 1]));

                    // A 0 or 65535 at either end suppresses the segment, but the point still
                    // becomes the next start.
                    if (curPoint.Y != 0 && curPoint.X != 0
                        && curPoint.Y != 65535 && curPoint.X != 65535
                        && prePoint.Y != 0 && prePoint.X != 0
                        && prePoint.Y != 65535 && prePoint.X != 65535)
                    {
                        graphics.DrawLine(pen, prePoint, curPoint);
                    }
                    prePoint = curPoint;
                    i = i + 2;
                }
            }
            return result;
        }

        /// <summary>
        /// "CLOVERPNG:" data is an image that is decoded and colour-inverted. "CLOVER:" data is a
        /// stream of Int32 values: version, width, stroke count, then for each stroke a point count
        /// and its x, y pairs. The version and width are read only to advance the stream.
        /// </summary>
        private static Bitmap CloverDraw(string signature)
        {
            var xScale = 0.25;

            var isClover3 = signature.StartsWith(CLOVERPNGPRESIG);

            var cloverSignature = isClover3 ? signature.Substring(CLOVERPNGPRESIG.Length) : signature.Substring(CLOVERPRESIG.Length);
            var fullString = Convert.FromBase64String(cloverSignature);

            var strokesCollection = new List<List<Point>>();
            using (var memoryStream = new MemoryStream(fullString))
            {
                if (isClover3)
                {
                    var image = Image.FromStream(memoryStream);
                    // The Bitmap copy is made before the using block closes the stream that the
                    // decoded image depends on.
                    return InvertBitmapColors(new Bitmap(image));
                }
                using (BinaryReader reader = new BinaryReader(memoryStream))
                {
                    // BinaryReader reads each Int32 little-endian; a truncated stream throws
                    // EndOfStreamException to the caller.
                    var version = reader.ReadInt32();
                    var width = reader.ReadInt32(); // width
                    var strokesCount = reader.ReadInt32();
                    for (var i = 0; i < strokesCount; i++)
                    {
                        var stroke = new List<Point>();
                        var pointsCount = reader.ReadInt32();
                        for (var j = 0; j < pointsCount; j++)
                        {
                            stroke.Add(new Point(reader.ReadInt32(), reader.ReadInt32()));
                        }
                        strokesCollection.Add(stroke);
                    }
                }
            }

            // The canvas is 286 x 207. The 1.6 drawing scale on top of the 0.25 point factor gives
            // a net 0.4, so (1000, 400) is drawn at (400, 160).
            var result = new Bitmap(GetPictureBoxWidth(SelectedPINPad.Clover), DefaultPictureBoxHeight);
            var g = Graphics.FromImage(result);
            g.ScaleTransform(PCL_SHOW_SCALE, PCL_SHOW_SCALE);
            g.Clear(Color.White);
            using (var pen = new Pen(Color.Black, 1.5f))
            {
                foreach (var stroke in strokesCollection)
                {
                    // A one-point stroke becomes a 2 x 2 ellipse at that point; an empty stroke
                    // draws nothing.
                    if (stroke.Count == 1)
                    {
                        var cientPoint = stroke[0];
                        var serverPoint = new Rectangle(new Point(cientPoint.X, cientPoint.Y), new Size(2, 2));
                        g.DrawEllipse(pen, serverPoint);
                    }
                    else if (stroke.Count > 1)
                    {
                        for (var i = 1; i < stroke.Count; i++)
                        {
                            var cientPoint1 = stroke[i - 1];
                            var cientPoint2 = stroke[i];
                            var serverPoint1 = new Point
                            {
                                X = (int)(cientPoint1.X * xScale),
                                Y = (int)(cientPoint1.Y * xScale)
                            };
                            var serverPoint2 = new Point
                            {
                                X = (int)(cientPoint2.X * xScale),
                                Y = (int)(cientPoint2.Y * xScale)
                            };
                            g.DrawLine(pen, serverPoint1, serverPoint2);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Inverts each RGB channel in place and returns the same object, e.g. white (255, 255,
        /// 255) becomes black. Color.FromArgb with three values sets alpha to 255, so transparency
        /// is lost.
        /// </summary>
        private static Bitmap InvertBitmapColors(Bitmap bitmap)
        {
            var workingBitmap = bitmap;
            Color c;
            for (var i = 0; i < workingBitmap.Width; i++)
            {
                for (var j = 0; j < workingBitmap.Height; j++)
                {
                    c = workingBitmap.GetPixel(i, j);
                    workingBitmap.SetPixel(i, j, Color.FromArgb(255 - c.R, 255 - c.G, 255 - c.B));
                }
            }
            return workingBitmap;
        }
        /// <summary>
        /// Unlike the BMP and JPEG savers, this writes the bitmap at its full decoded size with no
        /// reduction, and the pad is detected inside GetBitmap. Returns false for a blank signature
        /// or any exception.
        /// </summary>
        public static bool SaveSignatureAsPCL(string signature, string fileName)
        {
            if (!ValidateSignature(signature)) return false;

            try
            {
                using (var bitmap = GetBitmap(signature))
                {
                    WritePclFile(bitmap, fileName);
                }
            }
            catch (Exception ex)
            {
                // Sig could not be saved
                MessageBus.Send(new LogMessage {Text = $"Exception in Utilities.SaveSignatureAsPCL : {ex.Message}"});
                return false;
            }
            return true;
        }

        /// <summary>
        /// Packs one row into 1 bit per pixel, MSB first, with a pixel set where red is 0. Each
        /// byte is stored when its 8-pixel block (or the row) ends.
        /// </summary>
        private static byte[] getLine(Bitmap bitmap, int row)
        {
            // The row width is rounded up to whole bytes. Width 10 pads to 16 and gives 2 bytes:
            // pixels 0..7 go in byte 0, and pixels 8 and 9 go in the top two bits of byte 1.
            var bitmapWidth = bitmap.Width;
            var mod = bitmap.Width%8;
            if (mod > 0)
                bitmapWidth += (8 - mod);

            var imageWidth = bitmapWidth/8;
            var data = new byte[imageWidth];

            byte octet = 0;
            var testValue = 0x80;
            var pointer = 0;
            for (var x = 0; x < bitmap.Width; x++)
            {
                if (bitmap.GetPixel(x, row).R == 0)
                    octet += (byte) testValue;
                testValue /= 2;
                if (x%8 == 7 || x == bitmap.Width - 1)
                {
                    data[pointer] = octet;
                    octet = 0;
                    testValue = 0x80;
                    pointer++;
                }
            }
            return data;
        }

        /// <summary>
        /// BinaryWriter.Write(char) uses the writer's UTF-8 encoding, so ASCII text becomes one
        /// byte per char; Write(string) would prepend a length prefix.
        /// </summary>
        private static void WriteString(BinaryWriter bw, string s)
        {
            foreach (var c in s)
            {
                bw.Write(c);
            }
        }
        /// <summary>
        /// Follows the same steps as SaveSignatureAsBmp but resamples straight to the reduced size
        /// and saves as JPEG. For Clover the width base is 286, so a 60% reduction gives 114.4,
        /// stored as 114, and a 286 x 207 drawing gets a height of 82.8, stored as 83.
        /// </summary>
        public static bool SaveSignatureAsJPG(string signature, string fileName)
        {
            MessageBus.Send(new LogMessage {Text = $"Saving signature as JPG to file: {fileName}"});

            if (!ValidateSignature(signature)) return false;
            short jpgXSize;
            short jpgYSize;

            try
            {
                // Detection also sets the width base: 286 for Clover and 512 for every other pad.
                SelectedPINPad selectedPinpad = DetermineSelectedPinpad(ref signature);
                var path = FilePathHelper.GetPathFromOriginalWorkingDirectory(fileName);

                DirectoryInfo parentDirectory = Directory.GetParent(path);
                if (!Directory.Exists(parentDirectory.FullName))
                    Directory.CreateDirectory(parentDirectory.FullName);

                using (var bitmap = GetBitmap(signature, selectedPinpad))
                {
                    if (m_SignatureReduction < 0 || m_SignatureReduction > 100) m_SignatureReduction = 60;
                    var sigWidth = GetPictureBoxWidth(selectedPinpad);
                    jpgXSize = Convert.ToInt16(sigWidth * (1 - m_SignatureReduction / 100d));
                    jpgYSize = Convert.ToInt16(sigWidth * (double)bitmap.Height / bitmap.Width * (1 - m_SignatureReduction / 100d));
                    var size = new Size(jpgXSize, jpgYSize);
                    using (var smallBitmap = new Bitmap(bitmap, size))
                        smallBitmap.Save(path, ImageFormat.Jpeg);
                }
            }
            catch (Exception ex)
            {
                // Sig could not be saved
                MessageBus.Send(new LogMessage {Text = $"Exception in Utilities.SaveSignatureAsJPG : {ex.Message}"});
                return false;
            }
            return true;
        }
        /// <summary>
        /// Rejects null, empty and whitespace-only strings and logs once. Anything else passes, so
        /// format errors surface later as exceptions inside the callers' try blocks.
        /// </summary>
        private static bool ValidateSignature(string signature)
        {
            if (!string.IsNullOrWhiteSpace(signature)) return true;

            MessageBus.Send(new LogMessage {Text = "Unable to save signature, since the signature string was either null or empty."});
            return false;
        }

        /// <summary>
        /// Only Clover has its own width. The value is the base for the reduced file size, and for
        /// Clover it is also the canvas width.
        /// </summary>
        private static int GetPictureBoxWidth(SelectedPINPad device)
        {
            switch (device)
            {
                case SelectedPINPad.Clover:
                    return CLOVER_PICTUREBOX_WIDTH;
                default:
                    return DefaultPictureBoxWidth;
            }
        }

        #endregion Methods

        #region Fields

        /// <summary>
        /// Used only by ShowSignature's error logging.
        /// </summary>
        private readonly IEasyIntegrator _easyIntegrator;

        /// <summary>
        /// These flags back instance properties but are static, so setting one through any
        /// Utilities instance changes it for all of them.
        /// </summary>
        private static bool _signatureCanceled = false;
        private static bool _requestAgain = true;


        private static bool _showDialog = true;
        private static int _signatureReduction = 60;
        /// <summary>
        /// Percentage removed from the width when saving BMP or JPEG; the save methods reset values
        /// outside 0..100 to 60.
        /// </summary>
        private static int m_SignatureReduction = 60;

        /// <summary>
        /// Canvas size for Ingenico, Magtek, D210 and unlisted PAX prefixes, and the size base for
        /// every pad except Clover.
        /// </summary>
        private const int DefaultPictureBoxWidth = 512;
        private const int DefaultPictureBoxHeight = 207;
        private const int CLOVER_PICTUREBOX_WIDTH = 286;
        private const int A35PictureBoxWidth = 400;
        private const int A35PictureBoxHeight = 400;
        private const int A35RapidConnectPictureBoxWidth = 800;
        private const int A35RapidConnectPictureBoxHeight = 800;
        private const int A920PictureBoxWidth = 600;
        private const int A920PictureBoxHeight = 600;
        private const int A920RapidConnectPictureBoxWidth = 1200;
        private const int A920RapidConnectPictureBoxHeight = 1000;
        private const int Aries6PictureBoxWidth = 1000;
        private const int Aries6PictureBoxHeight = 270;
        private const int Aries6RapidConnectPictureBoxWidth = 1400;
        private const int Aries6RapidConnectPictureBoxHeight = 600;
        private const int Aries8PictureBoxWidth = 1000;
        private const int Aries8PictureBoxHeight = 400;
        private const int Aries8RapidConnectPictureBoxWidth = 1400;
        private const int Aries8RapidConnectPictureBoxHeight = 800;
        private const int Q30PictureBoxWidth = 550;
        private const int Q30PictureBoxHeight = 200;
        /// <summary>
        /// Decoder state shared by GetValuesFromSignature and IngenicoDraw: the point count
        /// (separators included), the scale bounds and the x/y arrays.
        /// </summary>
        private static int _numPoints = 0;
        private static int xMax;
        private static int xMin;
        private static int yMax;
        private static int yMin;
        private static int[] x;
        private static int[] y;
        /// <summary>
        /// The twelve positions used by both GetRawSignature and GetApproval; changing them changes
        /// which characters both treat as text rather than coordinate data.
        /// </summary>
        private readonly static int[] _primes = { 1, 3, 5, 7, 11, 13, 17, 19, 23, 29, 31, 37 };
        private static string approval = "";
        /// <summary>
        /// This and SignatureReduction read and write the same static, so either name changes the
        /// reduction for every instance and for the static save methods.
        /// </summary>
        public int M_SignatureReduction
        {
            get
            {
                return m_SignatureReduction;
            }
            set
            {
                m_SignatureReduction = value;
            }
        }

        public bool signatureCanceled
        {
            get { return _signatureCanceled; }
            set { _signatureCanceled = value; }
        }
        public bool requestAgain
        {
            get
            { return _requestAgain; }
            set
            { _requestAgain = value; }
        }
        public bool showDialog
        {
            get
            {
                return _showDialog;
            }
            set
            {
                _showDialog = value;
            }
        }
        public int SignatureReduction
        {
            get
            {
                return m_SignatureReduction;
            }
            set
            {
                m_SignatureReduction = value;
            }
        }

        /// <summary>
        /// Drawing scale applied by MagtekDraw, PaxDraw and CloverDraw, but not by IngenicoDraw.
        /// </summary>
        private const float PCL_SHOW_SCALE = 1.6f;

        /// <summary>
        /// The prefixes are matched with StartsWith. PaxDraw also compares its colon-terminated
        /// prefix against them exactly, so every PAX prefix must end with a colon.
        /// </summary>
        internal const string PRESIGNATURE = "MAIP:";
        private const string ISC250PRESIG = "iSC250:";
        public const string RBADEVICEPRESIG = "RBADevice:";
        public const string MT30PRESIG = "MT30:";
        public const string D210PRESIG = "D210:";
        public const string A35PRESIG = "A35:";
        public const string A35RCPRESIG = "A35RC:";
        public const string A920PRESIG = "A920:";
        public const string A920RCPRESIG = "A920RC:";
        public const string ARIES6PRESIG = "ARIES6:";
        public const string ARIES6RCPRESIG = "ARIES6RC:";
        public const string ARIES8PRESIG = "ARIES8:";
        public const string ARIES8RCPRESIG = "ARIES8RC:";
        public const string Q30PRESIG = "Q30:";
        public const string CLOVERPRESIG = "CLOVER:";
        public const string CLOVERPNGPRESIG = "CLOVERPNG:";
        public const string PRECIDIAPRESIG = "TransLink:";
        /// <summary>
        /// Applied only to x, and only for PAX prefixes not listed in PaxDraw's switch.
        /// </summary>
        private const double _mt30XMultiplier = 2.0;

        #endregion Fields
    }
}
