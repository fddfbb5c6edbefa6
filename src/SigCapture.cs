using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using AxSIGPLUSLib;
using log4net;
using Newtonsoft.Json;
using Evrinex.SigPlusExtLite.JSON;
using Evrinex.SigPlusExtLite.Support;

namespace Evrinex.SigPlusExtLite
{
    /// <summary>
    /// The signing window. Program sets Sign and CaptureClass and shows it modally on the reading
    /// thread. A LoadSignatureCaptureWindow request (Sign.IsLoadSigCapture) only loads it: it hides
    /// itself, which ends ShowDialog, and the next SignatureCapture shows the same window again.
    /// Every other showing is a signing session, which ends with exactly one SignResponse.
    /// </summary>
    public class SigCapture : Form
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string MSG_SIGNING_CANCELLED = "The signing was cancelled.";
        private const string MSG_DEVICE_NOT_OPENED = "Evrinex SigPlusExtLite could not open the signature pad.";
        private const string MSG_TOO_FEW_POINTS = "Too short: a signature needs at least {0} points. Please sign again.";

        /// <summary>
        /// True from the pad's opening until the session's one SignResponse is written.
        /// </summary>
        private bool isSigning;
        private FlowLayoutPanel pnlButtons;
        private Button btnOK;
        private Button btnClear;
        private Button btnCancel;
        private Label lblMessage;

        public AxSigPlus AxSigPlus { get; }
        public Sign Sign { get; set; }
        public Capture CaptureClass { get; set; }
        public LoadIndicator LoadIndicator { get; set; }
        public bool IsTabletDisplay { get; set; }
        public string GemViewDisplayName { get; set; }
        public int GemViewMonitorNumber { get; set; }

        public SigCapture()
        {
            SigCaptureEvent.IsShown.WaitOne(10000);
            AxSigPlus = new AxSigPlus();
            InitializeComponent();
        }

