using System;
using System.Windows.Forms;
using AxSIGPLUSLib;
using Evrinex.SigPlusExtLite.JSON;
using Evrinex.SigPlusExtLite.Support;

namespace Evrinex.SigPlusExtLite
{
    public class SigCapture : Form
    {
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
            Load += (s, e) => throw new NotImplementedException("issue 3: the signing window");
        }
    }

    public class LoadIndicator : Form
    {
    }
}
