using System;
using System.Drawing;
using Svg;

namespace Evrinex.SigPlusExtLite.SvgParser
{
    /// <summary>
    /// Loads SVG files, scaling them down proportionally so their height is at most
    /// MaximumSize.Height.
    /// </summary>
    public static class SvgParser
    {
        #region Properties

        /// <summary>
        /// MaximumSize is static and shared by all callers. Until it is set, its height is 0 and
        /// every document with a positive height is scaled to height 0.
        /// </summary>
        public static Size MaximumSize { get; set; }

        #endregion

        #region Methods

        public static Bitmap GetBitmapFromSVG(String filePath)
        {
            return GetSvgDocument(filePath).Draw();
        }

        public static SvgDocument GetSvgDocument(String filePath)
        {
            return AdjustSize(SvgDocument.Open(filePath));
        }

        private static SvgDocument AdjustSize(SvgDocument document)
        {
            // Only documents taller than the limit are scaled down; smaller ones are never
            // enlarged. The width is computed from the width-to-height ratio: for example, 200x100
            // with a limit of 50 becomes 100x50.
            if (document.Height > MaximumSize.Height)
            {
                document.Width = (int)((double)(float)document.Width / (float)document.Height * MaximumSize.Height);
                document.Height = MaximumSize.Height;
            }
            return document;
        }

        #endregion
    }
}
