using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

using log4net;

using Evrinex.SigPlusExtLite.Common;

namespace Evrinex.SigPlusExtLite.JSON
{
    /// <summary>
    /// LoadIdleScreen, CloseIdleScreen, ModifyIdleScreenLogo and ResetIdleScreenLogo request. The
    /// idle screen (frmIdleScreen) runs on a thread of its own with its own message loop, so the
    /// reading thread goes on reading commands while it is shown; one is shown at a time.
    /// </summary>
    public class IdleScreen
    {
        #region Private Members
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private const string SDKNAME = "Evrinex Systems\\SigPlusExtLite";
        private const string IDLE_SCREEN_LOGO_PATH = "Idle Screen Logo";
        private const string CUSTOM_LOGO = "CustomLogo.png";

        /// <summary>
        /// The idle screen on show, or null. Program makes a new IdleScreen for every command, so
        /// CloseIdleScreen finds the window here.
        /// </summary>
        private static frmIdleScreen idleScreenForm;

        /// <summary>
        /// The idle screen's thread. Under Mono two threads must not build or tear down windows at
        /// once, so a new idle screen waits for the last one's thread to end.
        /// </summary>
        private static Thread idleScreenThread;
        #endregion Private Members

        #region Public properties
        public MetaData metadata { get; set; }

        /// <summary>
        /// Slideshow interval in milliseconds; the form's own 500 when the request gives none.
        /// </summary>
        public int duration { get; set; } = 500;
        public string configurationUrl { get; set; }
        public bool displayLogo { get; set; }
        public string domainName { get; set; }
        public int displayType { get; set; }

        /// <summary>
        /// ModifyIdleScreenLogo's picture, base64.
        /// </summary>
        public string logo { get; set; }
        #endregion Public properties

        #region Public Methods

        /// <summary>
        /// Closes the idle screen on show, then shows a new one with the request's settings on a
        /// thread of its own. Returns once the window exists (so a CloseIdleScreen right after it
        /// finds it), before its Load reads the configuration and pictures.
        /// </summary>
        public void LoadIdleScreen()
        {
            logger.Debug("IdleScreen :: LoadIdleScreen() :: displayType " + displayType + ", domain " + domainName);
            CloseIdleScreen();

            ManualResetEvent created = new ManualResetEvent(false);
            idleScreenThread = new Thread(() =>
            {
                try
                {
                    // The drawing library under Mono does not survive two threads loading fonts at once.
                    SigCaptureEvent.IsShown.WaitOne(10000);
                    frmIdleScreen form = new frmIdleScreen
                    {
                        Duration = duration,
                        ConfigurationUrl = configurationUrl,
                        DisplayLogo = displayLogo,
                        DomainName = domainName,
                        DisplayType = displayType
                    };
                    form.HandleCreated += (sender, e) => created.Set();
                    idleScreenForm = form;
                    Application.Run(form);
                }
                catch (Exception e)
                {
                    logger.Debug("IdleScreen :: LoadIdleScreen() :: EXCEPTION " + e.Message);
                }
                finally
                {
                    created.Set();
                }
            });
            idleScreenThread.SetApartmentState(ApartmentState.STA);
            idleScreenThread.IsBackground = true;
            idleScreenThread.Start();
            created.WaitOne(10000);
        }

        /// <summary>
        /// Closes the idle screen on show, if any, on its own thread, and waits for that thread to end.
        /// </summary>
        public void CloseIdleScreen()
        {
            logger.Debug("IdleScreen :: CloseIdleScreen()");
            frmIdleScreen form = idleScreenForm;
            idleScreenForm = null;

            if (form != null && form.IsHandleCreated)
            {
                form.BeginInvoke(new MethodInvoker(form.Close));
                idleScreenThread.Join(10000);
            }
        }

        /// <summary>
        /// Writes the picture as the domain's CustomLogo.png, which frmIdleScreen shows in place of
        /// the default logo. Text that is not a base64 picture throws, and nothing is written.
        /// </summary>
        public void SaveIdleScreenLogoIntoLocalPath(string logo)
        {
            logger.Debug("IdleScreen :: SaveIdleScreenLogoIntoLocalPath() :: domain " + domainName);
            string logoPath = CustomLogoPath;

            using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(logo)))
            {
                using (Image image = Image.FromStream(stream))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(logoPath));
                    image.Save(logoPath, ImageFormat.Png);
                }
            }
        }

        /// <summary>
        /// Deletes the domain's CustomLogo.png, so its idle screen shows the default logo again.
        /// </summary>
        public void ResetIdleScreenLogo()
        {
            logger.Debug("IdleScreen :: ResetIdleScreenLogo() :: domain " + domainName);
            string logoPath = CustomLogoPath;

            if (File.Exists(logoPath))
            {
                File.Delete(logoPath);
            }
        }
        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// ApplicationData\...\Idle Screen Logo\{domainName}\CustomLogo.png, where frmIdleScreen's
        /// SetIdleScreenLogo looks; a domainName that leaves that folder throws.
        /// </summary>
        private string CustomLogoPath
        {
            get { return frmIdleScreen.CombineWithinFolder(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), SDKNAME, IDLE_SCREEN_LOGO_PATH), domainName, CUSTOM_LOGO); }
        }
        #endregion Private Methods
    }
}
