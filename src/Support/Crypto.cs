/*
 * Sets up encrypted sending under a fresh AES key. The constructor creates an RSA provider and an
 * AES provider. ImportRemoteCertificate replaces the RSA provider with one holding only a
 * certificate's public key. ExportSessionKeyIVAES wraps the AES key and IV with that RSA key, and
 * EncryptAESData encrypts payloads under the same AES key and IV. Because both providers are
 * shared instance state, the certificate must be imported before the key is exported, or the wrap
 * uses the locally generated RSA key. Failures are caught inside each method, which logs them,
 * sets ErrorMessage and returns false or an empty array.
 */
using log4net;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Evrinex.SigPlusExtLite.Support
{
    class Crypto
    {
        /// <summary>
        /// Combined into encodingType so CryptDecodeObjectEx accepts the DER input under either the
        /// X.509 or the PKCS #7 encoding flag.
        /// </summary>
        private const uint X509ASN_Encoding = 0x00000001;
        private const uint PKCS_7_ASN_Encoding = 0x00010000;
        /// <summary>
        /// Passed as lpszStructType to ask CryptDecodeObjectEx to turn a DER RSA public key into a
        /// CSP public key blob.
        /// </summary>
        private const uint RSA_CSP_PUBLICKEYBLOB = 19;

        /// <summary>
        /// Mirrors the header that starts the decoded blob. With sequential layout the fields take
        /// 1+1+2+4+4+4+4 = 20 bytes, and the little-endian modulus follows right after them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct PubKeyBlobHeaders
        {
            public byte bType;
            public byte bVersion;
            public short reserved;
            public uint aiKeyAlg;
            public uint magic;
            public uint bitlen;
            public uint pubexp;
        }

        /// <summary>
        /// Called twice in the usual Win32 size-query pattern: with a zero pvStructInfo it only
        /// writes the needed byte count into cbStructInfo.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        public static extern bool CryptDecodeObjectEx(
            uint CertEncodingType,
            uint lpszStructType,
            IntPtr pbEncoded,
            uint cbEncoded,
            uint flags,
            IntPtr pDecodePara,
            IntPtr pvStructInfo,
            ref uint cbStructInfo);

        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private RSACryptoServiceProvider rsaCryptoServiceProvider;
        private readonly AesCryptoServiceProvider aesCryptoServiceProvider;
        /// <summary>
        /// Set only in the constructor. False means the providers could not be created, and
        /// EncryptAESData then refuses to run.
        /// </summary>
        private readonly bool bAES;
        /// <summary>
        /// Holds the result of the latest import and is what ImportRemoteCertificate returns. It
        /// stays false until an import succeeds.
        /// </summary>
        private bool bRSARemote;

        private static uint encodingType = X509ASN_Encoding | PKCS_7_ASN_Encoding;

        public string ErrorMessage { get; set; }

        public Crypto()
        {
            logger.Debug("Crypto :: Crypto() constructor");
            try
            {
                // If this line throws, aesCryptoServiceProvider stays null and bAES is false.
                rsaCryptoServiceProvider = new RSACryptoServiceProvider();
                aesCryptoServiceProvider = new AesCryptoServiceProvider();

                bAES = true;
            }
            catch (CryptographicException ce)
            {
                logger.Debug("Crypto :: Crypto() constructor :: CryptographicException " + ce.Message);
                ErrorMessage = ce.Message;
                bAES = false;
            }
            catch (Exception e)
            {
                logger.Debug("Crypto :: Crypto() constructor :: Exception " + e.Message);
                ErrorMessage = e.Message;
                bAES = false;
            }
        }

        public bool ImportRemoteCertificate(X509Certificate x509Certificate)
        {
            logger.Debug("Crypto :: ImportRemoteCertificate() :: In ImportRemoteCertificate()");
            IntPtr nativePublicKey = IntPtr.Zero;
            IntPtr pvStructInfo = IntPtr.Zero;
            try
            {
                uint pcbStructInfo = 0;

                // The DER-encoded public key is copied to unmanaged memory because the native
                // decoder takes a pointer.
                byte[] publicKey = x509Certificate.GetPublicKey();
                nativePublicKey = Marshal.AllocHGlobal(publicKey.Length);
                Marshal.Copy(publicKey, 0, nativePublicKey, publicKey.Length);

                // The first call only measures the output. If it returns false, nothing is thrown,
                // and the method returns bRSARemote unchanged.
                if (CryptDecodeObjectEx(encodingType, RSA_CSP_PUBLICKEYBLOB, nativePublicKey, (uint)publicKey.Length, 0, IntPtr.Zero, IntPtr.Zero, ref pcbStructInfo))
                {
                    pvStructInfo = Marshal.AllocHGlobal((int)pcbStructInfo);
                    // The second call fills the buffer that was sized by the first call.
                    if (CryptDecodeObjectEx(encodingType, RSA_CSP_PUBLICKEYBLOB, nativePublicKey, (uint)publicKey.Length, 0, IntPtr.Zero, pvStructInfo, ref pcbStructInfo))
                    {
                        byte[] structInfo = new byte[pcbStructInfo];
                        
                        Marshal.Copy(pvStructInfo, structInfo, 0, (int)pcbStructInfo);
                        PubKeyBlobHeaders pubKeyBlob = (PubKeyBlobHeaders)Marshal.PtrToStructure(pvStructInfo, typeof(PubKeyBlobHeaders));

                        // Comes to 20 bytes, the offset where the modulus starts in structInfo.
                        int headerSize = Marshal.SizeOf(pubKeyBlob);
                        // The blob stores the exponent little-endian, and RSAParameters needs
                        // big-endian. For example, 65537 gives bytes 01 00 01 00, which reversed
                        // become 00 01 00 01.
                        byte[] exponent = BitConverter.GetBytes(pubKeyBlob.pubexp);
                        Array.Reverse(exponent);

                        // For a 2048-bit key, bitlen is 2048, so 256 modulus bytes are copied
                        // starting at offset 20.
                        int modulusLength = (int)pubKeyBlob.bitlen / 8;
                        byte[] modulus = new byte[modulusLength];
                        Array.Copy(structInfo, headerSize, modulus, 0, modulusLength);
                        Array.Reverse(modulus);

                        RSAParameters rsaParms = new RSAParameters
                        {
                            Modulus = modulus,
                            Exponent = exponent
                        };

                        // The old provider, whether local or from an earlier import, is disposed
                        // and replaced, so later exports encrypt only to the imported public key.
                        rsaCryptoServiceProvider?.Dispose();
                        rsaCryptoServiceProvider = new RSACryptoServiceProvider();
                        rsaCryptoServiceProvider.ImportParameters(rsaParms);
                        bRSARemote = true;
                    }
                }
            }
            catch (CryptographicException e)
            {
                logger.Debug("Crypto :: ImportRemoteCertificate() :: CryptographicException " + e.Message);
                bRSARemote = false;
                ErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                logger.Debug("Crypto :: ImportRemoteCertificate() :: Exception " + e.Message);
                bRSARemote = false;
                ErrorMessage = e.Message;
            }
            finally
            {
                // The native buffers are freed on every path; freeing IntPtr.Zero does nothing.
                Marshal.FreeHGlobal(pvStructInfo);
                Marshal.FreeHGlobal(nativePublicKey);
            }

            return bRSARemote;
        }

        public byte[] ExportSessionKeyIVAES()
        {
            logger.Debug("Crypto :: ExportSessionKeyIVAES() :: In ExportSessionKeyIVAES()");
            try
            {
                // The key goes at offset 0 and the IV right after it, at offset Key.Length. The
                // fixed 48 bytes match this provider's default 32-byte key and 16-byte IV.
                byte[] aesData = new byte[48]; // 48 bytes: 32 key & 16 IV
                Buffer.BlockCopy(aesCryptoServiceProvider.Key, 0, aesData, 0, aesCryptoServiceProvider.Key.Length);
                Buffer.BlockCopy(aesCryptoServiceProvider.IV, 0, aesData, aesCryptoServiceProvider.Key.Length, aesCryptoServiceProvider.IV.Length);

                // Passing false selects PKCS #1 v1.5 padding. A 2048-bit key allows up to 245
                // bytes of input, well above 48.
                byte[] encryptedData = rsaCryptoServiceProvider.Encrypt(aesData, false);

                // ErrorMessage is cleared only here, on a successful export.
                ErrorMessage = string.Empty;
                return encryptedData;
            }
            catch (CryptographicException ce)
            {
                logger.Debug("Crypto :: ExportSessionKeyIVAES() :: CryptographicException " + ce.Message);
                ErrorMessage = ce.Message;
            }
            catch (Exception e)
            {
                logger.Debug("Crypto :: ExportSessionKeyIVAES() :: Exception " + e.Message);
                ErrorMessage = e.Message;
            }

            // Also reached when the constructor failed: the null AES provider throws, and the
            // catch lands here.
            return Enumerable.Empty<byte>().ToArray();
        }

        public byte[] EncryptAESData(byte[] data)
        {
            logger.Debug("Crypto :: EncryptAESData() :: In EncryptAESData()");

            // Checks that the constructor managed to create the AES provider.
            if (!bAES)
            {
                ErrorMessage = "AES session key not available.";
                return Enumerable.Empty<byte>().ToArray();
            }

            // A null input returns an empty array without setting ErrorMessage.
            if (data == null)
                return Enumerable.Empty<byte>().ToArray();

            try
            {
                byte[] encryptedData;
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    // Each call uses the same key and IV that ExportSessionKeyIVAES hands out, so
                    // one exported pair decrypts every payload.
                    aesCryptoServiceProvider.Mode = CipherMode.CBC;
                    aesCryptoServiceProvider.Padding = PaddingMode.PKCS7;
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, aesCryptoServiceProvider.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(data, 0, data.Length);
                        // Writes the final PKCS7-padded block, so the output is rounded up to the
                        // next multiple of 16. For example, 20 bytes give 32 bytes, and exactly 16
                        // bytes also give 32.
                        cryptoStream.FlushFinalBlock();
                        encryptedData = memoryStream.ToArray();
                    }
                }

                return encryptedData;
            }
            catch (CryptographicException ce)
            {
                logger.Debug("CryptoRsa :: EncryptAESData() :: CryptographicException " + ce.Message);
                ErrorMessage = ce.Message;
                return Enumerable.Empty<byte>().ToArray();
            }
            catch (Exception e)
            {
                logger.Debug("Crypto :: EncryptAESData() :: Exception " + e.Message);
                ErrorMessage = e.Message;
                return Enumerable.Empty<byte>().ToArray();
            }
        }
    }
}
