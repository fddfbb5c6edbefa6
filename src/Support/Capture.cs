using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using AxSIGPLUSLib;

namespace Evrinex.SigPlusExtLite.Support
{
    /// <summary>
    /// The program's hold on the signature device for a signing session. The device work is done
    /// by the EvrinexCapture it holds; this class keeps the session's signature, image and custom
    /// text settings.
    /// </summary>
    public class Capture
    {
        private readonly EvrinexCapture evrinexCapture = new EvrinexCapture();

        internal EvrinexCapture EvrinexCapture
        {
            get { return evrinexCapture; }
        }

        public AxSigPlus AxSigPlus { get; set; }

        /// <summary>
        /// The file version of the registered SigPlus driver, or null when none is registered.
        /// </summary>
        public string SigPlusVersion
        {
            get { return evrinexCapture.GetSigPlusVersion(); }
        }

        /// <summary>
        /// True once GetDeviceStatus has found a signature pad.
        /// </summary>
        public bool UseEvrinexPad { get; private set; }

        /// <summary>
        /// True when a pen display was found.
        /// </summary>
        public bool UseTabletDisplay
        {
            get { return evrinexCapture.isGemViewConnected; }
        }

        /// <summary>
        /// 2 with a pen display, 1 with a signature pad, 0 with no device.
        /// </summary>
        public int GetDeviceStatus()
        {
            if (evrinexCapture.isGemViewConnected)
            {
                return 2;
            }

            UseEvrinexPad = AxSigPlus != null && evrinexCapture.IsPadConnected(AxSigPlus);
            return UseEvrinexPad ? 1 : 0;
        }

        public void CloseConnection()
        {
            evrinexCapture.CloseConnection(AxSigPlus);
        }

        #region Signature settings
        public string FirstName { get; private set; }
        public string LastName { get; private set; }
        public string EMail { get; private set; }
        public string Location { get; private set; }

        public void SetSignatureInfo(string firstName, string lastName, string eMail, string location)
        {
            FirstName = firstName;
            LastName = lastName;
            EMail = eMail;
            Location = location;
        }

        /// <summary>
        /// The picture's encoding, numbered in the order the extension's message names them
        /// ("png","jpg"): 0 (also the request's default) is PNG, 1 is JPEG; any other number is PNG.
        /// </summary>
        public int ImageFormat { get; private set; }
        public int ImageX { get; private set; }
        public int ImageY { get; private set; }
        public bool ImageTransparency { get; private set; }
        public bool ImageScaling { get; private set; }
        public float MaxUpScalePercent { get; private set; }

        public void SetImageDetails(int format, int width, int height, bool transparency, bool scaling, float maxUpScalePercent)
        {
            ImageFormat = format;
            ImageX = width;
            ImageY = height;
            ImageTransparency = transparency;
            ImageScaling = scaling;
            MaxUpScalePercent = maxUpScalePercent;
        }

        public int CustomTextPercent { get; set; }
        public string CustomTextLine1 { get; set; }
        public string CustomTextLine2 { get; set; }
        public bool DisplayCustomText { get; set; }
        public string RawDataFormat { get; set; }
        public string encryptionKey;

        public int MinSigPoints
        {
            get { return evrinexCapture._minSigPoints; }
            set { evrinexCapture._minSigPoints = value; }
        }

        public short InkThickness
        {
            get { return evrinexCapture._inkThickness; }
            set { evrinexCapture._inkThickness = value; }
        }

        public Color InkColor
        {
            get { return evrinexCapture._inkColor; }
            set { evrinexCapture._inkColor = value; }
        }
        #endregion

        #region Signature image
        private const float TEXT_MARGIN = 1.0f;

