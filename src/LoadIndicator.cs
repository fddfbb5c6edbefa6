using System.Drawing;
using System.Windows.Forms;

namespace Evrinex.SigPlusExtLite
{
    /// <summary>
    /// The small "loading" form shown while the signing window prepares. SignatureCapture shows it;
    /// the signing window closes it once the pad is being opened.
    /// </summary>
    public class LoadIndicator : Form
    {
        private Label lblLoading;

        public LoadIndicator()
        {
            // Built on the reading thread: wait until Main's form is up (see SigCaptureEvent.IsShown).
            SigCaptureEvent.IsShown.WaitOne(10000);
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.lblLoading = new Label();
            this.SuspendLayout();
            // 
            // lblLoading
            // 
            this.lblLoading.Dock = DockStyle.Fill;
            this.lblLoading.Name = "lblLoading";
            this.lblLoading.Text = "Loading the signing window...";
            this.lblLoading.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // LoadIndicator
            // 
            this.BackColor = Color.White;
            this.ClientSize = new Size(240, 60);
            this.Controls.Add(this.lblLoading);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.ControlBox = false;
            this.Name = "LoadIndicator";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Evrinex SigPlusExtLite";
            this.TopMost = true;
            this.ResumeLayout(false);
        }
    }
}
