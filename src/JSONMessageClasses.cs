using System;

namespace Evrinex.SigPlusExtLite
{
    /// <summary>
    /// Request sent to the signature helper; property names keep their camel case because they are
    /// the JSON keys the helper reads.
    /// </summary>
    public class JSONMessageIN
    {
        // SigPlusExtLiteLib doesn't use the firstname, lastname, email, or location properties
        // This is a server side function
        public string firstName { get; set; }
        public string lastName { get; set; }
        public string eMail { get; set; }
        public string location { get; set; }

        /// <summary>
        /// Chooses the image encoding that comes back base64 in imageData.
        /// </summary>
        public int imageFormat { get; set; }
        // SetImageXSize

        public int imageX { get; set; }
        // SetImageYSize
        public int imageY { get; set; }
        // SetImageTransparency
        public bool imageTransparency { get; set; }

        // SetImageScaling
        public bool imageScaling { get; set; }

        // SetMaxUpScalePercent
        public float maxUpScalePercent { get; set; }

        // SetUseDefaultDialog
        // Not used in SigPlusExtLite (true)

        // SetUseBackgroundImage
        // Not used in SigPlusExtLite (true)

        // SetPromptBoxText
        // Not used in SigPlusExtLite
        
        // SetRawDataFormat
        public string rawDataFormat { get; set; }
        // SetMinSigPoints
        public int minSigPoints { get; set; }
        // AddCustomText
        public bool displayCustomTextDetails { get; set; }
        /// <summary>
        /// Size of the custom text lines, given as a percentage.
        /// </summary>
        public int customTextPercent { get; set; }
        public string customTextLine1 { get; set; }
        public string customTextLine2 { get; set; }
        // SetDefaultPenThickness
        public string penThickness { get; set; }
        // SetDefaultPenColor
        public string penColor { get; set; }
        // SetMetadataURL
        public string metadataurl { get; set; }
        // SetIdleDisplaySeconds
        public string idleDisplay { get; set; }
        // SetPushCurrentTab
        public string pushCurrentTab { get; set; }
        // SetEncryptionMode
        public short encryptionMode { get; set; }
        // SetEncryptionKey
        public string encryptionKey { get; set; }
        // SetSigCompressionMode
        public short sigCompressionMode { get { return _sigCompressionMode; } set { _sigCompressionMode = value; } }
        /// <summary>
        /// Starts at -1 so that an unset compression mode stays distinguishable from an explicit 0,
        /// which the default for short would otherwise give.
        /// </summary>
        private short _sigCompressionMode = -1;
        // SetSigDuration
        public int duration { get; set; }
        // Demo - to show on LCD screen
        public bool displayLogo { get; set; }
        // Demo  - used to restart timeout on JS app
        public string deviceStatus { get; set; }
        // Set to use custom window
        public bool customWindow { get; set; }
    }

    /// <summary>
    /// Pairs an image with its hash: image holds base64 text and hash a SHA256 digest.
    /// </summary>
    public class ImageList
    {
        public string image { get; set; } // Convert to base64
        public string hash { get; set; } // SHA256
    }
    public class ImageHashList
    {
        public ImageList Image { get; set; }
    }

    /// <summary>
    /// Response returned by the signature helper; errorMsg carries the failure text when isSigned
    /// is false.
    /// </summary>
    public class JSONMessageOUT
    {
        // Standard Return Message
        public bool isSigned { get; set; }
        // base64 "png","jpg"
        public string imageData { get; set; }
        public string rawData { get; set; }
        public string sigString { get; set; }
        public string padInfo { get; set; }
        public string errorMsg { get; set; }
        /// <summary>
        /// screenLeft and screenTop give the screen position reported with the response.
        /// </summary>
        public int screenLeft { get; set; }
        /// <summary>
        /// Here deviceStatus is an int, while the request declares deviceStatus as a string, so the
        /// two cannot share a type.
        /// </summary>
        public int deviceStatus { get; set; }
        public int responseType { get; set; }
        public int screenTop { get; set; }
    }
}
