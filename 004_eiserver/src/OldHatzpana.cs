/*
 * Encodes a string as hex with key-derived byte offsets and a CRC-32 check value, and decodes such
 * text back. hatzfen stores the length in one byte, pads the text with random bytes to a multiple
 * of eight, adds two key bytes chosen through SALT to every byte modulo 256, and appends the CRC
 * of the resulting hex. iHatzfen checks that CRC, subtracts the same offsets with borrow and skips
 * the padding. Both rebuild the length-prefixed key array on every call and return an exception's
 * message in place of a result when something throws.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace eiserver
{
    static class OldHatzpana
    {
        private static string K_KEY = "KEY_PLACEHOLDER";
        private static byte[] SALT = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };

        /// <summary>
        /// Always yields "0x" followed by eight lowercase hex digits, e.g. 26 gives "0x0000001a".
        /// </summary>
        private static string ConvertToHexstring(UInt32 value)
        {

            StringBuilder sBuilder = new StringBuilder("0x");
            sBuilder.Append(Convert.ToString((long)value, 16).PadLeft(8, '0'));
            return sBuilder.ToString();
        }

        private static UInt32[] crcTable = null;

        /// <summary>
        /// Standard reflected CRC-32: it starts from all ones, folds each byte in through the table
        /// and complements the result. The "0x" prefix is cut off, leaving eight lowercase hex
        /// digits, or an empty string if an exception occurs.
        /// </summary>
        private static string ComputeChecksum(byte[] bytes)
        {
            try
            {
                // The table is built on first use and then reused.
                if (crcTable == null)
                    initCrc32();

                UInt32 CRC32_INVERSED_INITIAL_VALUE = 0xFFFFFFFF;
                UInt32 crc32 = CRC32_INVERSED_INITIAL_VALUE;
                foreach (byte b in bytes)
                {
                    byte index = (byte)(((crc32) & 0xFF) ^ b);
                    crc32 = (UInt32)((crc32 >> 8) ^ crcTable[index]);
                }
                string x = ConvertToHexstring(~crc32);
                return x.Substring(2);
            }
            catch (Exception e)
            {
                return "";
            }
        }

        internal static string getCRC(string value)
        {
            byte[] c = fromHex(value);
            return ComputeChecksum(c);
        }

        /// <summary>
        /// The last eight characters must equal the CRC of the rest. The comparison is
        /// case-sensitive, so it fails if the hex text was uppercased, and input shorter than eight
        /// characters throws and gives false.
        /// </summary>
        internal static bool checkCRC(string value)
        {
            try
            {
                string ss = value.Substring(0, value.Length - 8);
                string crc1 = value.Substring(value.Length - 8);
                string crc2 = getCRC(ss);
                return crc1.Equals(crc2);
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Entry i is i shifted right eight times, XORed with the reversed polynomial 0xEDB88320
        /// whenever the bit shifted out is 1.
        /// </summary>
        private static void initCrc32()
        {
            crcTable = new UInt32[256];
            for (UInt32 i = 0; i < crcTable.Length; ++i)
            {
                UInt32 crc = i;
                for (int j = 8; j > 0; --j)
                {
                    if ((crc & 1) == 1)
                    {
                        crc = ((crc >> 1) ^ 0xEDB88320);
                    }
                    else
                    {
                        crc >>= 1;
                    }
                }
                crcTable[i] = crc;
            }
        }

        internal static byte[] fromHex(string hex)
        {
            // Newlines are removed first, so wrapped hex text is accepted; an odd count of
            // remaining characters throws.
            hex = hex.Replace("\n", "");

            int iLen = hex.Length;
            if (iLen % 2 > 0)
                throw new Exception("Invalid hex string");
            byte[] bret = new byte[iLen / 2];
            int i = 0;
            int j = 0;
            hex = hex.ToUpper();
            while (i < iLen)
            {
                // Characters above '9' lose 55 and digits lose 48, so in "1F" the first character
                // gives 1, the second gives 15, and the byte is 1*16+15 = 31.
                int iv = (byte)hex[i];
                if (iv > 57)
                    iv -= 55;
                else
                    iv -= 48;
                int iv2 = iv * 16;
                i++;
                iv = (byte)hex[i];
                if (iv > 57)
                    iv -= 55;
                else
                    iv -= 48;
                iv2 += iv;
                i++;
                bret[j] = (byte)iv2;
                j++;
            }
            return bret;
        }

        private static string toHex(byte[] data)
        {
            string sRet = "";
            for (int i = 0, dataLen = data.Length; i != dataLen; ++i)
            {
                byte b = data[i];
                // The leading zero keeps every byte at two characters, e.g. 10 gives "0a".
                if (b < 16)
                    sRet += "0";
                sRet = sRet + b.ToString("x");
            }
            return sRet;
        }

        /// <summary>
        /// Inverts one byte of hatzfen's offset. The key bytes picked through SALT at positions n%8
        /// and (n+1)%8 are subtracted in turn, with 256 added first whenever the value would go
        /// negative, which undoes the addition modulo 256.
        /// </summary>
        private static byte subtraction(byte[] a, int n)
        {
            int len = K_KEY.Length;
            byte[] cKEY = new byte[len + 1];
            cKEY[0] = (byte)len;
            for (int i = 1; i <= len; i++)
                cKEY[i] = (byte)K_KEY[i - 1];

            int x = a[n];
            int idx;
            idx = n % 8;
            byte m;
            m = SALT[idx];
            m = (byte)((int)m % (len + 1));
            if (x < cKEY[m])
                x += 256;

            x -= cKEY[m];
            idx = (idx + 1) % 8;
            m = SALT[idx];
            m = (byte)((int)m % (len + 1));
            if (x < cKEY[m])
                x += 256;
            x -= cKEY[m];
            return ((byte)x);
        }

        internal static string iHatzfen(String hex)
        {
            try
            {
                // Text whose CRC doesn't match gives an empty string.
                if (!checkCRC(hex))
                    return "";
                hex = hex.Substring(0, hex.Length - 8);
                byte[] a = fromHex(hex);
                int aslen = a.Length;
                // Byte 0 decodes to the text length, and start comes out as the padding size, so
                // positions start+1 to start+reallen hold exactly the text. For a 5-character
                // string, 9 bytes give start 3 and text positions 4 to 8.
                int reallen = subtraction(a, 0);
                int start = aslen - reallen - 1;
                byte[] b = new byte[aslen];
                // Decoded bytes go to b[1..reallen] and are then copied into the char array, one
                // byte per character.
                for (int i = 1; i <= reallen; i++)
                {
                    int x = subtraction(a, i + start);
                    b[i] = ((byte)x);
                }
                char[] z = new char[reallen];
                for (int i = 0; i < reallen; i++)
                {
                    z[i] = (char)b[i + 1];
                }
                string ret = new string(z);
                return ret;
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        internal static string hatzfen(string s)
        {
            try
            {
                int len = K_KEY.Length;
                byte[] cKEY = new byte[len + 1];
                cKEY[0] = (byte)len;
                for (int i = 1; i <= len; i++)
                    cKEY[i] = (byte)K_KEY[i - 1];
                int sslen = s.Length;
                // The padding brings text plus padding to a multiple of eight and is never zero: a
                // 5-character string gets 3 random bytes, and an 8-character string gets 8.
                int ssslen = sslen % 8;
                if (ssslen == 0)
                    ssslen = 8;
                else
                    ssslen = 8 - ssslen;
                byte[] random = new byte[ssslen];
                RandomNumberGenerator.Create().GetBytes(random);
                byte[] n = new byte[sslen + ssslen + 1];
                byte[] nn = new byte[sslen + ssslen + 1];
                // The layout is the length byte, then the random padding, then the text. Each
                // character and the length keep only their low 8 bits.
                nn[0] = (byte)sslen;
                for (int i = 0; i < ssslen; i++)
                    nn[1 + i] = random[i];
                char[] ss = s.ToCharArray();
                for (int i = 0; i < sslen; i++)
                    nn[ssslen + 1 + i] = (byte)ss[i];

                // Each byte i, the length byte included, has the sum of the key bytes at SALT[i%8]
                // and SALT[(i+1)%8], each index taken modulo the key array length, added modulo
                // 256.
                for (int i = 0; i <= ssslen + sslen; i++)
                {
                    int idx;
                    idx = i % 8;
                    byte m1;
                    m1 = SALT[idx];
                    m1 = (byte)((int)m1 % (len + 1));
                    byte m;
                    m = cKEY[m1];
                    idx = (idx + 1) % 8;
                    m1 = SALT[idx];
                    m1 = (byte)((int)m1 % (len + 1));
                    m = (byte)(((int)m + cKEY[m1]) % 256);
                    n[i] = (byte)((m + nn[i]) % 256);
                }
                string retStr = toHex(n);

                // The CRC is taken over the bytes the hex text encodes and is appended as eight
                // more hex characters.
                return retStr + getCRC(retStr);
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

    }
}