        #region Window events
        /// <summary>
        /// The saved custom layout is applied once, when the window first loads.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            if (Sign != null && Sign.customWindow)
            {
                SigningWindowProperties properties = CustomSigningWindow.GetSavedSigningWindowProperties();
                try
                {
                    if (properties != null)
                    {
                        ApplyCustomLayout(properties);
                    }
                }
                catch (Exception ex)
                {
                    logger.Debug("SigCapture :: OnLoad() :: EXCEPTION " + ex.Message);
                }
            }
            base.OnLoad(e);
        }

        /// <summary>
        /// Each showing either hides the window again (load only), after the show has finished, or
        /// starts a signing session at once, so the pad is open before the signer's first stroke
        /// is read.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (!Visible || Sign == null)
            {
                return;
            }
            if (Sign.IsLoadSigCapture)
            {
                logger.Debug("SigCapture :: OnVisibleChanged() :: loaded, hiding until SignatureCapture");
                BeginInvoke(new MethodInvoker(Hide));
            }
            else
            {
                StartSigning();
            }
        }

        /// <summary>
        /// Closing the window during a session (the window's close box, Escape) is a cancel.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (EndSession())
            {
                Sign.WriteOutPutMessage(MSG_SIGNING_CANCELLED);
            }
            base.OnFormClosing(e);
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            EvrinexCapture evrinexCapture = CaptureClass.EvrinexCapture;
            evrinexCapture.GetPoints(AxSigPlus);
            logger.Debug("SigCapture :: btnOK_Click() :: points " + evrinexCapture.lstPoints.Count);
            if (!evrinexCapture._isSignature)
            {
                lblMessage.Text = string.Format(MSG_TOO_FEW_POINTS, evrinexCapture._minSigPoints);
                return;
            }

            try
            {
                SignResponse response = new SignResponse
                {
                    isSigned = true,
                    imageData = CaptureClass.GetSignatureImageData(AxSigPlus.ClientSize),
                    rawData = string.Empty,
                    sigString = evrinexCapture.GetSigString(Sign.encryptionMode, Sign.encryptionKey, Sign.sigCompressionMode, AxSigPlus),
                    padInfo = JsonConvert.SerializeObject(new { padName = evrinexCapture._padName, padSerialNumber = evrinexCapture._padSerialNumber })
                };
                if (EndSession())
                {
                    Global.writeOutputMessage(response);
                }
            }
            catch (Exception ex)
            {
                logger.Debug("SigCapture :: btnOK_Click() :: EXCEPTION " + ex.Message);
                if (EndSession())
                {
                    Sign.WriteOutPutMessage(ex.Message);
                }
            }
            Close();
        }

        private void btnClear_Click(object sender, EventArgs e)
        {
            CaptureClass.EvrinexCapture.ClearSign(AxSigPlus);
            lblMessage.Text = string.Empty;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }
        #endregion

        #region Signing
        /// <summary>
        /// Closes the LoadIndicator, applies the Sign request to CaptureClass and opens the pad. A
        /// pad that does not open, or a request that cannot be applied, answers with the error and
        /// closes the window.
        /// </summary>
        private void StartSigning()
        {
            // A modal window disables the others, and under Mono a disabled form ignores Close:
            // Dispose takes it away.
            if (LoadIndicator != null)
            {
                LoadIndicator.Dispose();
                LoadIndicator = null;
            }

            lblMessage.Text = string.Empty;
            isSigning = true;
            string error = MSG_DEVICE_NOT_OPENED;
            try
            {
                ApplySignRequest();
                // The pen's points are the control's own coordinates; EvrinexCapture.GetPoints
                // keeps only those inside ImageXSize by ImageYSize, so that is the signing area.
                AxSigPlus.ImageXSize = (short)AxSigPlus.ClientSize.Width;
                AxSigPlus.ImageYSize = (short)AxSigPlus.ClientSize.Height;
                if (CaptureClass.EvrinexCapture.StartSign(AxSigPlus))
                {
                    // A window shown again after LoadSignatureCaptureWindow still holds the last
                    // session's strokes.
                    CaptureClass.EvrinexCapture.ClearSign(AxSigPlus);
                    Activate();
                    return;
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }

            logger.Debug("SigCapture :: StartSigning() :: " + error);
            EndSession();
            Sign.WriteOutPutMessage(error);
            BeginInvoke(new MethodInvoker(Close));
        }

        /// <summary>
        /// minSigPoints, penThickness and penColor left out keep what CaptureClass holds: the last
        /// request's until SignComplete makes a new Capture, at first EvrinexCapture's defaults.
        /// penColor takes the forms ColorTranslator.FromHtml reads, as SetPenDetails does.
        /// </summary>
        private void ApplySignRequest()
        {
            CaptureClass.SetSignatureInfo(Sign.firstName, Sign.lastName, Sign.eMail, Sign.location);
            CaptureClass.SetImageDetails(Sign.imageFormat, Sign.imageX, Sign.imageY, Sign.imageTransparency, Sign.imageScaling, Sign.maxUpScalePercent);
            CaptureClass.DisplayCustomText = Sign.displayCustomTextDetails;
            CaptureClass.CustomTextPercent = Sign.customTextPercent;
            CaptureClass.CustomTextLine1 = Sign.customTextLine1;
            CaptureClass.CustomTextLine2 = Sign.customTextLine2;
            CaptureClass.RawDataFormat = Sign.rawDataFormat;
            CaptureClass.encryptionKey = Sign.encryptionKey;
            if (Sign.minSigPoints > 0)
            {
                CaptureClass.MinSigPoints = Sign.minSigPoints;
            }
            if (short.TryParse(Sign.penThickness, out short thickness) && thickness > 0)
            {
                CaptureClass.InkThickness = thickness;
            }
            if (!string.IsNullOrEmpty(Sign.penColor))
            {
                CaptureClass.InkColor = ColorTranslator.FromHtml(Sign.penColor);
            }
        }

        /// <summary>
        /// Ends the signing session and closes the pad. True only the first time, so a session
        /// writes one reply.
        /// </summary>
        private bool EndSession()
        {
            if (!isSigning)
            {
                return false;
            }
            isSigning = false;
            CaptureClass.CloseConnection();
            return true;
        }
        #endregion

        #region Layout
        /// <summary>
        /// Takes the saved custom window's parts that are given. Locations are on the screen the
        /// window opens on (the pen display's in the pen-display branch); window state, border
        /// style and dock are the numbers of FormWindowState, FormBorderStyle and DockStyle.
        /// </summary>
        private void ApplyCustomLayout(SigningWindowProperties properties)
        {
            logger.Debug("SigCapture :: ApplyCustomLayout() :: custom signing window");
            Screen[] screens = Screen.AllScreens;
            Rectangle area = IsTabletDisplay && GemViewMonitorNumber >= 0 && GemViewMonitorNumber < screens.Length ? screens[GemViewMonitorNumber].WorkingArea : Screen.PrimaryScreen.WorkingArea;

            SigningWindow window = properties.signingWindow;
            if (window != null)
            {
                if (!string.IsNullOrEmpty(window.windowTitle))
                {
                    Text = window.windowTitle;
                }
                BackColor = ColorOr(window.backColor, BackColor);
                Size = SizeOr(window.size, Size);
                if (window.location != null)
                {
                    StartPosition = FormStartPosition.Manual;
                    Location = new Point(area.Left + (window.location.x ?? 0), area.Top + (window.location.y ?? 0));
                }
                WindowState = (FormWindowState)window.windowState;
                FormBorderStyle = (FormBorderStyle)window.formBorderStyle;
            }

            SigningArea signingArea = properties.signingArea;
            if (signingArea != null)
            {
                AxSigPlus.BackColor = ColorOr(signingArea.backColor, AxSigPlus.BackColor);
                AxSigPlus.Size = SizeOr(signingArea.size, AxSigPlus.Size);
                if (signingArea.location != null)
                {
                    AxSigPlus.Location = new Point(signingArea.location.x ?? AxSigPlus.Left, signingArea.location.y ?? AxSigPlus.Top);
                }
                AxSigPlus.Dock = (DockStyle)signingArea.dock;
            }

            SigningWindowIconButtonsContainer container = properties.signingWindowIconButtonsContainer;
            if (container != null)
            {
                pnlButtons.BackColor = ColorOr(container.backColor, pnlButtons.BackColor);
                pnlButtons.Padding = PaddingOr(container.padding, pnlButtons.Padding);
                pnlButtons.Dock = (DockStyle)container.dock;
                bool vertical = pnlButtons.Dock == DockStyle.Left || pnlButtons.Dock == DockStyle.Right;
                pnlButtons.FlowDirection = vertical ? FlowDirection.TopDown : FlowDirection.RightToLeft;
                if (container.size.HasValue)
                {
                    pnlButtons.Size = vertical ? new Size(container.size.Value, pnlButtons.Height) : new Size(pnlButtons.Width, container.size.Value);
                }
            }

            SigningWindowIconButtons buttons = properties.signingWindowIconButtons;
            if (buttons != null)
            {
                ApplyIconButton(btnOK, buttons, buttons.iconOK);
                ApplyIconButton(btnClear, buttons, buttons.iconClear);
                ApplyIconButton(btnCancel, buttons, buttons.iconCancel);
            }
        }

        /// <summary>
        /// An icon picture replaces the button's text.
        /// </summary>
        private static void ApplyIconButton(Button button, SigningWindowIconButtons buttons, IconBackColorAndImage icon)
        {
            button.BackColor = ColorOr(buttons.backColor, button.BackColor);
            button.Margin = PaddingOr(buttons.margin, button.Margin);
            if (buttons.size.HasValue)
            {
                button.Size = new Size(buttons.size.Value, buttons.size.Value);
            }
            if (icon == null)
            {
                return;
            }
            button.BackColor = ColorOr(icon.backColor, button.BackColor);
            if (!string.IsNullOrEmpty(icon.image))
            {
                button.BackgroundImage = Image.FromStream(new MemoryStream(Convert.FromBase64String(icon.image)));
                button.BackgroundImageLayout = ImageLayout.Zoom;
                button.Text = string.Empty;
            }
        }

        private static Color ColorOr(string color, Color otherwise)
        {
            return string.IsNullOrEmpty(color) ? otherwise : ColorTranslator.FromHtml(color);
        }

        private static Size SizeOr(WindowSize size, Size otherwise)
        {
            return size == null ? otherwise : new Size(size.width ?? otherwise.Width, size.height ?? otherwise.Height);
        }

        private static Padding PaddingOr(PaddingOrMargin padding, Padding otherwise)
        {
            if (padding == null)
            {
                return otherwise;
            }
            return padding.all.HasValue ? new Padding(padding.all.Value) : new Padding(padding.left ?? 0, padding.top ?? 0, padding.right ?? 0, padding.bottom ?? 0);
        }

        /// <summary>
        /// The standard window: the 500 by 150 signing area, then OK, Clear and Cancel from the
        /// right with the message to the signer beside them.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlButtons = new FlowLayoutPanel();
            this.btnOK = new Button();
            this.btnClear = new Button();
            this.btnCancel = new Button();
            this.lblMessage = new Label();
            this.pnlButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // AxSigPlus
            // 
            this.AxSigPlus.BackColor = Color.White;
            this.AxSigPlus.Location = new Point(10, 10);
            this.AxSigPlus.Name = "AxSigPlus";
            this.AxSigPlus.Size = new Size(500, 150);
            // 
            // btnOK, btnClear, btnCancel
            // 
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(75, 28);
            this.btnOK.Text = "OK";
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            this.btnClear.Name = "btnClear";
            this.btnClear.Size = new Size(75, 28);
            this.btnClear.Text = "Clear";
            this.btnClear.Click += new EventHandler(this.btnClear_Click);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 28);
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // lblMessage
            // 
            this.lblMessage.ForeColor = Color.DarkRed;
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new Size(250, 28);
            this.lblMessage.TextAlign = ContentAlignment.MiddleRight;
            // 
            // pnlButtons
            // 
            this.pnlButtons.Controls.Add(this.btnCancel);
            this.pnlButtons.Controls.Add(this.btnClear);
            this.pnlButtons.Controls.Add(this.btnOK);
            this.pnlButtons.Controls.Add(this.lblMessage);
            this.pnlButtons.Dock = DockStyle.Bottom;
            this.pnlButtons.FlowDirection = FlowDirection.RightToLeft;
            this.pnlButtons.Name = "pnlButtons";
            this.pnlButtons.Padding = new Padding(5);
            this.pnlButtons.Size = new Size(520, 44);
            // 
            // SigCapture
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(520, 214);
            this.Controls.Add(this.AxSigPlus);
            this.Controls.Add(this.pnlButtons);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SigCapture";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Evrinex SigPlusExtLite SDK";
            this.TopMost = true;
            this.pnlButtons.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
