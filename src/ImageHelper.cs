using System.Drawing;
using System.Drawing.Drawing2D;

namespace Evrinex.SigPlusExtLite
{
    public class ImageHelper
    {
        /// <summary>
        /// Returns a new picture of exactly width by height with the bitmap stretched into it, the
        /// aspect ratio not kept; the caller owns it.
        /// </summary>
        public Image ScaleImage(Bitmap bitmap, int width, int height)
        {
            Bitmap scaledImage = new Bitmap(width, height);

            using (Graphics graphics = Graphics.FromImage(scaledImage))
            {
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.DrawImage(bitmap, 0, 0, width, height);
            }

            return scaledImage;
        }
    }
}
