using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Utilities
{
    /// <summary>
    /// Hash helpers return uppercase hex with no separators, so any hash compared with their output
    /// must be in that form.
    /// </summary>
    public static class Cipher
    {
        /// <summary>
        ///     Returns true if the hash of the file is equal to the
        ///		hash that was passed in to the method.
        /// </summary>
        /// <param name="hash">The hash value to be checked.</param>
        /// <param name="fileName">The file to check the hash value against.</param>
        /// <returns>True or False</returns>
        public static bool TestHash(string hash,
            string fileName)
        {
            // The comparison is ordinal and case-sensitive, so a lowercase hex value never
            // matches.
            var hash2 = GenerateSha1ForFile(fileName);
            return hash2.Equals(hash);
        }

        /// <summary>
        ///     Creates an SHA1 Hash from the provided file name.
        /// </summary>
        /// <param name="fileName">The file name to hash.</param>
        /// <returns>The SHA1 hash value of the file sent in.</returns>
        public static string GenerateSha1ForFile(string fileName)
        {
            try
            {
                var data = File.ReadAllBytes(fileName);
                return GenerateSha1(data);
            }
            catch (Exception)
            {
                // Any read failure, such as a missing or locked file, is swallowed here. Callers
                // get an empty string instead of an exception.
                return string.Empty;
            }
        }

        /// <summary>
        ///     Converts a byte array to a string.
        /// </summary>
        /// <param name="data">The byte array that needs to be converted.</param>
        /// <returns>The Hash value as a string.</returns>
        public static string ToHex(byte[] data)
        {
            // BitConverter gives "0A-FF"; removing the dashes leaves two uppercase digits per
            // byte, e.g. {0x0A, 0xFF} -> "0AFF".
            return BitConverter.ToString(data).Replace("-", string.Empty);
        }

        /// <summary>
        ///     Creates an SHA1 Hash from the provided string.
        /// </summary>
        /// <param name="text">The string to hash.</param>
        /// <returns>The SHA1 hash value as a hex string.</returns>
        public static string GenerateSha1(string text)
        {
            // Text is always hashed as UTF-8, so the result does not depend on the system code
            // page.
            var bytes = Encoding.UTF8.GetBytes(text);
            return GenerateSha1(bytes);
        }

        /// <summary>
        ///     Creates an SHA1 Hash from the provided byte array.
        /// </summary>
        /// <param name="data">The bytes to hash.</param>
        /// <returns>The SHA1 hash value as a hex string.</returns>
        public static string GenerateSha1(byte[] data)
        {
            HashAlgorithm algorithm = new SHA1Managed();
            data = algorithm.ComputeHash(data);
            return ToHex(data);
        }


        /// <summary>
        /// Returns at most n leading characters. Null or empty input gives "", and a string shorter
        /// than n comes back whole.
        /// </summary>
        public static string FirstN(string s, int n)
        {
            if (String.IsNullOrEmpty(s))
                return "";
            return s.Length < n ? s : s.Substring(0, n);
        }
    }
}
