/*
 * Holds the settings of a signing request and the checks run before a signature window opens. Both
 * Close methods count the processes named Evrinex.SigPlusExtLite in the current session. They act
 * only when exactly one exists, and then scan the process array passed in by the caller, matching
 * on main window title. A window with the idle screen title is asked to close. In the second
 * method, a window with the SDK title makes it report two messages through WriteOutPutMessage and
 * return false. WriteOutPutMessage wraps a text in an unsigned SignResponse and passes it to
 * Global.writeOutputMessage.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using log4net;

using Newtonsoft.Json;

using Evrinex.SigPlusExtLite.Common;
using Evrinex.SigPlusExtLite.Support;

namespace Evrinex.SigPlusExtLite.JSON {

    public class Sign { 
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The name, mail and location fields default to empty strings rather than null.
        /// </summary>
        public string firstName { get; set; } = string.Empty;
        public string lastName { get; set; } = string.Empty;
        public string eMail { get; set; } = string.Empty;
        public string location { get; set; } = string.Empty;
        public Sign()
        {
        }

        public MetaData metadata { get; set; }
        public int imageFormat { get; set; }
        public int imageX { get; set; }
        public int imageY { get; set; }
        public bool imageTransparency { get; set; }
        public bool imageScaling { get; set; }
        public float maxUpScalePercent { get; set; }
        public string rawDataFormat { get; set; }
        public int minSigPoints { get; set; }
        public bool displayCustomTextDetails { get; set; }
        public int customTextPercent { get; set; }
        public string customTextLine1 { get; set; }
        public string customTextLine2 { get; set; }
        public string penThickness { get; set; }
        public string penColor { get; set; }
        public string encryptionKey { get; set; } = string.Empty;
        public short encryptionMode { get; set; }

        /// <summary>
        /// Compression mode is 1 unless the request sets it; the property below reads and writes
        /// this field with no checks.
        /// </summary>
        private short _sigCompressionMode = 1;

        public short sigCompressionMode
        {
            get
            {
                return _sigCompressionMode;
            }
            set
            {
                _sigCompressionMode = value;
            }
        }
        public string sigString { get; set; }
        public bool customWindow { get; set; }
        public int screenX { get; set; }
        public int screenY { get; set; }
        public string domainName { get; set; }
        public bool completed { get; set; }
        public bool IsLoadSigCapture { get; set; }
        public bool IsSigCapture { get; set; }

        private const string MSG_GEMVIEW_DRIVERS_NOT_INSTALLED = "GemView Tablet Display Drivers not installed.";
        private const string MSG_SIGNATURE_INSTANCE_RUNNING = "Signature instance running";
        private const string MSG_EVRINEX_SIGPLUS_EXTLITE_IDLE_SCREEN_TITLE = "Evrinex SigPlusExtLite Idle Screen";
        private const string MSG_EVRINEX_SIGPLUS_EXTLITE_SDK_TITLE = "Evrinex SigPlusExtLite SDK";
        private const string MSG_EVRINEX_SIGPLUS_EXTLITE_INSTANCE_ALREADY_RUNNING = "Evrinex SigPlusExtLite failed to start, another instance already running.";

        /// <summary>
        /// The caller's processes array is what gets scanned for windows, while the session count
        /// comes from a separate lookup by process name.
        /// </summary>
        public void CloseIdleScreenIfAlreadyRunning(Process[] processes)
        {
            Process thisProc = Process.GetCurrentProcess();
            Process[] processArr = Process.GetProcessesByName("Evrinex.SigPlusExtLite");
            logger.Debug("Sign :: CloseIdleScreenIfAlreadyRunning() :: Number of processes running for SigPlusExtLite " + processArr.Count()); 
            // Example: with two SigPlusExtLite processes in this session the count is 2, so no
            // window is closed; a process of that name in another session is not counted.
            if (Array.FindAll(processArr, (proc => proc.SessionId == thisProc.SessionId)).Count() == 1)
            {
                foreach (Process p in processes)
                {
                    if (p.MainWindowTitle == MSG_EVRINEX_SIGPLUS_EXTLITE_IDLE_SCREEN_TITLE)
                    {
                        // CloseMainWindow only sends a close request to the window; the method
                        // does not wait for the process to exit.
                        p.CloseMainWindow();
                        logger.Debug("Sign :: CloseIdleScreenIfAlreadyRunning() :: Idle screen Display closed: on Gemview device.");
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when signing may go ahead and false when a window with the SDK title was
        /// found.
        /// </summary>
        public bool CloseIdleScreenShowMessageIfSigPlusExtLiteRunning(Process[] processes)
        {
            Process thisProc = Process.GetCurrentProcess();
            Process[] processArr = Process.GetProcessesByName("Evrinex.SigPlusExtLite");
            logger.Debug("Sign :: CloseIdleScreenShowMessageIfSigPlusExtLiteRunning() :: Number of processes running for SigPlusExtLite " + processArr.Count());
            if (Array.FindAll(processArr, (proc => proc.SessionId == thisProc.SessionId)).Count() == 1)
            {
                foreach (Process p in processes)
                {
                    // After the idle screen is closed the loop goes on, so a later window with the
                    // SDK title can still lead to false.
                    if (p.MainWindowTitle == MSG_EVRINEX_SIGPLUS_EXTLITE_IDLE_SCREEN_TITLE)
                    {
                        p.CloseMainWindow();                        
                    }
                    else if (p.MainWindowTitle == MSG_EVRINEX_SIGPLUS_EXTLITE_SDK_TITLE)
                    {
                        // Two separate responses are written, one for each message.
                        WriteOutPutMessage(MSG_SIGNATURE_INSTANCE_RUNNING);
                        WriteOutPutMessage(MSG_EVRINEX_SIGPLUS_EXTLITE_INSTANCE_ALREADY_RUNNING);
                        logger.Debug("Sign :: CloseIdleScreenShowMessageIfSigPlusExtLiteRunning() :: SigPlusExtLite another instance already running when click for signature window in chrome and firefox browsers on Gemview device.");
                        return false;
                    }
                }
            }
            // This is also reached when the session count is not exactly one, in which case no
            // titles are checked.
            return true;
        }

        public void WriteOutPutMessage(string message)
        {
            // All data fields are empty and isSigned is false; sigString stays null and
            // responseType, status and result stay 0.
            SignResponse writeOutput = new SignResponse
            {
                isSigned = false,
                imageData = string.Empty,
                rawData = string.Empty,
                padInfo = string.Empty,
                errorMsg = message
            };

            Global.writeOutputMessage(writeOutput);
        }
    }
}
