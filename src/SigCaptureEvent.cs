using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using AxSIGPLUSLib;

namespace Evrinex.SigPlusExtLite
{
    /// <summary>
    /// The form Main shows: it holds the SigPlus control that the pad commands drive and keeps the
    /// main thread's message loop. It lies outside every screen, so the user never sees it.
    /// </summary>
    public class SigCaptureEvent : Form
    {
        public AxSigPlus axSigPlusObj;

        /// <summary>
        /// Set once the form is shown. The drawing library under Mono does not survive two threads
        /// loading fonts at once, so the reading thread's windows wait for this before they build.
        /// </summary>
        internal static readonly ManualResetEvent IsShown = new ManualResetEvent(false);

        public SigCaptureEvent()
        {
            this.axSigPlusObj = new AxSigPlus();
            this.axSigPlusObj.Name = "axSigPlusObj";
            this.axSigPlusObj.Dock = DockStyle.Fill;
            this.Controls.Add(this.axSigPlusObj);
            this.FormBorderStyle = FormBorderStyle.None;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.Manual;
            this.Location = new Point(-32000, -32000);
            this.Size = new Size(1, 1);
            this.Name = "SigCaptureEvent";
            this.Text = "Evrinex SigPlusExtLite";
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            IsShown.Set();
        }
    }
}
