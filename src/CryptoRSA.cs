/*
 * Sets up hybrid encryption toward a remote party. The constructor creates an AES provider, whose
 * key and IV serve as the session secret, plus a placeholder RSA provider. ImportRemoteCertificate
 * replaces that RSA provider with one built from a certificate's public key.
 * ExportSessionKeyIV_AES then RSA-encrypts the AES key and IV, and Encrypt_AES CBC-encrypts
 * payloads with the same AES instance. The certificate must therefore be imported before the
 * session key is exported. Failures are reported through _errorMessage and the return values, not
 * by exceptions.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;
using Evrinex.SigPlusExtLite.Support;

namespace Evrinex.SigPlusExtLite
{
	class CryptoRSA
	{
		private const uint X509_ASN_ENCODING = 0x00000001;
		private const uint PKCS_7_ASN_ENCODING = 0x00010000;
		private const uint RSA_CSP_PUBLICKEYBLOB = 19;
		/// <summary>
		/// Both encodings combined give 0x00010001, the value passed to every CryptDecodeObjectEx
		/// call.
		/// </summary>
		private static uint ENCODING_TYPE = PKCS_7_ASN_ENCODING | X509_ASN_ENCODING;
		private RSACryptoServiceProvider RSA_Remote;
		private AesCryptoServiceProvider AES;
		/// <summary>
		/// Set true only when the constructor built both providers; Encrypt_AES refuses to run
		/// while it is false.
		/// </summary>
		private bool bAES;
		/// <summary>
		/// True only after a certificate key has been decoded and imported into RSA_Remote.
		/// </summary>
		private bool bRSA_Remote;

		/// <summary>
		/// Holds the message of the most recent failure; some successful calls reset it to empty.
		/// </summary>
		public string _errorMessage = string.Empty;
		public CryptoRSA()
		{
			try
			{

				RSA_Remote = new RSACryptoServiceProvider();
				AES = new AesCryptoServiceProvider();
				bAES = true;
				_errorMessage = string.Empty;
			}
			catch(CryptographicException ex)
			{
				_errorMessage = ex.Message;
				bAES = false;
			}
			catch(Exception ex)
			{
				_errorMessage = ex.Message;
				bAES = false;
			}
		}
		/// <summary>
		/// Matches the 20-byte header (1+1+2+4+4+4+4) that starts a CSP public key blob; the
		/// little-endian modulus follows it directly.
		/// </summary>
		[StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet=CharSet.Auto)]
			public struct PUBKEYBLOBHEADERS
		{
			public byte bType;
			public byte bVersion;
			public short reserved;
			public UInt32 aiKeyAlg;
			public UInt32 magic;
			public UInt32 bitlen;
			public UInt32 pubexp;
		}


		#region Public


		/// <summary>
		/// Uses the two-call pattern: the first decode passes no output buffer and only fills cbASN
		/// with the needed size, and the second decodes into a buffer of that size. If either
		/// decode returns false, no branch runs and the earlier value of bRSA_Remote is returned.
		/// </summary>
		public bool ImportRemoteCertificate(X509Certificate Cert)
		{
			IntPtr pcbRSAPublicKeyBlob = IntPtr.Zero;
			IntPtr pbRSAPublicKey = IntPtr.Zero;
			try
			{

				uint cbASN = 0;
				byte[] publicKey;
				publicKey = Cert.GetPublicKey();
				pcbRSAPublicKeyBlob = Marshal.AllocHGlobal(publicKey.Length);
				Marshal.Copy(publicKey, 0, pcbRSAPublicKeyBlob, publicKey.Length);
				if (Global.CryptDecodeObjectEx(ENCODING_TYPE, RSA_CSP_PUBLICKEYBLOB, pcbRSAPublicKeyBlob, (uint)publicKey.Length, 0, System.IntPtr.Zero, System.IntPtr.Zero, ref cbASN))
				{
					pbRSAPublicKey = Marshal.AllocHGlobal((int)cbASN);
					if (Global.CryptDecodeObjectEx(ENCODING_TYPE, RSA_CSP_PUBLICKEYBLOB, pcbRSAPublicKeyBlob, (uint)publicKey.Length, 0, new IntPtr(), pbRSAPublicKey, ref cbASN))
					{
						byte[] structInfo = new byte[(int)cbASN];
						Marshal.Copy(pbRSAPublicKey, structInfo, 0, (int)cbASN);
						PUBKEYBLOBHEADERS Header = (PUBKEYBLOBHEADERS)Marshal.PtrToStructure(pbRSAPublicKey, typeof(PUBKEYBLOBHEADERS));
						int headerSize = Marshal.SizeOf(Header);
						// The blob stores the exponent little-endian, and RSAParameters wants
						// big-endian, so 65537 becomes bytes 01 00 01 00 and is then reversed to
						// 00 01 00 01.
						byte[] exponent = BitConverter.GetBytes(Header.pubexp);
						Array.Reverse(exponent);
						// A 2048-bit key gives bitlen 2048 and therefore a 256-byte modulus.
						int modulusLength = (int)Header.bitlen / 8;
						byte[] modulus = new byte[modulusLength];
						// The modulus starts right after the header, so headerSize is the offset
						// into the decoded blob.
						Array.Copy(structInfo, headerSize, modulus, 0, modulusLength);
						// Reversed from the blob's little-endian order to the big-endian order
						// RSAParameters expects.
						Array.Reverse(modulus);
						RSAParameters dp = new RSAParameters { Modulus = modulus, Exponent = exponent };
						// Disposes the previous provider so each import starts from a fresh key
						// container.
						RSA_Remote?.Dispose();
						RSA_Remote = new RSACryptoServiceProvider();
						RSA_Remote.ImportParameters(dp);
						bRSA_Remote = true;


					}

				}

			}
			catch(CryptographicException ex)
			{
				bRSA_Remote=false;
				_errorMessage = ex.Message;
			}
			catch (Exception ex)
			{
				bRSA_Remote=false;
				_errorMessage = ex.Message;
			}
			finally
			{
				// Both buffers are freed on every path; freeing IntPtr.Zero does nothing.
				Marshal.FreeHGlobal(pbRSAPublicKey);
				Marshal.FreeHGlobal(pcbRSAPublicKeyBlob);
			}
			return bRSA_Remote;

		}
		/// <summary>
		/// Packs the 32-byte AES key followed by the 16-byte IV into one 48-byte buffer and
		/// encrypts it with PKCS#1 v1.5 padding (fOAEP false). The output is as long as the
		/// modulus, for example 256 bytes for a 2048-bit key. Any failure yields an empty array,
		/// not null.
		/// </summary>
		public byte[] ExportSessionKeyIV_AES()
		{
			byte[] KeyIV;
			try
			{
				// Encrypt the AES Session Key with the public key
				// using the ImportRemoteCertificate before this routine
				// send the resulting byte[] to the server
				KeyIV = new byte[48];
				Buffer.BlockCopy(AES.Key, 0, KeyIV, 0, AES.Key.Length);
				Buffer.BlockCopy(AES.IV, 0, KeyIV, AES.Key.Length, AES.IV.Length);
				byte[] b = RSA_Remote.Encrypt(KeyIV, false);
				_errorMessage = string.Empty;
				return b;
			}
			catch (CryptographicException ex)
			{
				_errorMessage = ex.Message;
			}
			catch (Exception ex)
			{
				_errorMessage = ex.Message;
			}
			return new byte[0];

		}

		/// <summary>
		/// Returns null in three cases: AES is unavailable, data is null (leaving _errorMessage
		/// unchanged), or encryption throws. Every call uses the same key and IV that
		/// ExportSessionKeyIV_AES sent out. With PKCS7 padding, 20 bytes of input become 32 bytes
		/// and 16 bytes become 32.
		/// </summary>
		public byte[] Encrypt_AES(byte[] data)
		{
			if(!bAES)
				{
				_errorMessage = "AES session key not available";
				return null;
				}
			if (data == null)
			{
			    return null;
			}													
			try
			{
				// CBC encrypt the data available in byte[] data
				MemoryStream oMsEncrypt = new MemoryStream();
				AES.Mode = CipherMode.CBC;
				AES.Padding = PaddingMode.PKCS7;
				CryptoStream oCsEncrypt = new CryptoStream(oMsEncrypt, AES.CreateEncryptor(), CryptoStreamMode.Write);
				oCsEncrypt.Write(data, 0, data.Length);
				// Writes the final padded block into the stream before ToArray reads it; without
				// this step the last block would be missing from the output.
				oCsEncrypt.FlushFinalBlock();
				byte[] b = oMsEncrypt.ToArray();
				oCsEncrypt.Close();
				oMsEncrypt.Close();
				return b;
				
			}
			catch (CryptographicException ex)
			{
				_errorMessage = ex.Message;
				return null;
			}
			catch (Exception ex)
			{
				_errorMessage = ex.Message;
				return null;
			}

		}
		
		
		#endregion
	}
}
