using System;
using System.Security.Cryptography;
using System.Text;

namespace HardwareLibrary
{
    /// <summary>The one-way hash that seals the setup's security settings (ConfigFields.hash).</summary>
    public static class BritetecHatzpana
    {
        /// <summary>SHA-256 of the UTF-8 text, as Base64.</summary>
        public static string britetecHash(string value)
        {
            using (var sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(value ?? "")));
        }
    }
}
