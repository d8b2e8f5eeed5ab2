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
        static private bool subjectIsZENDENIA(string subject)
        {
            if (subject == null)
                return false;

            string zendeniaString = @"O=""Example Signer Ltd""";
            return subject.Contains(zendeniaString);
        }

        static private bool signatureAndChainAreValid(SignerInfo signerInfo)
        {
            try
            {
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

            return signedCms.SignerInfos.Cast<SignerInfo>().Any(signerInfo =>
                signerInfo.UnsignedAttributes
                    .Cast<CryptographicAttributeObject>()
                    .Where(unsignedAttribute =>
                        unsignedAttribute.Oid.Value == WinCrypt.szOID_RSA_counterSign).Any(unsignedAttribute =>
                        subjectIsZENDENIA(signerInfo.Certificate?.Subject)) &&
                signatureAndChainAreValid(signerInfo));
        }
    }
}
