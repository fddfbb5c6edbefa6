using System.Drawing;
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
    }
}
