// Stand-in for the SigPlus signature pad driver control (AxSIGPLUSLib.AxSigPlus). No pad and no
// driver exist on this machine: this control plays both. A pad is attached while the environment
// variable STANDIN_SIGPAD holds "model:serial"; a pen display is attached while the pen display
// library (EvrinexTabletCapture stand-in) finds one. While the tablet is open the mouse on the
// control is the pen.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace AxSIGPLUSLib
{
    public class AxSigPlus : Control
    {
        private const string SIGNATURE_HEADER = "SIGPLUS-STANDIN";
        private const int PEN_DISPLAY_TYPE = 0x545A;

        private readonly object points = new object();
        private readonly List<List<int[]>> strokes = new List<List<int[]>>();
        private List<int[]> stroke;
        private int strokeStart;
        private short tabletState;
        private readonly StringBuilder autoKey = new StringBuilder();
        private byte[] key = new byte[32];
        private readonly Dictionary<short, Rectangle> hotSpots = new Dictionary<short, Rectangle>();
        private readonly Bitmap lcd = new Bitmap(320, 240);
        private Rectangle lcdWindow = new Rectangle(0, 0, 320, 240);
        private Rectangle sigWindow = new Rectangle(0, 0, 320, 240);
        private Font lcdFont = new Font(FontFamily.GenericSansSerif, 12, GraphicsUnit.Pixel);
        private byte[] bitmapBuffer;

        public AxSigPlus()
        {
            DoubleBuffered = true;
            using (Graphics graphics = Graphics.FromImage(lcd))
            {
                graphics.Clear(Color.White);
            }
        }

        #region Kept settings
        public short TabletType { get; set; }
        public short TabletComPort { get; set; } = 1;
        public bool TabletComTest { get; set; }
        public short ImageXSize { get; set; } = 500;
        public short ImageYSize { get; set; } = 150;
        public short ImagePenWidth { get; set; } = 1;
        public short DisplayPenWidth { get; set; } = 1;
        public short JustifyMode { get; set; }
        public short JustifyX { get; set; }
        public short JustifyY { get; set; }
        public int TabletLogicalXSize { get; set; } = 2000;
        public int TabletLogicalYSize { get; set; } = 600;
        public int TabletXStart { get; set; } = 400;
        public int TabletXStop { get; set; } = 2400;
        public int TabletYStart { get; set; } = 350;
        public int TabletYStop { get; set; } = 1050;
        public short EncryptionMode { get; set; }
        public short SigCompressionMode { get; set; }
        public int LCDCaptureMode { get; set; } = 1;
        public bool ImageTimeStamp { get; set; }
        public bool DisplayTimeStamp { get; set; }
        private short lcdPixelDepth = 1;
        private short[] lcdCompressionParameters = new short[4];
        private int eventEnableMask;
        private bool antiAlias;
        private bool enableColor;
        private bool disableMessageBoxes;
        private int lcdRetryCount;
        private int lcdType;
        private int[] lcdTabletMap = new int[7];

        public void SetLCDPixelDepth(short depth) { lcdPixelDepth = depth; }
        public void SetLCDCompressionParameters(short mode, short zMode, short fast, short slow) { lcdCompressionParameters = new[] { mode, zMode, fast, slow }; }
        public void SetEventEnableMask(int mask) { eventEnableMask = mask; }
        public void SetAntiAliasEnable(int enable) { antiAlias = enable != 0; }
        public void SetEnableColor(int enable) { enableColor = enable != 0; }
        public void DisableMessageBoxes(int disable) { disableMessageBoxes = disable != 0; }
        public void SetLCDRetryCount(int count) { lcdRetryCount = count; }
        public void SetLCDType(int type) { lcdType = type; }
        public void LCDSetTabletMap(int type, int x, int y, int width, int height, int lcdX, int lcdY) { lcdTabletMap = new[] { type, x, y, width, height, lcdX, lcdY }; }
        #endregion

        #region Tablet
        /// <summary>
        /// Opening (1) takes only while the device the tablet type names is attached: the pen
        /// display for types 4 and 0x545A, the pad for the others.
        /// </summary>
        public short TabletState
        {
            get { return tabletState; }
            set { tabletState = (short)(value == 1 && IsAttached() ? 1 : 0); }
        }

        private bool IsAttached()
        {
            if (TabletType == 4 || TabletType == PEN_DISPLAY_TYPE)
            {
                return new EvrinexTabletCapture.GemViewDeviceAccess().Present;
            }
            return PadSetting().Length == 2;
        }

        private static string[] PadSetting()
        {
            string pad = Environment.GetEnvironmentVariable("STANDIN_SIGPAD");
            return string.IsNullOrEmpty(pad) ? new string[0] : pad.Split(':');
        }

        public int TabletModelNumber()
        {
            return tabletState == 1 && PadSetting().Length == 2 ? int.Parse(PadSetting()[0], CultureInfo.InvariantCulture) : 0;
        }

        public int TabletSerialNumber()
        {
            return tabletState == 1 && PadSetting().Length == 2 ? int.Parse(PadSetting()[1], CultureInfo.InvariantCulture) : 0;
        }
        #endregion

        #region Pen
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (tabletState != 1 || e.Button != MouseButtons.Left)
            {
                return;
            }
            lock (points)
            {
                strokeStart = Environment.TickCount;
                stroke = new List<int[]>();
                strokes.Add(stroke);
                AddPoint(e.Location);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            lock (points)
            {
                if (stroke != null && tabletState == 1)
                {
                    AddPoint(e.Location);
                }
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            lock (points)
            {
                stroke = null;
            }
        }

        private void AddPoint(Point location)
        {
            stroke.Add(new[] { location.X, location.Y, 128, Environment.TickCount - strokeStart });
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.SmoothingMode = antiAlias ? SmoothingMode.AntiAlias : SmoothingMode.None;
            DrawStrokes(e.Graphics, ForeColor, DisplayPenWidth);
        }

        private void DrawStrokes(Graphics graphics, Color color, int width)
        {
            using (Pen pen = new Pen(color, Math.Max(1, width)) { StartCap = LineCap.Round, EndCap = LineCap.Round, LineJoin = LineJoin.Round })
            {
                lock (points)
                {
                    foreach (List<int[]> line in strokes)
                    {
                        Point[] linePoints = line.Select(p => new Point(p[0], p[1])).ToArray();
                        if (linePoints.Length == 1)
                        {
                            graphics.DrawLine(pen, linePoints[0], new Point(linePoints[0].X + 1, linePoints[0].Y));
                        }
                        else if (linePoints.Length > 1)
                        {
                            graphics.DrawLines(pen, linePoints);
                        }
                    }
                }
            }
        }
        #endregion

        #region Signature data
        public int NumberOfTabletPoints()
        {
            lock (points)
            {
                return strokes.Sum(s => s.Count);
            }
        }

        public short GetNumberOfStrokes()
        {
            lock (points)
            {
                return (short)strokes.Count;
            }
        }

        public short GetNumPointsForStroke(short strokeNumber)
        {
            lock (points)
            {
                return (short)(strokeNumber >= 0 && strokeNumber < strokes.Count ? strokes[strokeNumber].Count : 0);
            }
        }

        public int GetPointXValue(short strokeNumber, short pointNumber) { return PointValue(strokeNumber, pointNumber, 0); }
        public int GetPointYValue(short strokeNumber, short pointNumber) { return PointValue(strokeNumber, pointNumber, 1); }
        public int GetPointPValue(short strokeNumber, short pointNumber) { return PointValue(strokeNumber, pointNumber, 2); }
        public int GetPointTValue(short strokeNumber, short pointNumber) { return PointValue(strokeNumber, pointNumber, 3); }

        private int PointValue(short strokeNumber, short pointNumber, int field)
        {
            lock (points)
            {
                if (strokeNumber < 0 || strokeNumber >= strokes.Count || pointNumber < 0 || pointNumber >= strokes[strokeNumber].Count)
                {
                    return 0;
                }
                return strokes[strokeNumber][pointNumber][field];
            }
        }

        public void ClearTablet()
        {
            lock (points)
            {
                strokes.Clear();
                stroke = null;
            }
            Invalidate();
        }

        public void AutoKeyStart()
        {
            autoKey.Clear();
        }

        public string AutoKeyData
        {
            set { autoKey.Append(value); }
        }

        public void AutoKeyFinish()
        {
            using (SHA256 sha = SHA256.Create())
            {
                key = sha.ComputeHash(Encoding.UTF8.GetBytes(autoKey.ToString()));
            }
        }

        /// <summary>
        /// Hex text of a header (compression mode, encryption mode) and the strokes, one line a
        /// stroke of "x,y,p,t" points; deflated when SigCompressionMode is above 0 and encrypted
        /// with AES under the AutoKey key when EncryptionMode is not 0. Setting it loads the strokes
        /// back; text that does not decode under the current key loads no points.
        /// </summary>
        public string SigString
        {
            get
            {
                StringBuilder text = new StringBuilder(SIGNATURE_HEADER);
                lock (points)
                {
                    if (strokes.Count == 0)
                    {
                        return string.Empty;
                    }
                    foreach (List<int[]> line in strokes)
                    {
                        text.Append('\n').Append(string.Join(" ", line.Select(p => string.Join(",", p))));
                    }
                }
                byte[] data = Encoding.UTF8.GetBytes(text.ToString());
                if (SigCompressionMode > 0)
                {
                    data = Deflate(data, CompressionMode.Compress);
                }
                if (EncryptionMode != 0)
                {
                    data = Crypt(data, true);
                }
                byte[] sig = new byte[] { (byte)Math.Max((short)0, SigCompressionMode), (byte)(EncryptionMode != 0 ? 1 : 0) }.Concat(data).ToArray();
                return string.Concat(sig.Select(b => b.ToString("X2")));
            }
            set
            {
                List<List<int[]>> loaded = new List<List<int[]>>();
                try
                {
                    byte[] sig = Enumerable.Range(0, value.Length / 2).Select(i => Convert.ToByte(value.Substring(i * 2, 2), 16)).ToArray();
                    byte[] data = sig.Skip(2).ToArray();
                    if (sig[1] != 0)
                    {
                        data = Crypt(data, false);
                    }
                    if (sig[0] > 0)
                    {
                        data = Deflate(data, CompressionMode.Decompress);
                    }
                    string[] lines = Encoding.UTF8.GetString(data).Split('\n');
                    if (lines[0] == SIGNATURE_HEADER)
                    {
                        foreach (string line in lines.Skip(1))
                        {
                            loaded.Add(line.Split(' ').Select(p => p.Split(',').Select(v => int.Parse(v, CultureInfo.InvariantCulture)).ToArray()).ToList());
                        }
                    }
                }
                catch (Exception)
                {
                    loaded.Clear();
                }
                lock (points)
                {
                    strokes.Clear();
                    strokes.AddRange(loaded);
                    stroke = null;
                }
                Invalidate();
            }
        }

        private static byte[] Deflate(byte[] data, CompressionMode mode)
        {
            using (MemoryStream output = new MemoryStream())
            {
                using (DeflateStream deflate = new DeflateStream(mode == CompressionMode.Compress ? output : new MemoryStream(data), mode))
                {
                    if (mode == CompressionMode.Compress)
                    {
                        deflate.Write(data, 0, data.Length);
                    }
                    else
                    {
                        deflate.CopyTo(output);
                    }
                }
                return output.ToArray();
            }
        }

        private byte[] Crypt(byte[] data, bool encrypt)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                if (encrypt)
                {
                    aes.GenerateIV();
                    using (ICryptoTransform transform = aes.CreateEncryptor())
                    {
                        return aes.IV.Concat(transform.TransformFinalBlock(data, 0, data.Length)).ToArray();
                    }
                }
                aes.IV = data.Take(16).ToArray();
                using (ICryptoTransform transform = aes.CreateDecryptor())
                {
                    return transform.TransformFinalBlock(data, 16, data.Length - 16);
                }
            }
        }
        #endregion

        #region Image
        /// <summary>
        /// Renders the strokes, black on white, into a BMP of ImageXSize by ImageYSize.
        /// </summary>
        public void BitMapBufferWrite()
        {
            using (Bitmap bitmap = new Bitmap(Math.Max((short)1, ImageXSize), Math.Max((short)1, ImageYSize)))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            using (MemoryStream stream = new MemoryStream())
            {
                graphics.Clear(Color.White);
                DrawStrokes(graphics, Color.Black, ImagePenWidth);
                bitmap.Save(stream, ImageFormat.Bmp);
                bitmapBuffer = stream.ToArray();
            }
        }

        public int BitMapBufferSize()
        {
            return bitmapBuffer == null ? 0 : bitmapBuffer.Length;
        }

        public object GetBitmapBufferBytes()
        {
            return bitmapBuffer;
        }

        public void BitMapBufferClose()
        {
            bitmapBuffer = null;
        }
        #endregion

        #region LCD
        /// <summary>
        /// The LCD's width in the low 16 bits and its height in the high 16 bits.
        /// </summary>
        public int GetLCDSize()
        {
            return (lcd.Height << 16) | lcd.Width;
        }

        public void LCDSetWindow(short x, short y, short width, short height)
        {
            lcdWindow = new Rectangle(x, y, width, height);
        }

        public void SetSigWindow(short coord, short x, short y, short width, short height)
        {
            sigWindow = new Rectangle(x, y, width, height);
        }

        /// <summary>
        /// Clears the LCD inside the signature window (inside 1) or around it (inside 0).
        /// </summary>
        public void ClearSigWindow(short inside)
        {
            lock (lcd)
            {
                using (Graphics graphics = Graphics.FromImage(lcd))
                using (Region region = new Region(sigWindow))
                {
                    if (inside == 0)
                    {
                        region.Complement(new Rectangle(Point.Empty, lcd.Size));
                    }
                    graphics.FillRegion(Brushes.White, region);
                }
            }
        }

        /// <summary>
        /// Draws a picture file on the LCD at x, y, in width by height when both are given.
        /// Throws on a file that is no picture.
        /// </summary>
        public void LCDWriteFile(short destination, short mode, short x, short y, short width, short height, short format, string path)
        {
            using (Image image = Image.FromFile(path))
            {
                lock (lcd)
                {
                    using (Graphics graphics = Graphics.FromImage(lcd))
                    {
                        graphics.DrawImage(image, new Rectangle(x, y, width > 0 ? width : image.Width, height > 0 ? height : image.Height));
                    }
                }
            }
        }

        public void LCDSetFont(int height, int width, int weight, short italic, short underline, short pitchAndFamily, string faceName)
        {
            FontStyle style = (weight >= 700 ? FontStyle.Bold : FontStyle.Regular) | (italic != 0 ? FontStyle.Italic : FontStyle.Regular) | (underline != 0 ? FontStyle.Underline : FontStyle.Regular);
            lcdFont = new Font(string.IsNullOrEmpty(faceName) ? FontFamily.GenericSansSerif.Name : faceName, Math.Max(1, height), style, GraphicsUnit.Pixel);
        }

        public void LCDWriteString(short destination, short mode, short x, short y, short fontWidth, short fontHeight, short fontStyle, string text)
        {
            lock (lcd)
            {
                using (Graphics graphics = Graphics.FromImage(lcd))
                {
                    graphics.DrawString(text, lcdFont, Brushes.Black, x, y);
                }
            }
        }

        /// <summary>
        /// Mode 0 clears the region; other modes leave the picture as it is.
        /// </summary>
        public void LCDRefresh(short mode, short x, short y, short width, short height)
        {
            if (mode != 0)
            {
                return;
            }
            lock (lcd)
            {
                using (Graphics graphics = Graphics.FromImage(lcd))
                {
                    graphics.FillRectangle(Brushes.White, x, y, width, height);
                }
            }
        }
        #endregion

        #region Hot spots
        public void KeyPadAddHotSpot(short keyCode, short coord, short x, short y, short width, short height)
        {
            lock (hotSpots)
            {
                hotSpots[keyCode] = new Rectangle(x, y, width, height);
            }
        }

        /// <summary>
        /// Counts the pen points inside the hot spot.
        /// </summary>
        public short KeyPadQueryHotSpot(short keyCode)
        {
            Rectangle spot;
            lock (hotSpots)
            {
                if (!hotSpots.TryGetValue(keyCode, out spot))
                {
                    return 0;
                }
            }
            lock (points)
            {
                return (short)strokes.SelectMany(s => s).Count(p => spot.Contains(p[0], p[1]));
            }
        }

        public void KeyPadClearHotSpotList()
        {
            lock (hotSpots)
            {
                hotSpots.Clear();
            }
        }
        #endregion
    }
}
