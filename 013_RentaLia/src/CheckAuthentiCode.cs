/*
 * Decides whether an executable on disk carries an Authenticode signature from one expected
 * organization. isExeSignedByZENDENIA pulls the embedded PKCS#7 message out of the file with
 * CryptQueryObject and CryptMsgGetParam, then decodes it with SignedCms. The file passes only if
 * WinVerifyTrust accepts the file and at least one signer has a counter-signature attribute, a
 * certificate subject naming the organization, and a signature whose certificate chain validates.
 * The two private structs copy the native WinTrust layouts so that WinVerifyTrust can read them.
 * Failures in the native query calls throw Win32Exception instead of returning false.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;

namespace RentaLia
{
    public static class CheckAuthentiCode
    {
        /// <summary>
        /// Plain substring match on the subject distinguished name. A signer with no certificate
        /// reaches here as null through the ?. in the caller and fails the check.
        /// </summary>
        static private bool subjectIsZENDENIA(string subject)
        {
            if (subject == null)
                return false;

            string zendeniaString = @"O=""Example Signer Ltd""";
            return subject.Contains(zendeniaString);
        }

        /// <summary>
        /// Unicode sequential layout makes the path marshal as a wide-string pointer in the native
        /// field order. cbStruct must carry the struct's own size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WINTRUST_FILE_INFO
        {
            public uint cbStruct;
            public string pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        /// <summary>
        /// Field order must match the native structure exactly, because WinVerifyTrust reads it by
        /// offset and uses cbStruct to tell which trailing fields are present.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WINTRUST_DATA
        {
            public uint cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public uint dwUIChoice;
            public uint fdwRevocationChecks;
            public uint dwUnionChoice;
            public IntPtr pFile;
            public uint dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public uint dwProvFlags;
            public uint dwUIContext;
            public IntPtr pSignatureSettings;
        }

        /// <summary>
        /// LPStruct passes the Guid by pointer, which is how the native function takes the action
        /// ID.
        /// </summary>
        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        private static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, ref WINTRUST_DATA pWVTData);

        // Verifies that the embedded signature covers the actual file content
        static private bool fileContentMatchesSignature(string filename)
        {
            WINTRUST_FILE_INFO fileInfo = new WINTRUST_FILE_INFO();
            fileInfo.cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO));
            fileInfo.pcwszFilePath = filename;
            // pFile is a raw pointer, so the file-info struct is copied into unmanaged memory.
            // StructureToPtr also allocates a native copy of the path string, which
            // DestroyStructure releases before FreeHGlobal frees the block.
            IntPtr fileInfoPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)));
            Marshal.StructureToPtr(fileInfo, fileInfoPtr, false);
            try
            {
                WINTRUST_DATA data = new WINTRUST_DATA();
                data.cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_DATA));
                data.dwUIChoice = 2;            // no UI
                data.fdwRevocationChecks = 0;   // no revocation checks
                // Selects the file member of the native union, so pFile is the field read.
                // dwStateAction stays 0, so no state handle is left open to close.
                data.dwUnionChoice = 1;         // file
                data.pFile = fileInfoPtr;
                Guid genericVerifyV2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");
                // Only a zero return counts as trusted. Every nonzero status becomes false without
                // an exception.
                return WinVerifyTrust(IntPtr.Zero, genericVerifyV2, ref data) == 0;
            }
            finally
            {
                Marshal.DestroyStructure(fileInfoPtr, typeof(WINTRUST_FILE_INFO));
                Marshal.FreeHGlobal(fileInfoPtr);
            }
        }

        static private bool signatureAndChainAreValid(SignerInfo signerInfo)
        {
            try
            {
                // Passing false asks for certificate validation as well as the signature check. A
                // failure throws CryptographicException and maps to false, while other exception
                // types still propagate.
                signerInfo.CheckSignature(false);
                return true;
            }
            catch (CryptographicException)
            {
                return false;
            }
        }

        static internal bool isExeSignedByZENDENIA(string filename)
        {

            int encoding;
            int contentType;
            int formatType;

            IntPtr cryptMsgHandle = IntPtr.Zero;
            IntPtr certStore = IntPtr.Zero;
            IntPtr contextHandle = IntPtr.Zero;
            // Only the message handle is used afterwards. The encoding, content type, format and
            // store outputs are ignored.
            if (!WinCrypt.CryptQueryObject(
                1,      // file
                Marshal.StringToHGlobalUni(filename),
                16382,  // any content type
                14,     // any format type
                0,
                out encoding,
                out contentType,
                out formatType,
                ref certStore,
                ref cryptMsgHandle,
                ref contextHandle))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            // Find the size of the buffer to be allocated
            int cbDecoded = 0;
            // This call uses a null buffer and only writes the required byte count into cbDecoded.
            // The second call fills the array allocated with that size.
            if (!WinCrypt.CryptMsgGetParam(
                cryptMsgHandle,
                29,     // encoded message
                0,
                IntPtr.Zero,
                ref cbDecoded))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            byte[] msgSignerInfo = new byte[cbDecoded];

            if (!WinCrypt.CryptMsgGetParam(
                cryptMsgHandle,
                29,
                0,
                msgSignerInfo,
                ref cbDecoded))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            SignedCms signedCms = new SignedCms();
            signedCms.Decode(msgSignerInfo);

            // The && short-circuits, so signers are examined only after WinVerifyTrust succeeds.
            // For each signer, the inner Any needs at least one unsigned attribute with the
            // counter-signature OID. Its subject test does not depend on that attribute, so in
            // effect the signer needs any counter-signature, a matching subject and a valid chain.
            // Any stops at the first signer that passes.
            return fileContentMatchesSignature(filename) && signedCms.SignerInfos.Cast<SignerInfo>().Any(signerInfo =>
                signerInfo.UnsignedAttributes
                    .Cast<CryptographicAttributeObject>()
                    .Where(unsignedAttribute =>
                        unsignedAttribute.Oid.Value == WinCrypt.szOID_RSA_counterSign).Any(unsignedAttribute =>
                        subjectIsZENDENIA(signerInfo.Certificate?.Subject)) &&
                signatureAndChainAreValid(signerInfo));
        }
    }
}
