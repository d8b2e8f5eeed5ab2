/*
 * Declares P/Invoke entry points into crypt32.dll: CryptQueryObject opens a signed object and
 * returns a certificate store and a message handle, and CryptMsgGetParam reads parameters from
 * that message.
 */
using System;
using System.Runtime.InteropServices;

namespace RentaLia
{
    /// <summary>
    /// The crypt32.dll calls CheckAuthentiCode uses to read the signature of a signed file.
    /// </summary>
    internal static class WinCrypt
    {
        /// <summary>OID of the countersignature (timestamp) attribute.</summary>
        public const string szOID_RSA_counterSign = "1.2.840.113549.1.9.6";

        /// <summary>
        /// SetLastError lets a caller read Marshal.GetLastWin32Error after a false return;
        /// CharSet.Unicode makes any string passed in wide.
        /// </summary>
        [DllImport("crypt32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool CryptQueryObject(
            int dwObjectType,
            IntPtr pvObject,
            int dwExpectedContentTypeFlags,
            int dwExpectedFormatTypeFlags,
            int dwFlags,
            out int pdwMsgAndCertEncodingType,
            out int pdwContentType,
            out int pdwFormatType,
            ref IntPtr phCertStore,
            ref IntPtr phMsg,
            ref IntPtr ppvContext);

        /// <summary>
        /// The IntPtr overload accepts a null buffer, so a first call can fill pcbData with the
        /// size needed.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        public static extern bool CryptMsgGetParam(IntPtr hCryptMsg, int dwParamType, int dwIndex, IntPtr pvData, ref int pcbData);

        /// <summary>
        /// The byte-array overload then receives the data into a buffer of that size.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        public static extern bool CryptMsgGetParam(IntPtr hCryptMsg, int dwParamType, int dwIndex, [In, Out] byte[] pvData, ref int pcbData);
    }
}
