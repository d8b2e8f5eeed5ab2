// Part of the terminal SDK stand-in (not the vendor's SDK): the cards the stand-in terminal
// "reads" and the signatures its "customer" draws. The card it reads is a fixed test card
// (PAN 4111 1111 1111 1111, a well-known test number); saved cards come back from its vault or from
// what the POS sends.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using com.clover.remotepay.transport;
using com.clover.sdk.v3.payments;

namespace CloverSdk.StandIn
{
    internal sealed class Card
    {
        public string Pan { get; private set; }
        public string First6 { get; private set; }
        public string Last4 { get; private set; }
        public string Name { get; private set; }
        /// <summary>Expiry as yyyyMM (empty when unknown).</summary>
        public string ExpiryYyyyMm { get; private set; }
        public CardType Type { get; private set; }
        public string Token { get; set; }

        /// <summary>Expiry as MMyy, the form saved cards carry.</summary>
        public string ExpiryMmYy => ExpiryYyyyMm.Length == 6 ? ExpiryYyyyMm.Substring(4, 2) + ExpiryYyyyMm.Substring(2, 2) : string.Empty;

        /// <summary>The test card the terminal reads from its customer; it expires in December three
        /// years from now.</summary>
        public static Card TestCard()
        {
            const string pan = "4111111111111111";
            return new Card
            {
                Pan = pan,
                First6 = pan.Substring(0, 6),
                Last4 = pan.Substring(pan.Length - 4),
                Name = "TEST/CARDHOLDER",
                ExpiryYyyyMm = (DateTime.Now.Year + 3).ToString("0000") + "12",
                Type = Brand(pan)
            };
        }

        /// <summary>A saved card as the POS describes it (its token stands for the card).</summary>
        public static Card FromVaulted(VaultedCard v)
        {
            var exp = v.expirationDate ?? string.Empty;
            return new Card
            {
                First6 = v.first6,
                Last4 = v.last4,
                Name = v.cardholderName,
                ExpiryYyyyMm = exp.Length == 4 && exp.All(char.IsDigit) ? "20" + exp.Substring(2, 2) + exp.Substring(0, 2) : string.Empty,
                Type = Brand(v.first6 ?? string.Empty),
                Token = v.token
            };
        }

        /// <summary>The brand from the leading digits of the card number.</summary>
        private static CardType Brand(string digits)
        {
            int Lead(int n) => digits.Length >= n && digits.Take(n).All(char.IsDigit) ? int.Parse(digits.Substring(0, n)) : -1;

            if (Lead(1) == 4) return CardType.VISA;
            if ((Lead(2) >= 51 && Lead(2) <= 55) || (Lead(4) >= 2221 && Lead(4) <= 2720)) return CardType.MC;
            if (Lead(2) == 34 || Lead(2) == 37) return CardType.AMEX;
            if (Lead(4) == 6011 || Lead(2) == 65 || (Lead(3) >= 644 && Lead(3) <= 649)) return CardType.DISCOVER;
            return CardType.UNKNOWN;
        }

        /// <summary>The magnetic tracks of this card, in clear and masked (PAN middle and
        /// discretionary data starred).</summary>
        public CardData Swipe()
        {
            var yymm = ExpiryYyyyMm.Substring(2, 4);
            const string serviceCode = "101", discretionary = "000000";
            var masked = First6 + new string('*', Pan.Length - 10) + Last4;
            return new CardData
            {
                Track1 = "%B" + Pan + "^" + Name + "^" + yymm + serviceCode + discretionary + "?",
                Track2 = ";" + Pan + "=" + yymm + serviceCode + discretionary + "?",
                MaskedTrack1 = "%B" + masked + "^" + Name + "^" + yymm + new string('*', serviceCode.Length + discretionary.Length) + "?",
                MaskedTrack2 = ";" + masked + "=" + yymm + new string('*', serviceCode.Length + discretionary.Length) + "?"
            };
        }
    }

    /// <summary>Draws a customer's signature: a few pen strokes whose shape follows the seed given
    /// (so each payment gets its own signature).</summary>
    internal static class SignaturePad
    {
        private const int Width = 400, Height = 120;

        public static Signature2 Sign(string seed)
        {
            var rnd = new Random(StableHash(seed ?? string.Empty));
            var signature = new Signature2 { width = Width, height = Height };
            var x = 20;
            for (var s = 0; s < 3; s++)
            {
                var stroke = new Signature2.Stroke();
                for (var i = 0; i < 10; i++)
                {
                    x = Math.Min(Width - 10, x + rnd.Next(5, 14));
                    stroke.points.Add(new Signature2.Point { x = x, y = rnd.Next(20, Height - 20) });
                }
                signature.strokes.Add(stroke);
                x += 15;
            }
            return signature;
        }

        /// <summary>The signature as a PNG image, base64-encoded.</summary>
        public static string SignPng(string seed)
        {
            var signature = Sign(seed);
            using (var bitmap = new Bitmap(signature.width, signature.height))
            using (var graphics = Graphics.FromImage(bitmap))
            using (var pen = new Pen(Color.Black, 2))
            using (var ms = new MemoryStream())
            {
                graphics.Clear(Color.White);
                foreach (var stroke in signature.strokes)
                {
                    graphics.DrawLines(pen, stroke.points.Select(p => new System.Drawing.Point(p.x, p.y)).ToArray());
                }
                bitmap.Save(ms, ImageFormat.Png);
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        private static int StableHash(string text)
        {
            unchecked
            {
                var h = 17;
                foreach (var c in text) h = h * 31 + c;
                return h;
            }
        }
    }
}
