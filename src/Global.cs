using System;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Text;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Evrinex.SigPlusExtLite.Support
{
    public partial class Global
    {
        #region Fields

        /// <summary>
        /// Caption font sizes are kept between 5 and 17. Fitting stops at the first size below 5.
        /// </summary>
        private const float MAXFONTSIZE = 17.0f;
        private const float MINFONTSIZE = 5.0f;
        private const float XMARGIN = 2.0f;
        private const float YMARGIN = 1.0f;
        /// <summary>
        /// fYOffset and fYOrigin are static, so concurrent callers of GetAppearanceFontSize would
        /// share them.
        /// </summary>
        private static float fYOffset;
        private static float fYOrigin;
        #endregion

        [DllImport("crypt32.dll", SetLastError = true)]
        public static extern bool CryptDecodeObjectEx(uint CertEncodingType, uint lpszStructType,
                                                        IntPtr pbEncoded, uint cbEncoded, uint flags,
                                                        IntPtr pDecodePara, IntPtr pvStructInfo, ref uint cbStructInfo);


        /// <summary>
        /// Reads a little-endian-on-x86 int at bitsIndex and advances it by 4 bytes. Throws if
        /// fewer than 4 bytes remain.
        /// </summary>
        public static int GetInt32(byte[] bits, ref int bitsIndex)
        {
            int val = BitConverter.ToInt32(bits, bitsIndex);
            bitsIndex += Marshal.SizeOf(val);
            return val;
        }

        public static byte[] GetBytes(byte[] bits, ref int bitsIndex, int length)
        {
            byte[] buffer = new byte[length];
            Buffer.BlockCopy(bits, bitsIndex, buffer, 0, length);
            bitsIndex += length;
            return buffer;
        }

        /// <summary>
        /// Unlike GetBytes, this does not advance the index, so the same bytes can be read again.
        /// </summary>
        public static byte[] GetBytesForEncryption(byte[] bits, int bitsIndex, int length)
        {
            byte[] buffer = new byte[length];
            Buffer.BlockCopy(bits, bitsIndex, buffer, 0, length);
            return buffer;
        }

        public static Int64 GetInt64(byte[] bits, ref int bitsIndex)
        {
            Int64 val = BitConverter.ToInt64(bits, bitsIndex);
            bitsIndex += Marshal.SizeOf(val);
            return val;
        }

        /// <summary>
        /// Returns the uppercase hex SHA-1 of the ASCII bytes, 40 characters long. Characters
        /// outside ASCII become '?' before hashing. Returns empty on error.
        /// </summary>
        public static string CalculateSHA1Hash(string input)
        {
            try
            {
                var sha1 = SHA1.Create();
                byte[] inputBytes = Encoding.ASCII.GetBytes(input);
                byte[] hash = sha1.ComputeHash(inputBytes);

                var sb = new StringBuilder();
                for (int i = 0; i < hash.Length; i++)
                {
                    sb.Append(hash[i].ToString("X2"));
                }

                return sb.ToString();
            }
            catch (Exception ex)
            {
                LoggerWrapper.Log("Global :: CalculateSHA1Hash() :: CalculateSHA1Hash - EXCEPTION " + ex.Message, LoggerWrapper.LoggingType.DEBUG);
                return string.Empty;
            }
        }

        public static byte[] StructureToByteArray(object obj)
        {
            int len = Marshal.SizeOf(obj);
            byte[] arr = new byte[len];
            IntPtr ptr = Marshal.AllocHGlobal(len);
            // fDeleteOld is true, so StructureToPtr frees what it treats as old data in freshly
            // allocated, uninitialised memory.
            Marshal.StructureToPtr(obj, ptr, true);
            Marshal.Copy(ptr, arr, 0, len);
            Marshal.FreeHGlobal(ptr);
            return arr;
        }

        /// <summary>
        /// The header is a 4-byte length followed by that many ASCII bytes. bitsIndex moves past
        /// the length even when the check fails.
        /// </summary>
        public static bool IsValidSignatureData(byte[] bits, ref int bitsIndex)
        {
            bool bRetValue = false;

            string strHeader = "$VPAD$2.0$";
            int iLen = GetInt32(bits, ref bitsIndex);
            if (iLen == strHeader.Length)
            {
                byte[] strHead = GetBytes(bits, ref bitsIndex, iLen);
                if (Encoding.ASCII.GetString(strHead, 0, iLen) == strHeader)
                    bRetValue = true;
            }
            return bRetValue;
        }

        /// <summary>
        /// Converts Unix seconds to FILETIME ticks of 100 ns since 1601. For example, time_t 0
        /// gives 116444736000000000, which is 1970-01-01 UTC.
        /// </summary>
        public static DateTime Time_T2DateTime(Int64 time_t)
        {
            return DateTime.FromFileTimeUtc(10000000 * time_t + 116444736000000000); // 116444736000000000 is added to shift the timescale from 1970 to 1601 
        }

        /// <summary>
        /// Tries to fit the text into at most two lines by splitting at the last space, dropping
        /// the font size by 1 until both lines fit or the size falls below 5. Returns 0 for empty
        /// text. The returned size can be below MINFONTSIZE, so callers must check it.
        /// </summary>
        public static float GetMaxFontSizeForText(string strText, float fontSize, float iAvailableWidth, out string strLine1, out string strLine2)
        {
            if (string.IsNullOrEmpty(strText))
            {
                strLine1 = string.Empty;
                strLine2 = string.Empty;
                return 0;
            }
            float fMinFontSize = MINFONTSIZE;
            bool bBroken;
            string strTempText = strText;
            string strOverflowText = string.Empty;

            if (fontSize > MAXFONTSIZE)
                fontSize = MAXFONTSIZE;   // Upper Limit of FontSize

            do
            {
                strTempText = strText;
                strOverflowText = string.Empty;
                bBroken = false;

                // A new Font is created on every attempt.
                Font newFont = new Font(FontFamily.GenericSansSerif, fontSize);
                Size nameSizeTemp = TextRenderer.MeasureText(strTempText, newFont);
                bool isBroken = false;

                // Only one split is made: the second line is never split again, so a long second
                // line forces a smaller font.
                while (nameSizeTemp.Width > iAvailableWidth)
                {
                    if (!isBroken)
                    {
                        int lastSpaceIndex = -1;
                        lastSpaceIndex = strTempText.LastIndexOf(" ");

                        if (lastSpaceIndex == -1)
                        {
                            strOverflowText = strTempText;
                            strTempText = "";
                        }
                        else
                        {
                            strOverflowText = strTempText.Substring(lastSpaceIndex + 1);//to get next text with space in strOverflowText
                            strTempText = strTempText.Substring(0, lastSpaceIndex); //to get text till next next space in strTempText
                            isBroken = true;
                        }
                    }

                    nameSizeTemp = TextRenderer.MeasureText(strTempText, newFont);
                    Size overflowSizeTemp = TextRenderer.MeasureText(strOverflowText, newFont);

                    if (overflowSizeTemp.Width > iAvailableWidth || nameSizeTemp.Width > iAvailableWidth)
                    {
                        fontSize--;
                        bBroken = true;
                        break;
                    }
                }
            } while (!(fontSize < fMinFontSize) && (bBroken != false));

            strLine1 = strTempText;
            strLine2 = strOverflowText;
            return fontSize;
        }

        /// <summary>
        /// Lays out up to four caption lines, two from each text, sized to the field. Returns false
        /// when even two lines need a font below 5.
        /// </summary>
        public static bool GetAppearanceFontSize(float iFieldWidth, float iFieldHeight, string strFirstText, string strSecondText, out string strFinal, out float fFinalFontSize, out int iNoOfLines)
        {
            var iLines = 4;     // No of Lines to be written across the Signature box 
            fFinalFontSize = MAXFONTSIZE;

            float iAvailableWidth = 0;
            float iAvailableHeight = 0;
            var bDone = true;

            iAvailableWidth = iFieldWidth - XMARGIN;
            iAvailableHeight = iFieldHeight;
            fYOrigin = YMARGIN;

            var strLine1 = "";
            var strLine2 = "";
            var strTemp1 = "";
            var strTemp2 = "";
            string strTemp;

            // A Length check throws on null text, so both texts must be non-null.
            if (strFirstText.Length <= 0)
            {
                fFinalFontSize = GetMaxFontSizeForText(strSecondText, fFinalFontSize, iAvailableWidth, out strLine1, out strLine2);
            }
            else if (strSecondText.Length <= 0)
            {
                fFinalFontSize = GetMaxFontSizeForText(strFirstText, fFinalFontSize, iAvailableWidth, out strLine1, out strLine2);
            }
            else
            {
                fFinalFontSize = GetMaxFontSizeForText(strFirstText, fFinalFontSize, iAvailableWidth, out strLine1, out strLine2);
                float fFirstFinalFontSize = GetMaxFontSizeForText(strSecondText, fFinalFontSize, iAvailableWidth, out strTemp1, out strTemp2);

                if (fFirstFinalFontSize < fFinalFontSize)
                    fFinalFontSize = GetMaxFontSizeForText(strFirstText, fFirstFinalFontSize, iAvailableWidth, out strLine1, out strLine2);

                iLines = 4;

                // Max Width Used for Full Name
                if (strTemp2.Length == 0)
                    iLines--;

                // Max Width Used for Last Name
                if (strTemp1.Length == 0)
                    iLines--;

                // Address Field Not Defined
                if (strLine2.Length == 0)
                    iLines--;

                // Full Name Field Not Defined
                if (strLine1.Length == 0)
                    iLines--;

                // The line height is assumed to equal the font size. For example, a field 41 high
                // with 4 lines gives (41-1)/4 = 10.
                float fNewFontSize = (iFieldHeight - YMARGIN) / iLines;

                if (fFinalFontSize > fNewFontSize)
                {
                    fFinalFontSize = GetMaxFontSizeForText(strSecondText, fNewFontSize, iAvailableWidth, out strTemp1, out strTemp2);
                    fFinalFontSize = GetMaxFontSizeForText(strFirstText, fFinalFontSize, iAvailableWidth, out strLine1, out strLine2);
                }

                // When the font is too small, the second text is dropped and only the first text's
                // lines are fitted.
                if (fFinalFontSize < MINFONTSIZE)
                {
                    strTemp2 = "";
                    strTemp1 = "";
                    iLines = 2;

                    // Address Field Not Defined
                    if (strLine2.Length == 0)
                        iLines--;

                    // Full Name Field Not Defined
                    if (strLine1.Length == 0)
                        iLines--;

                    fNewFontSize = (iFieldHeight - YMARGIN) / iLines;
                    fFinalFontSize = GetMaxFontSizeForText(strFirstText, fNewFontSize, iAvailableWidth, out strLine1, out strLine2);

                    if (fFinalFontSize < MINFONTSIZE)
                        bDone = false;
                }
            }

            if (bDone == true)
            {
                // If the first text fits on one line, the second text's lines move up by one.
                if (strLine2.Length == 0)
                {
                    strLine2 = strTemp1;
                    strTemp1 = strTemp2;
                    strTemp2 = "";
                }

                iLines = 4;

                if (strTemp2.Length == 0)
                    iLines--;

                if (strTemp1.Length == 0)
                    iLines--;

                if (strLine2.Length == 0)
                    iLines--;

                if (strLine1.Length == 0)
                    iLines--;

                // fYOrigin is YMARGIN (1), so the offset is the height left over after the lines.
                fYOffset = fYOrigin * (iAvailableHeight - ((fFinalFontSize * iLines) + YMARGIN));
            }

            strTemp = string.Empty;
            if (strLine2.Length == 0)
                strTemp = strLine1;
            else if (strTemp1.Length == 0)
                strTemp = strLine1 + Environment.NewLine + strLine2;
            else if (strTemp2.Length == 0)
                strTemp = strLine1 + Environment.NewLine + strLine2 + Environment.NewLine + strTemp1;
            else
                strTemp = strLine1 + Environment.NewLine + strLine2 + Environment.NewLine + strTemp1 + Environment.NewLine + strTemp2;

            strFinal = strTemp;
            iNoOfLines = iLines;

            return bDone;
        }
    }
}
