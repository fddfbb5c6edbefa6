using System;
using System.IO;
using System.Reflection;
using log4net;
using Newtonsoft.Json;

using Evrinex.SigPlusExtLite.Common;

namespace Evrinex.SigPlusExtLite.JSON
{
    /// <summary>
    /// CustomSigningWindow request: the four parts of a signing window layout. A valid request is
    /// kept under the user's ApplicationData, and every later SignatureCapture whose request says
    /// customWindow takes its layout from there.
    /// </summary>
    public class CustomSigningWindow : SigningWindowProperties
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private const string SDKNAME = "Evrinex Systems\\SigPlusExtLite";
        private const string CUSTOM_SIGNING_WINDOW_PATH = "Custom Signing Window";
        private const string CUSTOM_SIGNING_WINDOW_FILE = "CustomSigningWindow.json";

        public MetaData metadata { get; set; }

        private static string CustomSigningWindowFile
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), SDKNAME, CUSTOM_SIGNING_WINDOW_PATH, CUSTOM_SIGNING_WINDOW_FILE); }
        }

        public bool CustomSigningWindowValidation(bool isGemView, string displayName, int monitorNumber, out string message, out int type) { throw new NotImplementedException("issue 4"); }
        public void WriteOutputMessageCustomSigningWindow(string message, int type) { throw new NotImplementedException("issue 4"); }
        public void GetCustomSigningWindowAttributes() { throw new NotImplementedException("issue 4"); }

        public bool SaveCustomSigningWindowJSONToLocalPath(string text)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(CustomSigningWindowFile));
                File.WriteAllText(CustomSigningWindowFile, text);
                return true;
            }
            catch (Exception e)
            {
                logger.Debug("CustomSigningWindow :: SaveCustomSigningWindowJSONToLocalPath() :: EXCEPTION " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// The saved layout, or null when none is saved.
        /// </summary>
        public static SigningWindowProperties GetSavedSigningWindowProperties()
        {
            try
            {
                return File.Exists(CustomSigningWindowFile) ? JsonConvert.DeserializeObject<SigningWindowProperties>(File.ReadAllText(CustomSigningWindowFile)) : null;
            }
            catch (Exception e)
            {
                logger.Debug("CustomSigningWindow :: GetSavedSigningWindowProperties() :: EXCEPTION " + e.Message);
                return null;
            }
        }

        public void ResetCustomWindow()
        {
            if (File.Exists(CustomSigningWindowFile))
            {
                File.Delete(CustomSigningWindowFile);
            }
        }
    }
}
