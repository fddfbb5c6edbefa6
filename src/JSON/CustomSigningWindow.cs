using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using log4net;
using Newtonsoft.Json;

using Evrinex.SigPlusExtLite.Common;
using Evrinex.SigPlusExtLite.Support;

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
        private const string NO_CUSTOM_SIGNING_WINDOW = "No custom signing window is saved.";
        private const int INVALID = -1;

        public MetaData metadata { get; set; }

        private static string CustomSigningWindowFile
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), SDKNAME, CUSTOM_SIGNING_WINDOW_PATH, CUSTOM_SIGNING_WINDOW_FILE); }
        }

        #region Validation

        /// <summary>
        /// Checks the layout against the screen the signing window opens on: the pen display's
        /// (monitorNumber, else displayName) when isGemView, else the primary screen. Locations are
        /// relative to that screen; the signing area, the icon button container and the buttons are
        /// measured against the window's size (the screen's where the request leaves it unset).
        /// Unset values are not checked. message names the first wrong value (empty when there is
        /// none); type is the reply's status: Constants.SUCCESS, or -1 for a wrong value.
        /// </summary>
        public bool CustomSigningWindowValidation(bool isGemView, string displayName, int monitorNumber, out string message, out int type)
        {
            Screen[] screens = Screen.AllScreens;
            Screen screen = Screen.PrimaryScreen;
            if (isGemView)
            {
                screen = monitorNumber >= 0 && monitorNumber < screens.Length ? screens[monitorNumber] : screens.FirstOrDefault(s => s.DeviceName == displayName) ?? screen;
            }
            logger.Debug("CustomSigningWindow :: CustomSigningWindowValidation() :: Screen " + screen.DeviceName + " " + screen.Bounds.ToString());

            message = FindWrongValue(screen.Bounds.Width, screen.Bounds.Height);
            type = message == null ? Constants.SUCCESS : INVALID;
            message = message ?? string.Empty;
            logger.Debug("CustomSigningWindow :: CustomSigningWindowValidation() :: " + message);
            return type == Constants.SUCCESS;
        }

        /// <summary>
        /// The message for the first wrong value, or null when all are right.
        /// </summary>
        private string FindWrongValue(int screenWidth, int screenHeight)
        {
            SigningWindow window = signingWindow ?? new SigningWindow();
            WindowSize windowSize = window.size ?? new WindowSize();
            Location windowLocation = window.location ?? new Location();
            SigningArea area = signingArea ?? new SigningArea();
            WindowSize areaSize = area.size ?? new WindowSize();
            Location areaLocation = area.location ?? new Location();
            SigningWindowIconButtonsContainer container = signingWindowIconButtonsContainer ?? new SigningWindowIconButtonsContainer();
            SigningWindowIconButtons buttons = signingWindowIconButtons ?? new SigningWindowIconButtons();

            int width = windowSize.width ?? screenWidth;
            int height = windowSize.height ?? screenHeight;
            // the container's size is its width when docked at a side, else its height
            int across = container.dock == (int)DockStyle.Left || container.dock == (int)DockStyle.Right ? width : height;

            string[] wrongValues =
            {
                CheckColor("signingWindow.backColor", window.backColor),
                CheckEnum<FormWindowState>("signingWindow.windowState", window.windowState),
                CheckEnum<FormBorderStyle>("signingWindow.formBorderStyle", window.formBorderStyle),
                CheckRange("signingWindow.size.width", windowSize.width, 1, screenWidth),
                CheckRange("signingWindow.size.height", windowSize.height, 1, screenHeight),
                CheckRange("signingWindow.location.x", windowLocation.x, 0, screenWidth - (windowSize.width ?? 1)),
                CheckRange("signingWindow.location.y", windowLocation.y, 0, screenHeight - (windowSize.height ?? 1)),
                CheckColor("signingArea.backColor", area.backColor),
                CheckEnum<DockStyle>("signingArea.dock", area.dock),
                CheckRange("signingArea.size.width", areaSize.width, 1, width),
                CheckRange("signingArea.size.height", areaSize.height, 1, height),
                CheckRange("signingArea.location.x", areaLocation.x, 0, width - (areaSize.width ?? 1)),
                CheckRange("signingArea.location.y", areaLocation.y, 0, height - (areaSize.height ?? 1)),
                CheckColor("signingWindowIconButtonsContainer.backColor", container.backColor),
                CheckEnum<DockStyle>("signingWindowIconButtonsContainer.dock", container.dock),
                CheckRange("signingWindowIconButtonsContainer.size", container.size, 1, across),
                CheckSpacing("signingWindowIconButtonsContainer.padding", container.padding, across),
                CheckColor("signingWindowIconButtons.backColor", buttons.backColor),
                CheckRange("signingWindowIconButtons.size", buttons.size, 1, across),
                CheckSpacing("signingWindowIconButtons.margin", buttons.margin, across),
                CheckIcon("signingWindowIconButtons.iconOK", buttons.iconOK),
                CheckIcon("signingWindowIconButtons.iconCancel", buttons.iconCancel),
                CheckIcon("signingWindowIconButtons.iconClear", buttons.iconClear)
            };
            return wrongValues.FirstOrDefault(wrongValue => wrongValue != null);
        }

        /// <summary>
        /// A colour is what ColorTranslator.FromHtml reads ("#RRGGBB", "#RGB", a colour name).
        /// </summary>
        private static string CheckColor(string name, string value)
        {
            try
            {
                ColorTranslator.FromHtml(value);
                return null;
            }
            catch (Exception)
            {
                return name + " \"" + value + "\" is not a color.";
            }
        }

        private static string CheckEnum<T>(string name, int value)
        {
            return Enum.IsDefined(typeof(T), value) ? null : name + " " + value + " is not a " + typeof(T).Name + " value.";
        }

        private static string CheckRange(string name, int? value, int min, int max)
        {
            return value == null || (value >= min && value <= max) ? null : name + " " + value + " is out of range " + min + " to " + max + ".";
        }

        private static string CheckSpacing(string name, PaddingOrMargin spacing, int max)
        {
            if (spacing == null)
            {
                return null;
            }
            return CheckRange(name + ".all", spacing.all, 0, max) ?? CheckRange(name + ".left", spacing.left, 0, max) ?? CheckRange(name + ".top", spacing.top, 0, max)
                ?? CheckRange(name + ".right", spacing.right, 0, max) ?? CheckRange(name + ".bottom", spacing.bottom, 0, max);
        }

        /// <summary>
        /// An icon's image is base64 of a picture file; an unset image keeps the standard icon.
        /// </summary>
        private static string CheckIcon(string name, IconBackColorAndImage icon)
        {
            if (icon == null)
            {
                return null;
            }
            if (!string.IsNullOrEmpty(icon.image))
            {
                try
                {
                    using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(icon.image)))
                    using (Image.FromStream(stream))
                    {
                    }
                }
                catch (Exception)
                {
                    return name + ".image is not a base64 picture.";
                }
            }
            return CheckColor(name + ".backColor", icon.backColor);
        }

        #endregion

        /// <summary>
        /// type is the status CustomSigningWindowValidation gave; message goes out as errorMsg
        /// unless it is Constants.SUCCESS.
        /// </summary>
        public void WriteOutputMessageCustomSigningWindow(string message, int type)
        {
            Global.writeOutputMessage(new CustomSigningWindowResponse
            {
                responseType = Command.CUSTOMSIGNINGWINDOW,
                status = type,
                errorMsg = type == Constants.SUCCESS ? null : message
            });
        }

        /// <summary>
        /// Answers with the saved layout's four parts, or status -1 and a message when none is saved.
        /// </summary>
        public void GetCustomSigningWindowAttributes()
        {
            CustomSigningWindowResponse response = new CustomSigningWindowResponse { responseType = Command.CUSTOMWINDOWATTRIBUTES };
            SigningWindowProperties saved = GetSavedSigningWindowProperties();
            if (saved == null)
            {
                response.status = INVALID;
                response.errorMsg = NO_CUSTOM_SIGNING_WINDOW;
            }
            else
            {
                response.status = Constants.SUCCESS;
                response.signingWindow = saved.signingWindow;
                response.signingArea = saved.signingArea;
                response.signingWindowIconButtonsContainer = saved.signingWindowIconButtonsContainer;
                response.signingWindowIconButtons = saved.signingWindowIconButtons;
            }
            logger.Debug("CustomSigningWindow :: GetCustomSigningWindowAttributes() :: status " + response.status);
            Global.writeOutputMessage(response);
        }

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

    /// <summary>
    /// Reply to CustomSigningWindow (status and errorMsg) and to GetCustomWindowAttributes (also
    /// the saved layout's four parts). Members left null are not written.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class CustomSigningWindowResponse : SigningWindowProperties
    {
        public int status { get; set; }
        public int responseType { get; set; }
        public String errorMsg { get; set; }
    }
}