        /// <summary>
        /// The signature in EvrinexCapture.lstPoints (coordinates of a signing area of the given
        /// size) as a base64 picture of ImageX by ImageY (the signing area's size when 0) in
        /// ImageFormat. Ink in InkColor and InkThickness on white, or on transparent when
        /// ImageTransparency and PNG (JPEG has no transparency). Without ImageScaling the whole
        /// signing area is fitted into the image; with it the strokes alone are, enlarged by at
        /// most MaxUpScalePercent. With DisplayCustomText the bottom CustomTextPercent of the
        /// image holds CustomTextLine1 and 2 in black, laid out by Global.GetAppearanceFontSize,
        /// and the signature goes above it.
        /// </summary>
        internal string GetSignatureImageData(Size signingArea)
        {
            int width = ImageX > 0 ? ImageX : signingArea.Width;
            int height = ImageY > 0 ? ImageY : signingArea.Height;
            bool jpeg = ImageFormat == 1;
            int textHeight = DisplayCustomText ? height * CustomTextPercent / 100 : 0;
            RectangleF inkArea = new RectangleF(0, 0, width, height - textHeight);

            using (Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            using (MemoryStream stream = new MemoryStream())
            {
                graphics.Clear(ImageTransparency && !jpeg ? Color.Transparent : Color.White);
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                DrawInk(graphics, inkArea, signingArea);
                if (textHeight > 0)
                {
                    DrawCustomText(graphics, new RectangleF(0, height - textHeight, width, textHeight));
                }
                bitmap.Save(stream, jpeg ? System.Drawing.Imaging.ImageFormat.Jpeg : System.Drawing.Imaging.ImageFormat.Png);
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        /// <summary>
        /// Points at (0,0) are the ones EvrinexCapture kept from outside the area: they break the
        /// stroke. The last point of a stroke has fTouch false.
        /// </summary>
        private void DrawInk(Graphics graphics, RectangleF inkArea, Size signingArea)
        {
            EvrinexCapture.PenData[] points = evrinexCapture.lstPoints.Where(p => p.abs_x != 0 || p.abs_y != 0).ToArray();
            if (points.Length == 0 || inkArea.Height <= 0)
            {
                return;
            }
            RectangleF source = new RectangleF(0, 0, signingArea.Width, signingArea.Height);
            float maxScale = float.MaxValue;
            if (ImageScaling)
            {
                int left = points.Min(p => p.abs_x), top = points.Min(p => p.abs_y);
                source = new RectangleF(left, top, Math.Max(1, points.Max(p => p.abs_x) - left), Math.Max(1, points.Max(p => p.abs_y) - top));
                inkArea.Inflate(-InkThickness, -InkThickness);
                maxScale = 1 + MaxUpScalePercent / 100;
            }
            float scale = Math.Min(maxScale, Math.Min(inkArea.Width / source.Width, inkArea.Height / source.Height));
            float x0 = inkArea.X + (inkArea.Width - source.Width * scale) / 2 - source.X * scale;
            float y0 = inkArea.Y + (inkArea.Height - source.Height * scale) / 2 - source.Y * scale;

            using (Pen pen = new Pen(InkColor, InkThickness) { StartCap = LineCap.Round, EndCap = LineCap.Round, LineJoin = LineJoin.Round })
            {
                List<PointF> stroke = new List<PointF>();
                foreach (EvrinexCapture.PenData point in evrinexCapture.lstPoints)
                {
                    if (point.abs_x != 0 || point.abs_y != 0)
                    {
                        stroke.Add(new PointF(x0 + point.abs_x * scale, y0 + point.abs_y * scale));
                    }
                    if (!point.fTouch || (point.abs_x == 0 && point.abs_y == 0))
                    {
                        if (stroke.Count == 1)
                        {
                            stroke.Add(new PointF(stroke[0].X + 0.5f, stroke[0].Y));
                        }
                        if (stroke.Count > 1)
                        {
                            graphics.DrawLines(pen, stroke.ToArray());
                        }
                        stroke.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// GetAppearanceFontSize takes a line's height to be the font size, so the font is sized
        /// in pixels and the lines are that far apart. Text it cannot fit is left out.
        /// </summary>
        private void DrawCustomText(Graphics graphics, RectangleF field)
        {
            string text;
            float fontSize;
            int lines;
            if (!Global.GetAppearanceFontSize(field.Width, field.Height, CustomTextLine1 ?? string.Empty, CustomTextLine2 ?? string.Empty, out text, out fontSize, out lines) || fontSize <= 0)
            {
                return;
            }
            graphics.SetClip(field);
            using (Font font = new Font(FontFamily.GenericSansSerif, fontSize, GraphicsUnit.Pixel))
            {
                string[] textLines = text.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
                for (int i = 0; i < textLines.Length; i++)
                {
                    graphics.DrawString(textLines[i], font, Brushes.Black, field.X + TEXT_MARGIN, field.Y + TEXT_MARGIN + i * fontSize);
                }
            }
            graphics.ResetClip();
        }
        #endregion
    }
}
