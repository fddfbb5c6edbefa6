using System;
using System.Security.Cryptography;

namespace Evrinex.SigPlusExtLite
{
    public class ImageHash
    {
        /// <summary>
        /// Returns 1 when the SHA-256 of the data, as hex, is the hash text (letter case and the
        /// white space round it, as a hash file holds it, aside); otherwise 0.
        /// </summary>
        public int VerifyHash(string hash, byte[] data)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                string dataHash = BitConverter.ToString(sha256.ComputeHash(data)).Replace("-", string.Empty);
                return string.Equals(dataHash, (hash ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase) ? 1 : 0;
            }
        }
    }
}
