/*
 * Runs a message loop that reads JSON commands, takes the command name from metadata.command, and
 * drives a signature tablet control, signing windows, idle screen helpers and custom window
 * settings, writing a JSON reply for many of the commands. Main starts the loop on its own STA
 * thread and then shows the SigCaptureEvent form modally on the main thread; that form's
 * axSigPlusObj control serves the tablet, LCD, encryption and point data commands, while the
 * SigCapture form hosts signing sessions. The static fields capture, sigCapture, loadIndicator and
 * isLoadSigCapture carry state from one command to the next: SignComplete and a finished signing
 * dialog clear them, and the top of the next loop pass rebuilds them. A device status read at
 * startup and refreshed only by GetDeviceStatus picks one of two command tables, and each pass
 * creates and closes a mutex named after the assembly GUID, which signing uses to detect another
 * running instance.
 */
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Evrinex.SigPlusExtLite.Common;
using Evrinex.SigPlusExtLite.JSON;
using Evrinex.SigPlusExtLite.Support;

namespace Evrinex.SigPlusExtLite
{
    /// <summary>
    /// Entry class whose whole state sits in static fields. The reading thread uses all of them,
    /// and Main's thread owns the SigCaptureEvent form whose control most tablet commands reach.
    /// </summary>
    static class Program
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Assigned in Main and reassigned by the loop. SignComplete sets it to null, and the check
        /// at the start of the next message builds a new Capture, so case code runs with a non-null
        /// value only after that check.
        /// </summary>
        private static Capture capture;
        /// <summary>
        /// The signing form. Built on the reading thread and linked to capture through AxSigPlus;
        /// set to null after a finished signing dialog in PrepareForSigning and by SignComplete,
        /// then rebuilt at the start of the next message. While isLoadSigCapture is true the same
        /// instance is kept and shown again by SignatureCapture.
        /// </summary>
        private static SigCapture sigCapture = null;
        /// <summary>
        /// Form that Main shows modally. Its axSigPlusObj control is the target of the tablet
        /// state, LCD, pen width, encryption and point data commands; while the field is still null
        /// a command that uses it throws, and that case's catch logs the error.
        /// </summary>
        private static SigCaptureEvent sigCaptureEvent = null;
        /// <summary>
        /// Progress window created for a SignatureCapture that was not preloaded. It is handed to
        /// the signing form and cleared after the dialog; one left over when signing did not start
        /// is closed after the switch.
        /// </summary>
        private static LoadIndicator loadIndicator = null;
        /// <summary>
        /// Set by LoadSignatureCaptureWindow once a preload starts. It makes PrepareForSigning show
        /// the window in load mode and makes SignatureCapture reuse the existing form; SignComplete
        /// resets it, as does a failed version check during preload.
        /// </summary>
        private static bool isLoadSigCapture = false;

        /// <summary>
        /// Error text used in two places: when the version string on capture is empty before
        /// signing or preload, and when showing the signing form raises a COMException.
        /// </summary>
        private const string SIGPLUS_DRIVERS_NOT_INSTALLED = "Evrinex SigPlusExtLite could not find SigPlus drivers installed.";

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            logger.Debug("Start Program");
            // The reading loop gets its own thread so that Main's thread is free to run the
            // SigCaptureEvent dialog. New threads are foreground by default, so the process keeps
            // running while the loop is still reading, even after the dialog closes.
            Thread oInputOutput = new Thread(new ThreadStart(ReadWriteInputOutPutMessage));
            // The apartment must be set before Start; the loop creates WinForms forms and ActiveX
            // hosts such as SigCapture and LoadIndicator on this thread, and those need a
            // single-threaded apartment.
            oInputOutput.SetApartmentState(ApartmentState.STA);
            oInputOutput.Start();

            // This Capture is what the loop links to the signing form's control; SignComplete may
            // later replace it through the rebuild at the top of each pass.
            capture = new Capture();

            try
            {
                // ShowDialog blocks the main thread until the form closes, after which Main
                // returns. A failure while building or showing the form is only logged, and tablet
                // commands that use sigCaptureEvent then fail inside their own catch blocks.
                sigCaptureEvent = new SigCaptureEvent();
                sigCaptureEvent.ShowDialog();
            }
            catch (Exception e)
            {
                logger.Debug("Exception: " + e.Message);
            }
        }

        /// <summary>
        /// Reads one message per pass until Global.Read returns null. Each pass extracts the
        /// command name, rebuilds capture and sigCapture if an earlier command cleared them, and
        /// dispatches through one of two switch tables chosen by deviceStatus, inside a per-pass
        /// named mutex. An exception that escapes a case's own handler is not caught per message:
        /// it leaves the while loop, one of the outer catches writes a single error reply, and the
        /// thread ends.
        /// </summary>
        private static void ReadWriteInputOutPutMessage()
        {
            string text = "";
            // The mutex name is the assembly's GuidAttribute value, so every process started from
            // this assembly opens the same named mutex. The assembly must carry that attribute;
            // with none, GetValue(0) throws outside any try and the thread ends before reading
            // anything.
            string appGuid = ((GuidAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(GuidAttribute), false).GetValue(0)).Value;
            // Kept for the whole loop. Its display name and monitor number feed
            // CustomSigningWindow validation, PushCurrentTab and window placement in
            // PrepareForSigning.
            GemViewTabletDisplay gemViewTabletDisplay = new GemViewTabletDisplay();
            gemViewTabletDisplay.IsGemViewConnected();

            try
            {
                // First attempt to build the signing form and share its control with capture. If
                // construction fails, the failure is logged, sigCapture stays null, and the same
                // construction is retried at the start of every message.
                sigCapture = new SigCapture();
                capture.AxSigPlus = sigCapture.AxSigPlus;
            }
            catch (Exception e)
            {
                logger.Debug("Exception: " + e.Message);
            }

            try
            {
                // Passed only to the commands that name it. JSON nulls are skipped instead of
                // being forced into value-type fields, so a request such as {"imagePenWidth":
                // null} leaves that field unset rather than throwing; properties the target class
                // lacks are ignored.
                JsonSerializerSettings jsonSettings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    MissingMemberHandling = MissingMemberHandling.Ignore
                };

                // Read once before the loop and afterwards changed only by the GetDeviceStatus
                // command. The value 2 selects the first table below; any other value selects the
                // second, where the LCD drawing commands also require it to be non-zero.
                int deviceStatus = capture.GetDeviceStatus();

                // A null from Global.Read ends the loop and the thread. An empty or unparsable
                // message still runs a full pass and reaches the default case.
                while ((text = Global.Read()) != null)
                {
                    // Stays empty when the message is not a JSON object or lacks metadata.command,
                    // which routes the message to the unsupported-command reply.
                    string commandName = string.Empty;
                    try
                    {
                        // based on the command name jump to the corresponding code block.
                        JObject obj = (JObject)JsonConvert.DeserializeObject(text);

                        // Each level is checked for null, so a message without metadata or command
                        // leaves the name empty instead of throwing. Parse failures, such as a
                        // JSON array failing the JObject cast, are logged and the pass carries on
                        // with an empty name.
                        if (obj != null && obj["metadata"] != null && obj["metadata"]["command"] != null)
                        {
                            commandName = obj["metadata"]["command"].ToString();
                        }
                    }
                    catch (Exception e)
                    {
                        logger.Debug("Exception: " + e.Message);
                    }

                    // validate capture class instance and sigCapture instance
                    if (capture == null)
                    {
                        // SignComplete leaves capture null; this rebuilds it before any case reads
                        // its version string or passes it on. The new instance gets its AxSigPlus
                        // link from the sigCapture block below, which runs because SignComplete
                        // clears sigCapture too.
                        capture = new Capture();
                    }

                    // Null after a finished signing dialog, after SignComplete, or when an earlier
                    // construction failed. A new form is built and its control handed to capture;
                    // if that fails the error is logged and the cases meet a null sigCapture.
                    if (sigCapture == null)
                    {
                        // initialize sigCapture instance.
                        try
                        {
                            sigCapture = new SigCapture();
                            capture.AxSigPlus = sigCapture.AxSigPlus;
                        }
                        catch (Exception e)
                        {
                            logger.Debug("Exception: " + e.Message);
                        }
                    }

                    if (!string.IsNullOrEmpty(commandName))
                    {
                        logger.Debug("Command Name: " + commandName);
                    }

                    #region
                    //check if Gem Device is connected
                    if (deviceStatus == 2)
                    {
                        // Single-sign on GUID
                        // Setup mutex to determine if another instance of this code is already running
                        using (Mutex mutex = new Mutex(true, appGuid))
                        {
                            // Table used while deviceStatus is 2. It holds the signing, idle
                            // screen, custom window, encryption, signature string and pen width
                            // commands but no tablet state, LCD, hot spot or point data commands;
                            // those fall to the default case here and get the unsupported-command
                            // reply. The mutex above requests initial ownership, which it receives
                            // only when no other holder has it; ownership belongs to this thread
                            // and is re-entrant, so a later WaitOne(0) here succeeds when that
                            // ownership was granted.
                            try
                            {

                                switch (commandName)
                                {
                                    #region

                                    case "Connect":
                                        // Delegates to Connection with no local catch, so an
                                        // exception here leaves the reading loop through the outer
                                        // handlers.
                                        Connection.SendConnectionStatusToExtension();
                                        break;
                                    case "Disconnect":
                                        // Also has no local catch; any effect on the process comes
                                        // from Connection.DisconnectNMH itself.
                                        Connection.DisconnectNMH();
                                        break;
                                    case "GetDeviceStatus":
                                        try
                                        {
                                            // Reads a fresh status through the shared capture and
                                            // stores it in deviceStatus, so a result other than 2
                                            // moves the next message to the second table. Unlike
                                            // the second table, this path neither resets
                                            // TabletState nor checks the mutex.
                                            JSON.DeviceStatus deviceStatusRequest = JsonConvert.DeserializeObject<DeviceStatus>(text);
                                            deviceStatusRequest.Capture = capture;
                                            JSON.DeviceStatusResponse deviceStatusResponse = deviceStatusRequest.GetDeviceStatus();
                                            deviceStatus = deviceStatusResponse.deviceStatus;

                                            // A reply goes out only when the request's own
                                            // deviceStatus field equals the empty string; a
                                            // request that fills that field still updates
                                            // deviceStatus but gets no answer.
                                            if (deviceStatusRequest.deviceStatus == "")
                                            {
                                                Global.writeOutputMessage(deviceStatusResponse);
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("GetDeviceStatus command :: Exception: " + e.Message);
                                        }
                                        break;
                                    case "CustomSigningWindow":
                                        try
                                        {
                                            string message = string.Empty;
                                            // Validation receives true here, where the second
                                            // table passes false, along with the display name and
                                            // monitor number. A failed validation answers with its
                                            // message and type; a passed one saves the raw request
                                            // text and answers with the same pair only when saving
                                            // reports success, so a failed save produces no reply.
                                            CustomSigningWindow customSigningWindow = JsonConvert.DeserializeObject<CustomSigningWindow>(text);

                                            if (!customSigningWindow.CustomSigningWindowValidation(true, gemViewTabletDisplay.GemViewDisplayName, gemViewTabletDisplay.GemViewMonitorNumber, out message, out int type))
                                            {
                                                customSigningWindow.WriteOutputMessageCustomSigningWindow(message, type);
                                            }
                                            else
                                            {
                                                bool isCustomSigningWindowConfigSaved = customSigningWindow.SaveCustomSigningWindowJSONToLocalPath(text);

                                                if (isCustomSigningWindowConfigSaved)
                                                {
                                                    customSigningWindow.WriteOutputMessageCustomSigningWindow(message, type);
                                                }
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("CustomSigningWindow command :: Exception: " + e.Message);
                                        }
                                        break;
                                    case "PushCurrentTab":
                                        try
                                        {
                                            // Pending window messages on this thread are processed
                                            // before the screen list is read.
                                            Application.DoEvents();

                                            Screen[] screens = Screen.AllScreens;
                                            int gemViewMonitorNumber = gemViewTabletDisplay.GemViewMonitorNumber;

                                            // Needs a non-negative monitor number and more than
                                            // one screen. E.g. monitor 1 with two screens sends
                                            // the working-area top-left of the second screen; a
                                            // number at or beyond the screen count throws
                                            // IndexOutOfRangeException, which the catch logs
                                            // without a reply.
                                            if (gemViewMonitorNumber >= 0 && screens.Length > 1)
                                            {
                                                Screen currentScreen = screens[gemViewMonitorNumber];

                                                PushCurrentTab currentPosition = JsonConvert.DeserializeObject<PushCurrentTab>(text);
                                                currentPosition.SendGemViewPositionToExtension(currentScreen.WorkingArea.Left, currentScreen.WorkingArea.Top);
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("PushCurrentTab command :: Exception: " + e.Message);
                                        }
                                        break;
                                    case "LoadIdleScreen":
                                        try
                                        {
                                            // Each idle screen command builds an IdleScreen from
                                            // the request and calls one method on it. This case
                                            // writes nothing itself, and failures are only logged.
                                            IdleScreen idleScreen = JsonConvert.DeserializeObject<IdleScreen>(text);
                                            idleScreen.LoadIdleScreen();
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("LoadIdleScreen command :: Exception: " + e.Message);
                                        }
                                        break;
                                    case "CloseIdleScreen":
                                        try
                                        {
                                            IdleScreen idleScreen = JsonConvert.DeserializeObject<IdleScreen>(text);
                                            idleScreen.CloseIdleScreen();
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("CloseIdleScreen command :: Exception: " + e.Message);
                                        }
                                        break;
                                    case "DownloadIdleScreenImages":
                                        try
                                        {
                                            DownloadIdleScreenImage downloadImage = JsonConvert.DeserializeObject<DownloadIdleScreenImage>(text);
                                            // The download runs on the thread pool and the loop
                                            // reads the next message without waiting. The catch
                                            // here covers only parsing and scheduling; an
                                            // exception inside the download ends up in the
                                            // returned task, which nothing here awaits or
                                            // inspects.
                                            Task.Run(async () =>
                                            {
                                                await downloadImage.DownloadIdleScreenImages();
                                            });
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("DownloadImages command :: Exception: " + e.Message);
                                        }
                                        break;
                                    case "SyncIdleScreenImages":
                                        try
                                        {
                                            // Unlike DownloadIdleScreenImages, this starts from a
                                            // default DownloadIdleScreenImage rather than from the
                                            // request, so no request fields reach the sync.
                                            DownloadIdleScreenImage downloadImage = new DownloadIdleScreenImage();

                                            Task.Run(async () =>
                                            {
                                                await downloadImage.SyncIdleScreenImages();
                                            });
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("SyncIdleScreenImages command :: Exception: " + e.Message);
                                        }
                                        break;
                                    case "GetVersionInfo":
                                        try
                                        {
                                            // This case writes no reply of its own; any output
                                            // comes from GetAssemblyVersionInfo.
                                            VersionInfo versionInfo = JsonConvert.DeserializeObject<VersionInfo>(text);
                                            versionInfo.GetAssemblyVersionInfo();
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("GetVersionInfo command :: Exception: " + e.Message);
                                        }
                                        break;
                                    case "GetCustomWindowAttributes":
                                        try
                                        {
                                            // Parsed from the request like the CustomSigningWindow
                                            // command, but only the attribute query runs; nothing
                                            // is validated or saved.
                                            CustomSigningWindow customSigningWindow = JsonConvert.DeserializeObject<CustomSigningWindow>(text);
                                            customSigningWindow.GetCustomSigningWindowAttributes();
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("GetCustomWindowAttributes command :: Exception: " + e.Message);
                                        }
                                        break;
                                    case "GetActiveXVersionInfo":
                                        try
                                        {
                                            ActiveXVersionInfo activeXVersionInfo = JsonConvert.DeserializeObject<ActiveXVersionInfo>(text);
                                            // The version string comes from the shared capture,
                                            // which the top of the pass has made non-null.
                                            activeXVersionInfo.GetActiveXVersionInfo(capture.SigPlusVersion);
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("GetActiveXVersionInfo command :: Exception: " + e.Message);
                                        }
                                        break;
                                    case "ModifyIdleScreenLogo":
                                        try
                                        {
                                            IdleScreen idleScreen = JsonConvert.DeserializeObject<IdleScreen>(text);
                                            // The logo taken from the request is passed back to
                                            // the same object for saving.
                                            idleScreen.SaveIdleScreenLogoIntoLocalPath(idleScreen.logo);
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("ModifyIdleScreenLogo command :: Exception: " + e.Message);
                                        }
                                        break;
                                    case "ResetIdleScreenLogo":
                                        try
                                        {
                                            IdleScreen idleScreen = JsonConvert.DeserializeObject<IdleScreen>(text);
                                            idleScreen.ResetIdleScreenLogo();
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("ResetIdleScreenLogo command :: Exception: " + e.Message);
                                        }
                                        break;
                                    case "ResetCustomWindow":
                                        try
                                        {
                                            CustomSigningWindow customSigningWindow = JsonConvert.DeserializeObject<CustomSigningWindow>(text);
                                            // Resets through the object parsed from the request;
                                            // no reply is written from this case.
                                            customSigningWindow.ResetCustomWindow();
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("ResetCustomWindow command :: Exception: " + e.Message);
                                        }
                                        break;
                                    case "SignatureCapture":
                                        // An empty or null version string on capture is taken to
                                        // mean the drivers are missing: a SignResponse with
                                        // responseType 0 and the fixed error text is written, and
                                        // no window opens.
                                        try
                                        {
                                            // verify SigPlus product is installed

                                            if (string.IsNullOrEmpty(capture.SigPlusVersion))
                                            {
                                                SignResponse failedResponse = new SignResponse();
                                                failedResponse.responseType = 0;
                                                logger.Debug("SignatureCapture command: " + SIGPLUS_DRIVERS_NOT_INSTALLED);
                                                failedResponse.errorMsg = SIGPLUS_DRIVERS_NOT_INSTALLED;
                                                Global.writeOutputMessage(failedResponse);
                                            }
                                            else
                                            {

                                                // Used only by the reuse path below;
                                                // PrepareForSigning parses the same text again for
                                                // itself.
                                                Sign sign = JsonConvert.DeserializeObject<Sign>(text);

                                                // No preload: show the load indicator, then let
                                                // PrepareForSigning check the mutex, place the form
                                                // and run the signing dialog, which blocks this loop
                                                // until the dialog returns.
                                                if (!isLoadSigCapture)
                                                {
                                                    try
                                                    {
                                                        // Indicator failures are only logged and signing
                                                        // still goes ahead.
                                                        loadIndicator = new LoadIndicator();
                                                        loadIndicator.ShowInTaskbar = false;
                                                        loadIndicator.Show();
                                                        // Processes pending messages so the freshly shown
                                                        // indicator can paint before the blocking setup
                                                        // starts.
                                                        Application.DoEvents();
                                                    }
                                                    catch (Exception e)
                                                    {
                                                        logger.Debug("SignatureCapture command :: Exception: " + e.Message);
                                                    }
                                                    PrepareForSigning(gemViewTabletDisplay, text, mutex);
                                                }
                                                else
                                                {
                                                    // Reuse path after LoadSignatureCaptureWindow. The
                                                    // preloaded form is shown again only if this thread
                                                    // takes the mutex without waiting; otherwise a
                                                    // failure message goes out through the new Sign, and
                                                    // the break leaves the switch.
                                                    if (!mutex.WaitOne(0, false))
                                                    {
                                                        sign.WriteOutPutMessage("Evrinex SigPlusExtLite failed to start, another instance already running.");
                                                        logger.Debug("Signing request received from another browser. Returning with error: Another instance already running.");
                                                        break;
                                                    }

                                                    sigCapture.ShowInTaskbar = true;

                                                    sigCapture.Refresh();

                                                    // The previous request, if any, has its load flag
                                                    // cleared before the new request takes its place on
                                                    // the form.
                                                    if (sigCapture.Sign != null)
                                                    {
                                                        sigCapture.Sign.IsLoadSigCapture = false;
                                                    }

                                                    sigCapture.Sign = sign;

                                                    // The control's signature window is cleared with
                                                    // argument 0 before the dialog. The second table
                                                    // also sets TabletState to 1 at this point; this
                                                    // table does not.
                                                    sigCapture.AxSigPlus.ClearSigWindow(0);

                                                    // Blocks the loop until the form closes or hides.
                                                    sigCapture.ShowDialog();
                                                }
                                                // Leaves the switch after either path; the catch
                                                // below logs failures from parsing or from showing
                                                // the form.
                                                break;
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("SignatureCapture command :: Exception: " + e.Message);
                                        }
                                        break;
                                    case "SignComplete":
                                        try
                                        {
                                            // Drops both shared objects and the preload flag, so
                                            // the top of the next pass builds a fresh Capture and
                                            // SigCapture and links them. This table does not call
                                            // capture.CloseConnection, which the second table does
                                            // for a preloaded window, and no reply is written.
                                            if (capture != null)
                                            {
                                                capture = null;
                                            }

                                            if (sigCapture != null)
                                            {
                                                sigCapture = null;
                                            }

                                            isLoadSigCapture = false;
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("SignComplete command :: Exception: " + e.Message);
                                        }
                                        break;
                                    case "SetSigStringFormat":
                                        // One request sets key, compression and encryption
                                        // together and always gets a reply with responseType 22:
                                        // status is success after all five steps, or -1 with the
                                        // exception message if any step throws, in which case
                                        // steps already done stay applied.
                                        SignResponse response = new SignResponse();
                                        response.responseType = 22;

                                        try
                                        {
                                            Sign sign = JsonConvert.DeserializeObject<Sign>(text);
                                            // The key is loaded between AutoKeyStart and
                                            // AutoKeyFinish; both modes are set only after the key
                                            // is finished.
                                            sigCaptureEvent.axSigPlusObj.AutoKeyStart();
                                            sigCaptureEvent.axSigPlusObj.AutoKeyData = sign.encryptionKey;
                                            sigCaptureEvent.axSigPlusObj.AutoKeyFinish();
                                            sigCaptureEvent.axSigPlusObj.SigCompressionMode = sign.sigCompressionMode;
                                            sigCaptureEvent.axSigPlusObj.EncryptionMode = sign.encryptionMode;
                                            response.status = Constants.SUCCESS;
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("SetSigStringFormat command :: Exception: " + e.Message);
                                            response.errorMsg = e.Message;
                                            response.status = -1;
                                        }
                                        finally
                                        {
                                            Global.writeOutputMessage(response);
                                        }
                                        break;
                                    case "SetEncryptionMode":
                                        try
                                        {
                                            Sign sign = JsonConvert.DeserializeObject<Sign>(text);
                                            // Set-only: no reply is written, and a failure is only
                                            // logged.
                                            sigCaptureEvent.axSigPlusObj.EncryptionMode = sign.encryptionMode;
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("SetEncryptionMode command :: Exception: " + e.Message);
                                        }
                                        break;
                                    case "GetEncryptionMode":
                                        // The reply, responseType 31, is always written, with
                                        // status success and the mode as an int, or -1 and the
                                        // error text.
                                        SignResponse getEncryptionResponse = new SignResponse();
                                        getEncryptionResponse.responseType = 31;
                                        try
                                        {
                                            getEncryptionResponse.result = Convert.ToInt32(sigCaptureEvent.axSigPlusObj.EncryptionMode);
                                            getEncryptionResponse.status = Constants.SUCCESS;
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("GetEncryptionMode command :: Exception: " + e.Message);
                                            getEncryptionResponse.errorMsg = e.Message;
                                            getEncryptionResponse.status = -1;
                                        }
                                        finally
                                        {
                                            Global.writeOutputMessage(getEncryptionResponse);
                                        }
                                        break;
                                    case "SetAutoKeyData":
                                        try
                                        {
                                            // Loads only the key through the start, data, finish
                                            // sequence, leaving both modes as they are; no reply.
                                            Sign sign = JsonConvert.DeserializeObject<Sign>(text);
                                            sigCaptureEvent.axSigPlusObj.AutoKeyStart();
                                            sigCaptureEvent.axSigPlusObj.AutoKeyData = sign.encryptionKey;
                                            sigCaptureEvent.axSigPlusObj.AutoKeyFinish();
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("SetAutoKeyData command :: Exception: " + e.Message);
                                        }
                                        break;
                                    case "SetSigCompressionMode":
                                        try
                                        {
                                            Sign sign = JsonConvert.DeserializeObject<Sign>(text);
                                            sigCaptureEvent.axSigPlusObj.SigCompressionMode = sign.sigCompressionMode;
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("SetSigCompressionMode command :: Exception: " + e.Message);
                                        }
                                        break;
                                    case "GetSigCompressionMode":
                                        // responseType 32. Unlike GetEncryptionMode, no status is
                                        // set on either path: success shows only in result and
                                        // failure only in errorMsg.
                                        SignResponse sigCompressionResponse = new SignResponse();
                                        sigCompressionResponse.responseType = 32;
                                        try
                                        {
                                            sigCompressionResponse.result = Convert.ToInt32(sigCaptureEvent.axSigPlusObj.SigCompressionMode);
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("GetSigCompressionMode command :: Exception: " + e.Message);
                                            sigCompressionResponse.errorMsg = e.Message;
                                        }
                                        finally
                                        {
                                            Global.writeOutputMessage(sigCompressionResponse);
                                        }
                                        break;
                                    case "SetImagePenWidth":
                                        try
                                        {
                                            PenData pendata = JsonConvert.DeserializeObject<PenData>(text, jsonSettings);
                                            // ValidateInputValue with true allows 1 to 32767, the
                                            // positive range of a short, so the cast never changes
                                            // the value. E.g. 0 or 40000 are rejected and only
                                            // logged; the caller gets no reply either way.
                                            if (ValidateInputValue(pendata.imagePenWidth, true))
                                            {
                                                sigCaptureEvent.axSigPlusObj.ImagePenWidth = (short)pendata.imagePenWidth;
                                            }
                                            else
                                            {
                                                logger.Debug("SetImagePenWidth command :: " + "Invalid bounds. Display pen width range is from 1 to 32767");
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("SetImagePenWidth command :: Exception: " + e.Message);
                                        }
                                        break;
                                    case "GetImagePenWidth":
                                        // responseType 33; result carries the width as an int and
                                        // no status is set.
                                        SignResponse imagePenWidthResponse = new SignResponse();
                                        imagePenWidthResponse.responseType = 33;
                                        try
                                        {
                                            imagePenWidthResponse.result = Convert.ToInt32(sigCaptureEvent.axSigPlusObj.ImagePenWidth);
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("GetImagePenWidth command :: Exception: " + e.Message);
                                            imagePenWidthResponse.errorMsg = e.Message;
                                        }
                                        finally
                                        {
                                            Global.writeOutputMessage(imagePenWidthResponse);
                                        }
                                        break;
                                    case "SetDisplayPenWidth":
                                        try
                                        {
                                            PenData pendata = JsonConvert.DeserializeObject<PenData>(text, jsonSettings);
                                            // Same 1 to 32767 rule as SetImagePenWidth, applied to
                                            // displayPenWidth; rejected values are only logged.
                                            if (ValidateInputValue(pendata.displayPenWidth, true))
                                            {
                                                sigCaptureEvent.axSigPlusObj.DisplayPenWidth = (short)pendata.displayPenWidth;
                                            }
                                            else
                                            {
                                                logger.Debug("SetDisplayPenWidth command :: " + "Invalid bounds. Display pen width range is from 1 to 32767");
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("SetDisplayPenWidth command ::  Exception: " + e.Message);
                                        }
                                        break;
                                    case "GetDisplayPenWidth":
                                        // responseType 34, same shape as GetImagePenWidth.
                                        SignResponse displayPenWidthResponse = new SignResponse();
                                        displayPenWidthResponse.responseType = 34;
                                        try
                                        {
                                            displayPenWidthResponse.result = Convert.ToInt32(sigCaptureEvent.axSigPlusObj.DisplayPenWidth);
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("GetDisplayPenWidth command :: Exception: " + e.Message);
                                            displayPenWidthResponse.errorMsg = e.Message;
                                        }
                                        finally
                                        {
                                            Global.writeOutputMessage(displayPenWidthResponse);
                                        }
                                        break;
                                    case "SetSigString":
                                        try
                                        {
                                            // Key and both modes are applied before SigString is
                                            // assigned, so they are in place when the string is
                                            // loaded into the control. No reply is written.
                                            Sign sign = JsonConvert.DeserializeObject<Sign>(text);
                                            sigCaptureEvent.axSigPlusObj.AutoKeyStart();
                                            sigCaptureEvent.axSigPlusObj.AutoKeyData = sign.encryptionKey;
                                            sigCaptureEvent.axSigPlusObj.AutoKeyFinish();
                                            sigCaptureEvent.axSigPlusObj.EncryptionMode = sign.encryptionMode;
                                            sigCaptureEvent.axSigPlusObj.SigCompressionMode = sign.sigCompressionMode;
                                            sigCaptureEvent.axSigPlusObj.SigString = sign.sigString;
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("SetSigString command :: Exception: " + e.Message);
                                        }
                                        break;
                                    case "GetSignatureImage":
                                        // responseType 52. With zero tablet points neither
                                        // imageData nor errorMsg is set, so the caller gets a
                                        // reply with no image and no error; with points, an empty
                                        // result from Global.GetSignatureImage becomes the error
                                        // text.
                                        SignResponse imageResponse = new SignResponse();
                                        imageResponse.responseType = 52;
                                        try
                                        {
                                            if (sigCaptureEvent.axSigPlusObj.NumberOfTabletPoints() > 0)
                                            {
                                                string encodedData = Global.GetSignatureImage(sigCaptureEvent.axSigPlusObj);
                                                if (!string.IsNullOrEmpty(encodedData))
                                                {
                                                    imageResponse.imageData = encodedData;
                                                }
                                                else
                                                {
                                                    imageResponse.errorMsg = "Signature Image is empty.";
                                                }
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("GetSignatureImage command :: Exception: " + e.Message);
                                            imageResponse.errorMsg = e.Message;
                                        }
                                        finally
                                        {
                                            Global.writeOutputMessage(imageResponse);
                                        }
                                        break;
                                    case "StopSign":
                                        // responseType 35, always written from the finally block.
                                        SignResponse stopSignResponse = new SignResponse();
                                        stopSignResponse.responseType = 35;
                                        try
                                        {
                                            Sign sign = JsonConvert.DeserializeObject<Sign>(text);
                                            // completed true: with at least one point, the window
                                            // and hot spots are cleared, capture mode goes back to
                                            // 1, the tablet is cleared and turned to state 0, and
                                            // status is success; with no points only an error
                                            // message is set and nothing is cleared. completed
                                            // false: the same clearing runs, but TabletState is
                                            // left alone and no status is set.
                                            if (sign.completed)
                                            {
                                                if (sigCaptureEvent.axSigPlusObj.NumberOfTabletPoints() > 0)
                                                {
                                                    sigCaptureEvent.axSigPlusObj.ClearSigWindow(1);
                                                    sigCaptureEvent.axSigPlusObj.KeyPadClearHotSpotList();
                                                    sigCaptureEvent.axSigPlusObj.LCDCaptureMode = 1;
                                                    sigCaptureEvent.axSigPlusObj.ClearTablet();
                                                    sigCaptureEvent.axSigPlusObj.TabletState = 0;
                                                    stopSignResponse.status = Constants.SUCCESS;
                                                }
                                                else
                                                {
                                                    stopSignResponse.errorMsg = "The signature does not have enough points to be valid.";
                                                }
                                            }
                                            else if (!sign.completed)
                                            {
                                                sigCaptureEvent.axSigPlusObj.ClearSigWindow(1);
                                                sigCaptureEvent.axSigPlusObj.KeyPadClearHotSpotList();
                                                sigCaptureEvent.axSigPlusObj.LCDCaptureMode = 1;
                                                sigCaptureEvent.axSigPlusObj.ClearTablet();
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("StopSign command :: Exception: " + e.Message);
                                            stopSignResponse.errorMsg = e.Message;
                                            stopSignResponse.status = -1;
                                        }
                                        finally
                                        {
                                            Global.writeOutputMessage(stopSignResponse);
                                        }
                                        break;
                                    case "ClearSign":
                                        try
                                        {
                                            // The same four clearing steps as StopSign, with no
                                            // reply and no TabletState change.
                                            sigCaptureEvent.axSigPlusObj.ClearSigWindow(1);
                                            sigCaptureEvent.axSigPlusObj.KeyPadClearHotSpotList();
                                            sigCaptureEvent.axSigPlusObj.LCDCaptureMode = 1;
                                            sigCaptureEvent.axSigPlusObj.ClearTablet();
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("ClearSign command :: Exception: " + e.Message);
                                        }
                                        break;
                                    case "GetSigString":
                                        // responseType 23; sigString is filled only when the
                                        // tablet holds at least one point, otherwise the reply has
                                        // neither string nor error.
                                        SignResponse signStringResponse = new SignResponse();
                                        signStringResponse.responseType = 23;
                                        try
                                        {
                                            if (sigCaptureEvent.axSigPlusObj.NumberOfTabletPoints() > 0)
                                            {
                                                signStringResponse.sigString = sigCaptureEvent.axSigPlusObj.SigString;
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("GetSigString command :: Exception: " + e.Message);
                                            signStringResponse.errorMsg = e.Message;
                                        }
                                        finally
                                        {
                                            Global.writeOutputMessage(signStringResponse);
                                        }
                                        break;
                                    case "LoadSignatureCaptureWindow":
                                        try
                                        {
                                            // A second preload while the flag is set does nothing
                                            // and sends no reply; this break leaves the switch
                                            // from inside the try.
                                            if (isLoadSigCapture)
                                            {
                                                break;
                                            }

                                            // verify SigPlus product is installed
                                            if (string.IsNullOrEmpty(capture.SigPlusVersion))
                                            {
                                                // Without a version string the flag stays false and
                                                // only a log line is written; the caller gets no
                                                // reply.
                                                isLoadSigCapture = false;
                                                logger.Debug("LoadSignatureCaptureWindow command :: " + SIGPLUS_DRIVERS_NOT_INSTALLED);
                                            }
                                            else
                                            {
                                                // The flag is set before the call so
                                                // PrepareForSigning takes the load path. If
                                                // PrepareForSigning returns early because the mutex
                                                // is held, the flag stays true and later
                                                // SignatureCapture commands take the reuse path.
                                                isLoadSigCapture = true;
                                                PrepareForSigning(gemViewTabletDisplay, text, mutex);
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("LoadSignatureCaptureWindow command :: Exception: " + e.Message);
                                        }
                                        break;
                                    default:
                                        // Any name not handled by this table, including the empty
                                        // name from an unparsable message, gets a reply with
                                        // responseType -1.
                                        Global.writeOutputMessage(new UnsupportedCommandResponse
                                        {
                                            responseType = -1,
                                            errorMsg = "Unsupported command. Cannot process the request."
                                        });
                                        break;
                                        #endregion
                                }

                                // Runs after every command. A finished signing session has already
                                // set loadIndicator to null, so this mainly closes an indicator
                                // left open when PrepareForSigning returned early or threw. When
                                // Close succeeds the field still refers to the closed form.
                                if (loadIndicator != null)
                                {
                                    try
                                    {
                                        loadIndicator.Close();
                                    }
                                    catch (Exception e)
                                    {
                                        logger.Debug("Exception: " + e.Message);
                                        // Fallback when Close throws: the form is hidden through
                                        // Invoke on its own thread and the field is cleared there.
                                        loadIndicator.Invoke(new MethodInvoker(delegate
                                        {
                                            loadIndicator.Hide();
                                            loadIndicator = null;
                                        }));
                                    }
                                }
                            }
                            finally
                            {
                                // close mutex object
                                if (mutex != null)
                                {
                                    // Runs whether the case finished or threw; the next message
                                    // creates a new Mutex with the same name.
                                    mutex.Close();
                                    logger.Debug("GemView mutex object closed");
                                }
                            }

                        }
                    }
                    else
                    {
                        using (Mutex mutex = new Mutex(false, appGuid))
                        {
                            // Table used for every device status other than 2. Beyond the first
                            // table's commands it carries tablet state, type and COM port, LCD
                            // geometry, drawing and font, hot spots, signature window and point
                            // data commands, nearly all aimed at sigCaptureEvent.axSigPlusObj. The
                            // mutex here is created without requesting ownership, so it is owned
                            // only after an explicit WaitOne(0) in GetDeviceStatus,
                            // SignatureCapture or PrepareForSigning.
                            try
                            {
                                switch (commandName)
                                {
                                    #region

                                    case "Connect":
                                        // Same delegation as the first table, again with no local
                                        // catch.
                                        Connection.SendConnectionStatusToExtension();
                                        break;
                                    case "Disconnect":
                                        Connection.DisconnectNMH();
                                        break;
                                    case "GetDeviceStatus":
                                        // Validate device status.
                                        // At this command, the device status will be set and represent
                                        // the most up to date information on the device.
                                        JSON.DeviceStatus deviceStatusRequest = null;
                                        try
                                        {
                                            // Parsing, linking capture and setting the tablet to
                                            // state 0 share one try. When parsing fails the
                                            // request stays null and the check below ends the case
                                            // without a reply; when only the TabletState write
                                            // fails, the status is still read.
                                            deviceStatusRequest = JsonConvert.DeserializeObject<DeviceStatus>(text);

                                            // reset the instance to the global capture class variable.
                                            deviceStatusRequest.Capture = capture;

                                            sigCaptureEvent.axSigPlusObj.TabletState = 0;
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("GetDeviceStatus command: " + e.Message);
                                        }

                                        // A request that could not be read gets no reply, as in the pen display branch.
                                        if (deviceStatusRequest == null)
                                        {
                                            break;
                                        }

                                        // Outside the try, so an exception from the status read
                                        // leaves the loop through the outer handlers. The result
                                        // is stored in deviceStatus, and a value of 2 moves the
                                        // next message to the first table.
                                        JSON.DeviceStatusResponse deviceStatusResponse = deviceStatusRequest.GetDeviceStatus();
                                        deviceStatus = deviceStatusResponse.deviceStatus;

                                        if (deviceStatusResponse.deviceStatus == 2)
                                        {
                                            // For status 2 the reply follows the same empty-field
                                            // rule as the first table, and no instance check is
                                            // made.
                                            if (deviceStatusRequest.deviceStatus == "")
                                            {
                                                Global.writeOutputMessage(deviceStatusResponse);
                                            }
                                        }
                                        else
                                        {
                                            // report an error when the application is already running in another browser instance
                                            try
                                            {
                                                // For other statuses, another instance is looked for
                                                // only when the mutex cannot be taken at once. If
                                                // more than one process with this executable name
                                                // exists, the first one whose main window title
                                                // differs from the idle screen title triggers a
                                                // single error message through the request object.
                                                if (!mutex.WaitOne(0, false))
                                                {
                                                    Process[] processes = Process.GetProcessesByName("Evrinex.SigPlusExtLite");
                                                    if (processes.Count() > 1)
                                                    {
                                                        foreach (Process p in processes)
                                                        {
                                                            if (p.MainWindowTitle != "Evrinex SigPlusExtLite Idle Screen")
                                                            {
                                                                deviceStatusRequest.SigPlusExtLiteProcessRunning("Evrinex SigPlusExtLite failed to start, another instance already running.");
                                                                // Ends the foreach only; the status reply below
                                                                // still follows.
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            catch (AbandonedMutexException e)
                                            {
                                                // WaitOne throws this when the mutex was left by a
                                                // holder that ended without releasing it; this
                                                // thread then owns the mutex, so only a log line is
                                                // written and the case continues to the reply.
                                                logger.Debug("GetDeviceStatus command:: Exception: " + e.Message);
                                            }

                                            // Reply under the same rule as above, only when the
                                            // request's deviceStatus field equals the empty
                                            // string, whether or not the instance error was sent.
                                            if (deviceStatusRequest.deviceStatus == "")
                                            {
                                                Global.writeOutputMessage(deviceStatusResponse);
                                            }
                                        }
                                        break;
                                    case "CustomSigningWindow":
                                        try
                                        {
                                            string message = string.Empty;
                                            CustomSigningWindow customSigningWindow = JsonConvert.DeserializeObject<CustomSigningWindow>(text);

                                            // Passes false where the first table passes true;
                                            // failing validation answers with its message, passing
                                            // validation answers only when saving the request text
                                            // succeeds.
                                            if (!customSigningWindow.CustomSigningWindowValidation(false, gemViewTabletDisplay.GemViewDisplayName, gemViewTabletDisplay.GemViewMonitorNumber, out message, out int type))
                                            {
                                                customSigningWindow.WriteOutputMessageCustomSigningWindow(message, type);
                                            }
                                            else
                                            {
                                                bool isCustomSigningWindowConfigSaved = customSigningWindow.SaveCustomSigningWindowJSONToLocalPath(text);

                                                if (isCustomSigningWindowConfigSaved)
                                                {
                                                    customSigningWindow.WriteOutputMessageCustomSigningWindow(message, type);
                                                }
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("CustomSigningWindow command:: Exception: " + e.Message);
                                        }
                                        break;
                                    case "PushCurrentTab":
                                        try
                                        {
                                            Application.DoEvents();

                                            Screen[] screens = Screen.AllScreens;
                                            int gemViewMonitorNumber = gemViewTabletDisplay.GemViewMonitorNumber;
                                            // The monitor number is logged before the bounds
                                            // check; a negative number or a single screen skips
                                            // the reply.
                                            logger.Debug("PushCurrentTab Command :: GemView Monitor Number: " + gemViewMonitorNumber.ToString());

                                            if (gemViewMonitorNumber >= 0 && screens.Length > 1)
                                            {
                                                Screen currentScreen = screens[gemViewMonitorNumber];

                                                PushCurrentTab currentPosition = JsonConvert.DeserializeObject<PushCurrentTab>(text);
                                                currentPosition.SendGemViewPositionToExtension(currentScreen.WorkingArea.Left, currentScreen.WorkingArea.Top);
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("PushCurrentTab command:: Exception: " + e.Message);
                                        }
                                        break;
                                    case "LoadIdleScreen":
                                        try
                                        {
                                            IdleScreen idleScreen = JsonConvert.DeserializeObject<IdleScreen>(text);
                                            idleScreen.LoadIdleScreen();
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("LoadIdleScreen command:: Exception: " + e.Message);
                                        }
                                        break;
                                    case "CloseIdleScreen":
                                        try
                                        {
                                            IdleScreen idleScreen = JsonConvert.DeserializeObject<IdleScreen>(text);
                                            idleScreen.CloseIdleScreen();
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("CloseIdleScreen command:: Exception: " + e.Message);
                                        }
                                        break;
                                    case "DownloadIdleScreenImages":
                                        try
                                        {
                                            // As in the first table the download is not awaited,
                                            // and the next message may be read while it still
                                            // runs.
                                            DownloadIdleScreenImage downloadImage = JsonConvert.DeserializeObject<DownloadIdleScreenImage>(text);
                                            Task.Run(async () =>
                                            {
                                                await downloadImage.DownloadIdleScreenImages();
                                            });
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("DownloadImages command :: Exception: " + e.Message);
                                        }
                                        break;
                                    case "SyncIdleScreenImages":
                                        try
                                        {
                                            // Starts from a default object, so the request's
                                            // fields are not used by the sync.
                                            DownloadIdleScreenImage downloadImage = new DownloadIdleScreenImage();

                                            Task.Run(async () =>
                                            {
                                                await downloadImage.SyncIdleScreenImages();
                                            });
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("SyncIdleScreenImages command :: Exception: " + e.Message);
                                        }
                                        break;
                                    case "GetVersionInfo":
                                        try
                                        {
                                            VersionInfo versionInfo = JsonConvert.DeserializeObject<VersionInfo>(text);
                                            versionInfo.GetAssemblyVersionInfo();
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("GetVersionInfo command:: Exception: " + e.Message);
                                        }
                                        break;
                                    case "GetCustomWindowAttributes":
                                        try
                                        {
                                            CustomSigningWindow customSigningWindow = JsonConvert.DeserializeObject<CustomSigningWindow>(text);
                                            customSigningWindow.GetCustomSigningWindowAttributes();
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("GetCustomWindowAttributes command :: Exception: " + e.Message);
                                        }
                                        break;
                                    case "SetImagePenWidth":
                                        try
                                        {
                                            PenData pendata = JsonConvert.DeserializeObject<PenData>(text, jsonSettings);
                                            // Rejected widths, e.g. 0 or 40000, are only logged;
                                            // the caller receives no reply either way.
                                            if (ValidateInputValue(pendata.imagePenWidth, true))
                                            {
                                                sigCaptureEvent.axSigPlusObj.ImagePenWidth = (short)pendata.imagePenWidth;
                                            }
                                            else
                                            {
                                                logger.Debug("SetImagePenWidth command :: " + "Invalid bounds. Display pen width range is from 1 to 32767");
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("SetImagePenWidth command :: Exception: " + e.Message);
                                        }
                                        break;
                                    case "GetImagePenWidth":
                                        SignResponse imagePenWidthResponse = new SignResponse();
                                        // responseType 33 with result only; no status is set.
                                        imagePenWidthResponse.responseType = 33;
                                        try
                                        {
                                            imagePenWidthResponse.result = Convert.ToInt32(sigCaptureEvent.axSigPlusObj.ImagePenWidth);
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("GetImagePenWidth command :: Exception: " + e.Message);
                                            imagePenWidthResponse.errorMsg = e.Message;
                                        }
                                        finally
                                        {
                                            Global.writeOutputMessage(imagePenWidthResponse);
                                        }
                                        break;
                                    case "SetDisplayPenWidth":
                                        try
                                        {
                                            PenData pendata = JsonConvert.DeserializeObject<PenData>(text, jsonSettings);
                                            // Same 1 to 32767 check as for the image pen width.
                                            if (ValidateInputValue(pendata.displayPenWidth, true))
                                            {
                                                sigCaptureEvent.axSigPlusObj.DisplayPenWidth = (short)pendata.displayPenWidth;
                                            }
                                            else
                                            {
                                                logger.Debug("SetDisplayPenWidth command :: " + "Invalid bounds. Display pen width range is from 1 to 32767");
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("SetDisplayPenWidth command ::  Exception: " + e.Message);
                                        }
                                        break;
                                    case "GetDisplayPenWidth":
                                        SignResponse displayPenWidthResponse = new SignResponse();
                                        displayPenWidthResponse.responseType = 34;
                                        try
                                        {
                                            displayPenWidthResponse.result = Convert.ToInt32(sigCaptureEvent.axSigPlusObj.DisplayPenWidth);
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("GetDisplayPenWidth command :: Exception: " + e.Message);
                                            displayPenWidthResponse.errorMsg = e.Message;
                                        }
                                        finally
                                        {
                                            Global.writeOutputMessage(displayPenWidthResponse);
                                        }
                                        break;
                                    #endregion

                                    #region
                                    // Start LCD Viewer Commands

                                    case "SetTabletState":
                                        try
                                        {
                                            // The requested state goes straight to the control
                                            // with no range check and no reply.
                                            TabletState tabletState = JsonConvert.DeserializeObject<TabletState>(text);
                                            sigCaptureEvent.axSigPlusObj.TabletState = tabletState.tabletState;
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("SetTabletState command :: Exception: " + e.Message);
                                        }
                                        break;
                                    case "GetTabletState":
                                        // responseType 8; no status is set, only tabletState or
                                        // errorMsg.
                                        TabletState tabletStateResponse = new TabletState();
                                        tabletStateResponse.responseType = 8;
                                        try
                                        {
                                            tabletStateResponse.tabletState = sigCaptureEvent.axSigPlusObj.TabletState;
                                        }
                                        catch (Exception e)
                                        {
                                            tabletStateResponse.errorMsg = e.Message;
                                            logger.Debug("GetTabletState command :: Exception: " + e.Message);
                                        }
                                        finally
                                        {
                                            Global.writeOutputMessage(tabletStateResponse);
                                        }
                                        break;
                                    case "SetTabletType":
                                        try
                                        {
                                            // The type is written to the control unchecked; no
                                            // reply.
                                            TabletType tabletType = JsonConvert.DeserializeObject<TabletType>(text);
                                            sigCaptureEvent.axSigPlusObj.TabletType = tabletType.tabletType;
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("SetTabletType command :: Exception: " + e.Message);
                                        }
                                        break;
                                    case "GetTabletType":
                                        TabletType tabletTypeResponse = new TabletType();
                                        // responseType 9, with status success or -1.
                                        tabletTypeResponse.responseType = 9;
                                        try
                                        {
                                            tabletTypeResponse.tabletType = sigCaptureEvent.axSigPlusObj.TabletType;
                                            tabletTypeResponse.status = Constants.SUCCESS;
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("GetTabletType command :: Exception: " + e.Message);
                                            tabletTypeResponse.errorMsg = e.Message;
                                            tabletTypeResponse.status = -1;
                                        }
                                        finally
                                        {
                                            Global.writeOutputMessage(tabletTypeResponse);
                                        }
                                        break;
                                    case "SetTabletCOMPort":
                                        try
                                        {
                                            TabletComPort tabletComPort = JsonConvert.DeserializeObject<TabletComPort>(text);
                                            // The port number goes to the control unchecked; no
                                            // reply.
                                            sigCaptureEvent.axSigPlusObj.TabletComPort = tabletComPort.port;
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("SetTabletCOMPort command :: Exception: " + e.Message);
                                        }
                                        break;
                                    case "GetTabletCOMPort":
                                        TabletComPort tabletComPortResponse = new TabletComPort();
                                        // responseType 10, with status success or -1.
                                        tabletComPortResponse.responseType = 10;
                                        try
                                        {
                                            tabletComPortResponse.port = sigCaptureEvent.axSigPlusObj.TabletComPort;
                                            tabletComPortResponse.status = Constants.SUCCESS;
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("GetTabletCOMPort command :: Exception: " + e.Message);
                                            tabletComPortResponse.errorMsg = e.Message;
                                            tabletComPortResponse.status = -1;
                                        }
                                        finally
                                        {
                                            Global.writeOutputMessage(tabletComPortResponse);
                                        }
                                        break;
                                    case "GetLCDSize":
                                        LCDSize lcdSize = new LCDSize();
                                        lcdSize.responseType = 11;
                                        try
                                        {
                                            // responseType 11; lcdSize carries the control's
                                            // GetLCDSize result as returned.
                                            lcdSize.lcdSize = sigCaptureEvent.axSigPlusObj.GetLCDSize();
                                            lcdSize.status = Constants.SUCCESS;
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("GetLCDSize command :: Exception: " + e.Message);
                                            lcdSize.errorMsg = e.Message;
                                            lcdSize.status = -1;
                                        }
                                        finally
                                        {
                                            Global.writeOutputMessage(lcdSize);
                                        }
                                        break;
                                    case "GetTabletModelNumber":
                                        TabletModelNumber model = new TabletModelNumber();
                                        model.responseType = 12;
                                        try
                                        {
                                            // The control is asked only when TabletState is 1.
                                            // Otherwise the model number is 0 and status is left
                                            // unset, whereas GetTabletSerialNumber reports -1 in
                                            // both fields for the same case.
                                            if (sigCaptureEvent.axSigPlusObj.TabletState != 1)
                                            {
                                                model.tabletModelNumber = 0;
                                            }
                                            else
                                            {
                                                model.tabletModelNumber = sigCaptureEvent.axSigPlusObj.TabletModelNumber();
                                                model.status = Constants.SUCCESS;
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("GetTabletModelNumber command :: Exception: " + e.Message);
                                            model.status = -1;
                                            model.errorMsg = e.Message;
                                        }
                                        finally
                                        {
                                            Global.writeOutputMessage(model);
                                        }
                                        break;
                                    case "GetTabletSerialNumber":
                                        TabletSerialNumber serialNumber = new TabletSerialNumber();
                                        serialNumber.responseType = 13;
                                        try
                                        {
                                            // With the tablet not in state 1 the reply carries
                                            // serial -1 and status -1 without an errorMsg.
                                            if (sigCaptureEvent.axSigPlusObj.TabletState != 1)
                                            {
                                                serialNumber.tabletSerialNumber = -1;
                                                serialNumber.status = -1;
                                            }
                                            else
                                            {
                                                serialNumber.tabletSerialNumber = sigCaptureEvent.axSigPlusObj.TabletSerialNumber();
                                                serialNumber.status = Constants.SUCCESS;
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("GetTabletSerialNumber command :: Exception: " + e.Message);
                                            serialNumber.errorMsg = e.Message;
                                            serialNumber.status = -1;
                                        }
                                        finally
                                        {
                                            Global.writeOutputMessage(serialNumber);
                                        }
                                        break;
                                    case "SetTabletLogicalXSize":
                                        try
                                        {
                                            LCDSize lcd = JsonConvert.DeserializeObject<LCDSize>(text);
                                            // Logical sizes must be 1 to 32767, e.g. 0 is rejected
                                            // and only logged. This request is parsed without
                                            // jsonSettings, unlike the pen width and window
                                            // coordinate commands.
                                            if (ValidateInputValue(lcd.tabletLogicalXSize, true))
                                            {
                                                sigCaptureEvent.axSigPlusObj.TabletLogicalXSize = (short)lcd.tabletLogicalXSize;
                                            }
                                            else
                                            {
                                                logger.Debug("SetTabletLogicalXSize command :: Invalid bounds valid value ranges from 1 to 32767");
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("SetTabletLogicalXSize command :: Exception: " + e.Message);
                                        }
                                        break;
                                    case "GetTabletLogicalXSize":
                                        LCDSize logicalXSizeResponse = new LCDSize();
                                        // responseType 20, with status success or -1.
                                        logicalXSizeResponse.responseType = 20;
                                        try
                                        {
                                            logicalXSizeResponse.tabletLogicalXSize = Convert.ToInt32(sigCaptureEvent.axSigPlusObj.TabletLogicalXSize);
                                            logicalXSizeResponse.status = Constants.SUCCESS;
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("GetTabletLogicalXSize command :: Exception: " + e.Message);
                                            logicalXSizeResponse.status = -1;
                                            logicalXSizeResponse.errorMsg = e.Message;
                                        }
                                        finally
                                        {
                                            Global.writeOutputMessage(logicalXSizeResponse);
                                        }
                                        break;
                                    case "SetTabletLogicalYSize":
                                        try
                                        {
                                            LCDSize lcd = JsonConvert.DeserializeObject<LCDSize>(text);
                                            // Same 1 to 32767 rule as the X size.
                                            if (ValidateInputValue(lcd.tabletLogicalYSize, true))
                                            {
                                                sigCaptureEvent.axSigPlusObj.TabletLogicalYSize = (short)lcd.tabletLogicalYSize;
                                            }
                                            else
                                            {
                                                logger.Debug("SetTabletLogicalYSize command :: Invalid bounds. Valid value ranges from 1 to 32767");
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("SetTabletLogicalYSize command :: Exception: " + e.Message);
                                        }
                                        break;
                                    case "GetTabletLogicalYSize":
                                        LCDSize logicalYSizeResponse = new LCDSize();
                                        // responseType 21, with status success or -1.
                                        logicalYSizeResponse.responseType = 21;
                                        try
                                        {
                                            logicalYSizeResponse.tabletLogicalYSize = Convert.ToInt32(sigCaptureEvent.axSigPlusObj.TabletLogicalYSize);
                                            logicalYSizeResponse.status = Constants.SUCCESS;
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("GetTabletLogicalYSize command :: Exception: " + e.Message);
                                            logicalYSizeResponse.status = -1;
                                            logicalYSizeResponse.errorMsg = e.Message;
                                        }
                                        finally
                                        {
                                            Global.writeOutputMessage(logicalYSizeResponse);
                                        }
                                        break;
                                    case "SetTabletXStart":
                                        try
                                        {
                                            LCDSignatureWindow sigWindow = JsonConvert.DeserializeObject<LCDSignatureWindow>(text, jsonSettings);
                                            // ValidateInputValue with false allows 0 to 32767, so
                                            // 0 is accepted for coordinates; e.g. -1 or 32768 are
                                            // rejected and only logged.
                                            if (ValidateInputValue(sigWindow.tabletXStart, false))
                                            {
                                                sigCaptureEvent.axSigPlusObj.TabletXStart = (short)sigWindow.tabletXStart;
                                            }
                                            else
                                            {
                                                logger.Debug("SetTabletXStart command :: " + "Invalid bounds. Xstart range is from 0 to 32767");
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("SetTabletXStart command :: Exception: " + e.Message);
                                        }
                                        break;
                                    case "GetTabletXStart":
                                        LCDSignatureWindow tabletXStartResponse = new LCDSignatureWindow();
                                        // responseType 36, with status success or -1.
                                        tabletXStartResponse.responseType = 36;
                                        try
                                        {
                                            tabletXStartResponse.tabletXStart = Convert.ToInt32(sigCaptureEvent.axSigPlusObj.TabletXStart);
                                            tabletXStartResponse.status = Constants.SUCCESS;
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("GetTabletXStart command :: Exception: " + e.Message);
                                            tabletXStartResponse.errorMsg = e.Message;
                                            tabletXStartResponse.status = -1;
                                        }
                                        finally
                                        {
                                            Global.writeOutputMessage(tabletXStartResponse);
                                        }
                                        break;
                                    case "SetTabletXStop":
                                        try
                                        {
                                            LCDSignatureWindow sigWindow = JsonConvert.DeserializeObject<LCDSignatureWindow>(text, jsonSettings);
                                            // Same 0 to 32767 rule as XStart; nothing checks that
                                            // the stop value lies beyond the start value.
                                            if (ValidateInputValue(sigWindow.tabletXStop, false))
                                            {
                                                sigCaptureEvent.axSigPlusObj.TabletXStop = (short)sigWindow.tabletXStop;
                                            }
                                            else
                                            {
                                                logger.Debug("SetTabletXStop command :: Invalid bounds Xstop range is from 0 to 32767");
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("SetTabletXStop command :: Exception: " + e.Message);
                                        }
                                        break;
                                    case "GetTabletXStop":
                                        LCDSignatureWindow tabletXStopResponse = new LCDSignatureWindow();
                                        // responseType 37, with status success or -1.
                                        tabletXStopResponse.responseType = 37;
                                        try
                                        {
                                            tabletXStopResponse.tabletXStop = Convert.ToInt32(sigCaptureEvent.axSigPlusObj.TabletXStop);
                                            tabletXStopResponse.status = Constants.SUCCESS;
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("GetTabletXStop command :: Exception: " + e.Message);
                                            tabletXStopResponse.errorMsg = e.Message;
                                            tabletXStopResponse.status = -1;
                                        }
                                        finally
                                        {
                                            Global.writeOutputMessage(tabletXStopResponse);
                                        }
                                        break;
                                    case "SetTabletYStart":
                                        try
                                        {
                                            LCDSignatureWindow sigWindow = JsonConvert.DeserializeObject<LCDSignatureWindow>(text, jsonSettings);
                                            // Same 0 to 32767 rule as the X coordinates.
                                            if (ValidateInputValue(sigWindow.tabletYStart, false))
                                            {
                                                sigCaptureEvent.axSigPlusObj.TabletYStart = (short)sigWindow.tabletYStart;
                                            }
                                            else
                                            {
                                                logger.Debug("SetTabletYStart command :: Invalid bounds. Ystart range is from 0 to 32767");
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("SetTabletYStart command ::Exception: " + e.Message);
                                        }
                                        break;
                                    case "GetTabletYStart":
                                        LCDSignatureWindow tabletYStartResponse = new LCDSignatureWindow();
                                        // responseType 38, with status success or -1.
                                        tabletYStartResponse.responseType = 38;
                                        try
                                        {
                                            tabletYStartResponse.tabletYStart = Convert.ToInt32(sigCaptureEvent.axSigPlusObj.TabletYStart);
                                            tabletYStartResponse.status = Constants.SUCCESS;
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("GetTabletYStart command :: Exception: " + e.Message);
                                            tabletYStartResponse.errorMsg = e.Message;
                                            tabletYStartResponse.status = -1;
                                        }
                                        finally
                                        {
                                            Global.writeOutputMessage(tabletYStartResponse);
                                        }
                                        break;
                                    case "SetTabletYStop":
                                        try
                                        {
                                            LCDSignatureWindow sigWindow = JsonConvert.DeserializeObject<LCDSignatureWindow>(text, jsonSettings);
                                            // Same 0 to 32767 rule; no ordering check against
                                            // YStart.
                                            if (ValidateInputValue(sigWindow.tabletYStop, false))
                                            {
                                                sigCaptureEvent.axSigPlusObj.TabletYStop = (short)sigWindow.tabletYStop;
                                            }
                                            else
                                            {
                                                logger.Debug("SetTabletYStop command :: Invalid bounds. Ystop range is from 0 to 32767");
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("SetTabletYStop command :: Exception: " + e.Message);
                                        }
                                        break;
                                    case "GetTabletYStop":
                                        LCDSignatureWindow tabletYStopResponse = new LCDSignatureWindow();
                                        // responseType 39, with status success or -1.
                                        tabletYStopResponse.responseType = 39;
                                        try
                                        {
                                            tabletYStopResponse.tabletYStop = Convert.ToInt32(sigCaptureEvent.axSigPlusObj.TabletYStop);
                                            tabletYStopResponse.status = Constants.SUCCESS;
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("GetTabletYStop command :: Exception: " + e.Message);
                                            tabletYStopResponse.errorMsg = e.Message;
                                            tabletYStopResponse.status = -1;
                                        }
                                        finally
                                        {
                                            Global.writeOutputMessage(tabletYStopResponse);
                                        }
                                        break;
                                    case "SetJustifyMode":
                                        try
                                        {
                                            LCDTablet lcdTablet = JsonConvert.DeserializeObject<LCDTablet>(text);
                                            // Unlike JustifyX and JustifyY, the mode is cast to
                                            // short without any range check; no reply.
                                            sigCaptureEvent.axSigPlusObj.JustifyMode = (short)lcdTablet.justifyMode;
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("SetJustifyMode command :: Exception: " + e.Message);
                                        }
                                        break;
                                    case "GetJustifyMode":
                                        LCDTablet lcdJustify = new LCDTablet();
                                        // responseType 40, with status success or -1.
                                        lcdJustify.responseType = 40;
                                        try
                                        {
                                            lcdJustify.justifyMode = Convert.ToInt32(sigCaptureEvent.axSigPlusObj.JustifyMode);
                                            lcdJustify.status = Constants.SUCCESS;
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("GetJustifyMode command :: Exception: " + e.Message);
                                            lcdJustify.errorMsg = e.Message;
                                            lcdJustify.status = -1;
                                        }
                                        finally
                                        {
                                            Global.writeOutputMessage(lcdJustify);
                                        }
                                        break;
                                    case "SetJustifyX":
                                        try
                                        {
                                            LCDTablet lcdTablet = JsonConvert.DeserializeObject<LCDTablet>(text);

                                            // 0 to 32767 accepted, so the cast to short keeps the
                                            // value; rejected values are only logged.
                                            if (ValidateInputValue(lcdTablet.justifyX, false))
                                            {
                                                sigCaptureEvent.axSigPlusObj.JustifyX = (short)lcdTablet.justifyX;
                                            }
                                            else
                                            {
                                                logger.Debug("SetJustifyX command :: Invalid bounds. Valid value ranges from 0 to 32767");
                                            }

                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("SetJustifyX command :: Exception: " + e.Message);
                                        }
                                        break;
                                    case "GetJustifyX":
                                        LCDTablet lcdJustifyX = new LCDTablet();
                                        // responseType 41, with status success or -1.
                                        lcdJustifyX.responseType = 41;
                                        try
                                        {
                                            lcdJustifyX.justifyX = Convert.ToInt32(sigCaptureEvent.axSigPlusObj.JustifyX);
                                            lcdJustifyX.status = Constants.SUCCESS;
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("GetJustifyX command :: Exception: " + e.Message);
                                            lcdJustifyX.errorMsg = e.Message;
                                            lcdJustifyX.status = -1;
                                        }
                                        finally
                                        {
                                            Global.writeOutputMessage(lcdJustifyX);
                                        }
                                        break;
                                    case "SetJustifyY":
                                        try
                                        {
                                            LCDTablet lcdTablet = JsonConvert.DeserializeObject<LCDTablet>(text);
                                            // Same 0 to 32767 rule as JustifyX.
                                            if (ValidateInputValue(lcdTablet.justifyY, false))
                                            {
                                                sigCaptureEvent.axSigPlusObj.JustifyY = (short)lcdTablet.justifyY;
                                            }
                                            else
                                            {
                                                logger.Debug("SetJustifyY command :: Invalid bounds. Valid value ranges from 0 to 32767");
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("SetJustifyY command :: Exception: " + e.Message);
                                        }
                                        break;
                                    case "GetJustifyY":
                                        LCDTablet lcdJustifyY = new LCDTablet();
                                        // responseType 42, with status success or -1.
                                        lcdJustifyY.responseType = 42;
                                        try
                                        {
                                            lcdJustifyY.justifyY = Convert.ToInt32(sigCaptureEvent.axSigPlusObj.JustifyY);
                                            lcdJustifyY.status = Constants.SUCCESS;
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("GetJustifyY command :: Exception: " + e.Message);
                                            lcdJustifyY.errorMsg = e.Message;
                                            lcdJustifyY.status = -1;
                                        }
                                        finally
                                        {
                                            Global.writeOutputMessage(lcdJustifyY);
                                        }
                                        break;
                                    case "SetLCDPixelDepth":
                                        try
                                        {
                                            LCDTablet lcdTablet = JsonConvert.DeserializeObject<LCDTablet>(text);
                                            // The depth from the request goes to the control as
                                            // is; no reply.
                                            sigCaptureEvent.axSigPlusObj.SetLCDPixelDepth(lcdTablet.pixelDepth);
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("SetLCDPixelDepth command :: Exception: " + e.Message);
                                        }
                                        break;
                                    case "SetLCDCompression":
                                        try
                                        {
                                            LCDCompression compression = JsonConvert.DeserializeObject<LCDCompression>(text);
                                            // Both speed values must lie in 1 to 127, e.g. fast 10
                                            // with slow 0 is rejected as a whole and nothing
                                            // reaches the control. The two mode values are passed
                                            // through unchecked, and no reply is written either
                                            // way.
                                            if ((compression.lcdCompFast >= 1 && compression.lcdCompFast <= 127) && (compression.lcdCompSlow >= 1 && compression.lcdCompSlow <= 127))
                                            {
                                                sigCaptureEvent.axSigPlusObj.SetLCDCompressionParameters(compression.lcdCompMode, compression.lcdZCompMode, compression.lcdCompFast, compression.lcdCompSlow);
                                            }
                                            else
                                            {
                                                logger.Debug("SetLCDCompression command :: Invalid bounds. Valid values ranges from 1 to 127");
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("SetLCDCompression command :: Exception: " + e.Message);
                                        }
                                        break;
                                    case "LCDSetWindow":
                                        LCDSignatureWindow lcdSigWindow = new LCDSignatureWindow();
                                        lcdSigWindow.responseType = 46;
                                        // Gated on the cached deviceStatus: when it is 0 only a
                                        // log line is written and the caller gets no reply;
                                        // otherwise a reply with responseType 46 is always
                                        // written.
                                        if (deviceStatus != 0)
                                        {
                                            try
                                            {
                                                LCDSignatureWindow sigWindow = JsonConvert.DeserializeObject<LCDSignatureWindow>(text);
                                                // Position and size from the request go to the
                                                // control unchecked.
                                                sigCaptureEvent.axSigPlusObj.LCDSetWindow(sigWindow.xPos, sigWindow.yPos, sigWindow.width, sigWindow.height);
                                                lcdSigWindow.status = Constants.SUCCESS;
                                            }
                                            catch (Exception e)
                                            {
                                                logger.Debug("LCDSetWindow command :: Exception: " + e.Message);
                                                lcdSigWindow.status = -1;
                                                lcdSigWindow.errorMsg = e.Message;
                                            }
                                            finally
                                            {
                                                Global.writeOutputMessage(lcdSigWindow);
                                            }
                                        }
                                        else
                                        {
                                            logger.Debug("LCDSetWindow command :: Evrinex device not found");
                                        }
                                        break;
                                    case "SetImageWidth":
                                        try
                                        {
                                            LCDTablet lcdTablet = JsonConvert.DeserializeObject<LCDTablet>(text, jsonSettings);
                                            // Width 0 to 32767 is accepted and assigned without a
                                            // cast.
                                            if (ValidateInputValue(lcdTablet.width, false))
                                            {
                                                sigCaptureEvent.axSigPlusObj.ImageXSize = lcdTablet.width;
                                            }
                                            else
                                            {
                                                logger.Debug("SetImageWidth command :: Invalid bounds. Valid value ranges from 0 to 32767");
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("SetImageWidth command :: Exception: " + e.Message);
                                        }
                                        break;
                                    case "GetImageWidth":
                                        // The reply becomes the parsed request itself, so fields
                                        // sent in the request come back in the reply. responseType
                                        // 43 and status success are set only after parsing and
                                        // reading both succeed; if parsing throws, this empty
                                        // LCDTablet goes out with errorMsg and status -1 but no
                                        // responseType.
                                        LCDTablet lcdWidth = new LCDTablet();
                                        try
                                        {
                                            lcdWidth = JsonConvert.DeserializeObject<LCDTablet>(text);
                                            lcdWidth.width = sigCaptureEvent.axSigPlusObj.ImageXSize;
                                            lcdWidth.status = Constants.SUCCESS;
                                            lcdWidth.responseType = 43;
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("GetImageWidth command :: Exception: " + e.Message);
                                            lcdWidth.errorMsg = e.Message;
                                            lcdWidth.status = -1;
                                        }
                                        finally
                                        {
                                            Global.writeOutputMessage(lcdWidth);
                                        }
                                        break;
                                    case "SetImageHeight":
                                        try
                                        {
                                            // Same 0 to 32767 rule as SetImageWidth, but parsed
                                            // without jsonSettings.
                                            LCDTablet lcdHeight = JsonConvert.DeserializeObject<LCDTablet>(text);
                                            if (ValidateInputValue(lcdHeight.height, false))
                                            {
                                                sigCaptureEvent.axSigPlusObj.ImageYSize = lcdHeight.height;
                                            }
                                            else
                                            {
                                                logger.Debug("SetImageHeight command :: Invalid bounds. Valid value ranges from 0 to 32767.");
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("SetImageHeight command :: Exception: " + e.Message);
                                        }
                                        break;
                                    case "GetImageHeight":
                                        // Same pattern as GetImageWidth: the parsed request is
                                        // echoed back, and responseType 44 is set only on success.
                                        LCDTablet lcdHeightResponse = new LCDTablet();
                                        try
                                        {
                                            lcdHeightResponse = JsonConvert.DeserializeObject<LCDTablet>(text);
                                            lcdHeightResponse.height = sigCaptureEvent.axSigPlusObj.ImageYSize;
                                            lcdHeightResponse.status = Constants.SUCCESS;
                                            lcdHeightResponse.responseType = 44;
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("GetImageHeight command :: Exception: " + e.Message);
                                            lcdHeightResponse.errorMsg = e.Message;
                                            lcdHeightResponse.status = -1;
                                        }
                                        finally
                                        {
                                            Global.writeOutputMessage(lcdHeightResponse);
                                        }
                                        break;
                                    case "LCDWriteImage":
                                        LCDWriteImage lcdWriteImage = new LCDWriteImage();
                                        lcdWriteImage.responseType = 47;
                                        string imageDestinationUrl = null;
                                        // A reply with responseType 47 is written only when
                                        // deviceStatus is non-zero; when it is 0 only a log line
                                        // is written.
                                        if (deviceStatus != 0)
                                        {
                                            try
                                            {
                                                // Downloaded images are kept under the user's
                                                // roaming application data folder; the folder is
                                                // created on first use.
                                                string directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Evrinex Systems\\SigPlusExtLite\\Images");
                                                if (!Directory.Exists(directory))
                                                {
                                                    Directory.CreateDirectory(directory);
                                                }

                                                //download image from url and save to local application
                                                LCDWriteImage writeImage = JsonConvert.DeserializeObject<LCDWriteImage>(text);
                                                imageDestinationUrl = writeImage.url;

                                                // The URL must be absolute and use http or https.
                                                // new Uri throws for a relative or malformed value,
                                                // and any other scheme, such as file, is refused
                                                // with ArgumentException; both end as status -1 with
                                                // the message.
                                                Uri imageUri = new Uri(imageDestinationUrl);
                                                if (imageUri.Scheme != Uri.UriSchemeHttp && imageUri.Scheme != Uri.UriSchemeHttps)
                                                {
                                                    throw new ArgumentException("Image url must use http or https.");
                                                }

                                                // The local name is the last segment of the URL
                                                // path, so a path ending in /a/logo.bmp is saved as
                                                // logo.bmp in that folder, replacing an earlier
                                                // download with the same name.
                                                string fileName = Path.GetFileName(imageUri.AbsolutePath);
                                                string fullPath = Path.Combine(directory, fileName);

                                                using (WebClient client = new WebClient())
                                                {
                                                    // The download finishes before the file is sent to
                                                    // the tablet, and success is set only after both
                                                    // steps.
                                                    client.DownloadFile(imageUri, fullPath);

                                                    //Write image to the tablet lcd device
                                                    sigCaptureEvent.axSigPlusObj.LCDWriteFile(writeImage.destination, writeImage.mode, writeImage.xPos, writeImage.yPos, writeImage.width, writeImage.height, writeImage.format, fullPath);
                                                    lcdWriteImage.status = Constants.SUCCESS;
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                lcdWriteImage.status = -1;
                                                lcdWriteImage.errorMsg = e.Message;
                                                logger.Debug("LCDWriteImage command :: Exception: " + e.Message);
                                            }
                                            finally
                                            {
                                                Global.writeOutputMessage(lcdWriteImage);
                                            }
                                        }
                                        else
                                        {
                                            logger.Debug("LCDWriteImage command :: Evrinex device not found");
                                        }
                                        break;
                                    case "LCDWriteString":
                                        LCDWriteImage lcdWriteImageResponse = new LCDWriteImage();
                                        lcdWriteImageResponse.responseType = 48;
                                        // Same deviceStatus gate as LCDWriteImage; replies with
                                        // responseType 48.
                                        if (deviceStatus != 0)
                                        {
                                            try
                                            {
                                                // Each char of the request is cut to its low byte
                                                // and the bytes are decoded as UTF-8 before parsing.
                                                // This rebuilds text whose UTF-8 bytes arrived one
                                                // char per byte: the two chars U+00C3 U+00A9 become
                                                // bytes C3 A9 and decode to é, while plain ASCII
                                                // passes through unchanged.
                                                StringBuilder requestChars = new StringBuilder(text);
                                                byte[] bytes = new byte[requestChars.Length];
                                                for (int i = 0; i < requestChars.Length; ++i)
                                                    bytes[i] = (byte)requestChars[i];
                                                LCDWriteString writeString = JsonConvert.DeserializeObject<LCDWriteString>(Encoding.UTF8.GetString(bytes));
                                                // The three zero arguments are fixed here; only
                                                // destination, mode, position and text come from the
                                                // request.
                                                sigCaptureEvent.axSigPlusObj.LCDWriteString(writeString.destination, writeString.mode, writeString.xPos, writeString.yPos, 0, 0, 0, writeString.text);
                                                lcdWriteImageResponse.status = Constants.SUCCESS;
                                            }
                                            catch (Exception e)
                                            {
                                                logger.Debug("LCDWriteString command :: Exception: " + e.Message);
                                                lcdWriteImageResponse.status = -1;
                                                lcdWriteImageResponse.errorMsg = e.Message;
                                            }
                                            finally
                                            {
                                                Global.writeOutputMessage(lcdWriteImageResponse);
                                            }
                                        }
                                        else
                                        {
                                            logger.Debug("LCDWriteString command :: Evrinex device not found");
                                        }
                                        break;
                                    case "LCDSetFont":
                                        // Gated on deviceStatus like the other drawing commands,
                                        // with no reply in any case. Out-of-range values are
                                        // clamped rather than rejected: negative height, italic,
                                        // underline and pitchAndFamily become 0, and weight is
                                        // held to 0 to 1000, e.g. 1200 becomes 1000 and -5 becomes
                                        // 0. Height has no upper limit.
                                        if (deviceStatus != 0)
                                        {
                                            try
                                            {
                                                LCDFont font = JsonConvert.DeserializeObject<LCDFont>(text);
                                                if (font.height < 0)
                                                {
                                                    font.height = 0;
                                                }

                                                if (font.weight < 0)
                                                {
                                                    font.weight = 0;
                                                }
                                                else if (font.weight > 1000)
                                                {
                                                    font.weight = 1000;
                                                }

                                                if (font.italic < 0)
                                                {
                                                    font.italic = 0;
                                                }

                                                if (font.underline < 0)
                                                {
                                                    font.underline = 0;
                                                }

                                                if (font.pitchAndFamily < 0)
                                                {
                                                    font.pitchAndFamily = 0;
                                                }

                                                // The second argument is always 0, and the face name
                                                // is passed on as received.
                                                sigCaptureEvent.axSigPlusObj.LCDSetFont(font.height, 0, font.weight, font.italic, font.underline, font.pitchAndFamily, font.faceName);
                                            }
                                            catch (Exception e)
                                            {
                                                logger.Debug("LCDSetFont command :: Exception: " + e.Message);
                                            }
                                        }
                                        else
                                        {
                                            logger.Debug("LCDSetFont command :: Evrinex device not found");
                                        }
                                        break;
                                    case "SetLCDCaptureMode":
                                        try
                                        {
                                            LCDTablet lcdTablet = JsonConvert.DeserializeObject<LCDTablet>(text);
                                            // Written unchecked, with no reply; StopSign and
                                            // ClearSign set this mode back to 1.
                                            sigCaptureEvent.axSigPlusObj.LCDCaptureMode = lcdTablet.captureMode;
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("SetLCDCaptureMode command :: Exception: " + e.Message);
                                        }
                                        break;
                                    case "GetLCDCaptureMode":
                                        // Like GetImageWidth, the reply is the parsed request.
                                        // Mode 1 and mode 2 get a text label, the second ending in
                                        // a space; any other mode leaves result as the request had
                                        // it. responseType 45 is set only on success.
                                        LCDTablet lcdCaptureMode = new LCDTablet();
                                        try
                                        {
                                            lcdCaptureMode = JsonConvert.DeserializeObject<LCDTablet>(text);
                                            lcdCaptureMode.captureMode = sigCaptureEvent.axSigPlusObj.LCDCaptureMode;
                                            if (lcdCaptureMode.captureMode == 1)
                                            {
                                                lcdCaptureMode.result = "Auto erase";
                                            }
                                            else if (lcdCaptureMode.captureMode == 2)
                                            {
                                                lcdCaptureMode.result = "Persistent ink capture ";
                                            }

                                            lcdCaptureMode.status = Constants.SUCCESS;
                                            lcdCaptureMode.responseType = 45;
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("GetLCDCaptureMode command :: Exception: " + e.Message);
                                            lcdCaptureMode.errorMsg = e.Message;
                                            lcdCaptureMode.status = -1;
                                        }
                                        finally
                                        {
                                            Global.writeOutputMessage(lcdCaptureMode);
                                        }
                                        break;
                                    case "LCDRefresh":
                                        // Same deviceStatus gate as the other drawing commands; no
                                        // reply either way.
                                        if (deviceStatus != 0)
                                        {
                                            try
                                            {
                                                LCDSignatureWindow sigWindow = JsonConvert.DeserializeObject<LCDSignatureWindow>(text);
                                                sigCaptureEvent.axSigPlusObj.LCDRefresh(sigWindow.mode, sigWindow.xPos, sigWindow.yPos, sigWindow.width, sigWindow.height);
                                            }
                                            catch (Exception e)
                                            {
                                                logger.Debug("LCDRefresh command :: Exception: " + e.Message);
                                            }
                                        }
                                        else
                                        {
                                            logger.Debug("LCDRefresh command :: Evrinex device not found");
                                        }
                                        break;
                                    case "SetSigWindow":
                                        // responseType 49, always written; the coordinate mode and
                                        // rectangle reach the control unchecked.
                                        LCDSignatureWindow sigWindowResponse = new LCDSignatureWindow();
                                        sigWindowResponse.responseType = 49;
                                        try
                                        {
                                            LCDSignatureWindow sigWindow = JsonConvert.DeserializeObject<LCDSignatureWindow>(text);
                                            sigCaptureEvent.axSigPlusObj.SetSigWindow(sigWindow.coord, sigWindow.xPos, sigWindow.yPos, sigWindow.width, sigWindow.height);
                                            sigWindowResponse.status = Constants.SUCCESS;
                                        }
                                        catch (Exception e)
                                        {
                                            sigWindowResponse.status = -1;
                                            sigWindowResponse.errorMsg = e.Message;
                                            logger.Debug("SetSigWindow command :: Exception: " + e.Message);
                                        }
                                        finally
                                        {
                                            Global.writeOutputMessage(sigWindowResponse);
                                        }
                                        break;
                                    case "KeyPadAddHotSpot":
                                        // responseType 50, always written. The request is parsed
                                        // with jsonSettings, and key code, coordinate mode and
                                        // rectangle go to the control unchecked.
                                        KeyPadAddHotSpot keyHotSpotResponse = new KeyPadAddHotSpot();
                                        keyHotSpotResponse.responseType = 50;
                                        try
                                        {
                                            KeyPadAddHotSpot keyPadAddHotSpot = JsonConvert.DeserializeObject<KeyPadAddHotSpot>(text, jsonSettings);
                                            sigCaptureEvent.axSigPlusObj.KeyPadAddHotSpot(keyPadAddHotSpot.keyCode, keyPadAddHotSpot.coord, keyPadAddHotSpot.xPos, keyPadAddHotSpot.yPos, keyPadAddHotSpot.width, keyPadAddHotSpot.height);
                                            keyHotSpotResponse.status = Constants.SUCCESS;
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("KeyPadAddHotSpot command :: Exception: " + e.Message);
                                            keyHotSpotResponse.status = -1;
                                            keyHotSpotResponse.errorMsg = e.Message;
                                        }
                                        finally
                                        {
                                            Global.writeOutputMessage(keyHotSpotResponse);
                                        }
                                        break;
                                    case "KeyPadQueryHotSpot":
                                        // responseType 14; no status is set, only queryHotSpot or
                                        // errorMsg.
                                        KeyPadQueryHotSpot queryHotSpot = new KeyPadQueryHotSpot();
                                        queryHotSpot.responseType = 14;
                                        try
                                        {
                                            KeyPadQueryHotSpot keyPadAddHotSpot = JsonConvert.DeserializeObject<KeyPadQueryHotSpot>(text);
                                            queryHotSpot.queryHotSpot = sigCaptureEvent.axSigPlusObj.KeyPadQueryHotSpot(keyPadAddHotSpot.keyCode);
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("KeyPadQueryHotSpot command :: Exception: " + e.Message);
                                            queryHotSpot.errorMsg = e.Message;
                                        }
                                        finally
                                        {
                                            Global.writeOutputMessage(queryHotSpot);
                                        }
                                        break;
                                    case "KeyPadClearHotSpotList":
                                        try
                                        {
                                            // Clears every hot spot on the control; no reply.
                                            sigCaptureEvent.axSigPlusObj.KeyPadClearHotSpotList();
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("KeyPadClearHotSpotList command :: Exception: " + e.Message);
                                        }
                                        break;
                                    case "ClearSigWindow":
                                        try
                                        {
                                            LCDTablet lcdTablet = JsonConvert.DeserializeObject<LCDTablet>(text);
                                            // The request's inside value picks the argument,
                                            // whereas StopSign and ClearSign always pass 1 and the
                                            // SignatureCapture reuse path passes 0.
                                            sigCaptureEvent.axSigPlusObj.ClearSigWindow(lcdTablet.inside);
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("ClearSigWindow command :: Exception: " + e.Message);
                                        }
                                        break;
                                    case "ClearTablet":
                                        try
                                        {
                                            // No reply; a failure is only logged.
                                            sigCaptureEvent.axSigPlusObj.ClearTablet();
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("ClearTablet command :: Exception: " + e.Message);
                                        }
                                        break;
                                    #endregion

                                    #region

                                    case "GetActiveXVersionInfo":
                                        try
                                        {
                                            ActiveXVersionInfo activeXVersionInfo = JsonConvert.DeserializeObject<ActiveXVersionInfo>(text);
                                            // Same as in the first table; the version string comes
                                            // from the shared capture.
                                            activeXVersionInfo.GetActiveXVersionInfo(capture.SigPlusVersion);
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("GetActiveXVersionInfo command :: Exception: " + e.Message);
                                        }
                                        break;
                                    case "ModifyIdleScreenLogo":
                                        try
                                        {
                                            IdleScreen idleScreen = JsonConvert.DeserializeObject<IdleScreen>(text);

                                            // The logo from the request is handed back to the same
                                            // object for saving.
                                            idleScreen.SaveIdleScreenLogoIntoLocalPath(idleScreen.logo);
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("ModifyIdleScreenLogo command :: Exception: " + e.Message);
                                        }
                                        break;
                                    case "ResetIdleScreenLogo":
                                        try
                                        {
                                            IdleScreen idleScreen = JsonConvert.DeserializeObject<IdleScreen>(text);
                                            idleScreen.ResetIdleScreenLogo();
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("ResetIdleScreenLogo command :: Exception: " + e.Message);
                                        }
                                        break;
                                    case "ResetCustomWindow":
                                        try
                                        {
                                            CustomSigningWindow customSigningWindow = JsonConvert.DeserializeObject<CustomSigningWindow>(text);
                                            customSigningWindow.ResetCustomWindow();
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("ResetCustomWindow command :: Exception: " + e.Message);
                                        }
                                        break;
                                    case "SetSigStringFormat":
                                        // Same five steps and the same responseType 22 reply as in
                                        // the first table.
                                        SignResponse response = new SignResponse();
                                        response.responseType = 22;

                                        try
                                        {
                                            Sign sign = JsonConvert.DeserializeObject<Sign>(text);
                                            sigCaptureEvent.axSigPlusObj.AutoKeyStart();
                                            sigCaptureEvent.axSigPlusObj.AutoKeyData = sign.encryptionKey;
                                            sigCaptureEvent.axSigPlusObj.AutoKeyFinish();
                                            sigCaptureEvent.axSigPlusObj.SigCompressionMode = sign.sigCompressionMode;
                                            sigCaptureEvent.axSigPlusObj.EncryptionMode = sign.encryptionMode;
                                            response.status = Constants.SUCCESS;
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("SetSigStringFormat command :: Exception: " + e.Message);
                                            response.errorMsg = e.Message;
                                            response.status = -1;
                                        }
                                        finally
                                        {
                                            Global.writeOutputMessage(response);
                                        }
                                        break;
                                    case "SetEncryptionMode":
                                        try
                                        {
                                            Sign sign = JsonConvert.DeserializeObject<Sign>(text);
                                            // Set-only, as in the first table: no reply, failures
                                            // only logged.
                                            sigCaptureEvent.axSigPlusObj.EncryptionMode = sign.encryptionMode;
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("SetEncryptionMode command :: Exception: " + e.Message);
                                        }
                                        break;
                                    case "GetEncryptionMode":
                                        SignResponse getEncryptionResponse = new SignResponse();
                                        // responseType 31, with status success or -1.
                                        getEncryptionResponse.responseType = 31;
                                        try
                                        {
                                            getEncryptionResponse.result = Convert.ToInt32(sigCaptureEvent.axSigPlusObj.EncryptionMode);
                                            getEncryptionResponse.status = Constants.SUCCESS;
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("GetEncryptionMode command :: Exception: " + e.Message);
                                            getEncryptionResponse.errorMsg = e.Message;
                                            getEncryptionResponse.status = -1;
                                        }
                                        finally
                                        {
                                            Global.writeOutputMessage(getEncryptionResponse);
                                        }
                                        break;
                                    case "SetAutoKeyData":
                                        try
                                        {
                                            Sign sign = JsonConvert.DeserializeObject<Sign>(text);
                                            // Loads only the key, leaving both modes unchanged; no
                                            // reply.
                                            sigCaptureEvent.axSigPlusObj.AutoKeyStart();
                                            sigCaptureEvent.axSigPlusObj.AutoKeyData = sign.encryptionKey;
                                            sigCaptureEvent.axSigPlusObj.AutoKeyFinish();
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("SetAutoKeyData command :: Exception: " + e.Message);
                                        }
                                        break;
                                    case "SetSigCompressionMode":
                                        try
                                        {
                                            Sign sign = JsonConvert.DeserializeObject<Sign>(text);
                                            sigCaptureEvent.axSigPlusObj.SigCompressionMode = sign.sigCompressionMode;
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("SetSigCompressionMode command :: Exception: " + e.Message);
                                        }
                                        break;
                                    case "GetSigCompressionMode":
                                        SignResponse sigCompressionResponse = new SignResponse();
                                        // responseType 32 with no status on either path.
                                        sigCompressionResponse.responseType = 32;
                                        try
                                        {
                                            sigCompressionResponse.result = Convert.ToInt32(sigCaptureEvent.axSigPlusObj.SigCompressionMode);
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("GetSigCompressionMode command :: Exception: " + e.Message);
                                            sigCompressionResponse.errorMsg = e.Message;
                                        }
                                        finally
                                        {
                                            Global.writeOutputMessage(sigCompressionResponse);
                                        }
                                        break;
                                    case "SignatureCapture":
                                        // Same driver check as in the first table: an empty
                                        // version string gets the responseType 0 error and no
                                        // window.
                                        try
                                        {
                                            //verify SigPlus product is installed
                                            if (string.IsNullOrEmpty(capture.SigPlusVersion))
                                            {
                                                SignResponse failedResponse = new SignResponse();
                                                failedResponse.responseType = 0;
                                                logger.Debug("SignatureCapture command :: " + SIGPLUS_DRIVERS_NOT_INSTALLED);
                                                failedResponse.errorMsg = SIGPLUS_DRIVERS_NOT_INSTALLED;
                                                Global.writeOutputMessage(failedResponse);
                                            }
                                            else
                                            {
                                                Sign sign = JsonConvert.DeserializeObject<Sign>(text);

                                                // No preload: indicator first, then
                                                // PrepareForSigning, which blocks this loop while
                                                // the signing dialog runs.
                                                if (!isLoadSigCapture)
                                                {
                                                    try
                                                    {
                                                        loadIndicator = new LoadIndicator();
                                                        loadIndicator.ShowInTaskbar = false;
                                                        loadIndicator.Show();
                                                        Application.DoEvents();
                                                    }
                                                    catch (Exception e)
                                                    {
                                                        logger.Debug("SignatureCapture command :: Exception: " + e.Message);
                                                    }

                                                    PrepareForSigning(gemViewTabletDisplay, text, mutex);
                                                }
                                                else
                                                {
                                                    // Reuse path: the mutex must be taken at once, or
                                                    // the request is refused with the instance error and
                                                    // the switch is left.
                                                    if (!mutex.WaitOne(0, false))
                                                    {
                                                        sign.WriteOutPutMessage("Evrinex SigPlusExtLite failed to start, another instance already running.");
                                                        logger.Debug("Signing request received from another browser. Returning with error: Another instance already running.");
                                                        break;
                                                    }

                                                    sigCapture.ShowInTaskbar = true;

                                                    sigCapture.Refresh();

                                                    // The previous request's load flag is cleared before
                                                    // the new request is attached to the form.
                                                    if (sigCapture.Sign != null)
                                                    {
                                                        sigCapture.Sign.IsLoadSigCapture = false;
                                                    }

                                                    sigCapture.Sign = sign;

                                                    sigCapture.AxSigPlus.ClearSigWindow(0);

                                                    // Turns the tablet to state 1 for the reused window
                                                    // before the dialog; the first table's reuse path
                                                    // leaves the state alone, and GetDeviceStatus in
                                                    // this table sets it to 0.
                                                    sigCapture.AxSigPlus.TabletState = 1;

                                                    sigCapture.ShowDialog();
                                                }
                                                break;
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("SignatureCapture command :: Exception: " + e.Message);
                                        }
                                        break;
                                    case "StopSign":
                                        SignResponse stopSignResponse = new SignResponse();
                                        // responseType 35, always written; the same completed and
                                        // point-count rules as in the first table apply.
                                        stopSignResponse.responseType = 35;
                                        try
                                        {
                                            Sign sign = JsonConvert.DeserializeObject<Sign>(text);
                                            if (sign.completed)
                                            {
                                                if (sigCaptureEvent.axSigPlusObj.NumberOfTabletPoints() > 0)
                                                {
                                                    sigCaptureEvent.axSigPlusObj.ClearSigWindow(1);
                                                    sigCaptureEvent.axSigPlusObj.KeyPadClearHotSpotList();
                                                    sigCaptureEvent.axSigPlusObj.LCDCaptureMode = 1;
                                                    sigCaptureEvent.axSigPlusObj.ClearTablet();
                                                    sigCaptureEvent.axSigPlusObj.TabletState = 0;
                                                    stopSignResponse.status = Constants.SUCCESS;
                                                }
                                                else
                                                {
                                                    stopSignResponse.errorMsg = "The signature does not have enough points to be valid.";
                                                }
                                            }
                                            else if (!sign.completed)
                                            {
                                                sigCaptureEvent.axSigPlusObj.ClearSigWindow(1);
                                                sigCaptureEvent.axSigPlusObj.KeyPadClearHotSpotList();
                                                sigCaptureEvent.axSigPlusObj.LCDCaptureMode = 1;
                                                sigCaptureEvent.axSigPlusObj.ClearTablet();
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("StopSign command :: Exception: " + e.Message);
                                            stopSignResponse.errorMsg = e.Message;
                                            stopSignResponse.status = -1;
                                        }
                                        finally
                                        {
                                            Global.writeOutputMessage(stopSignResponse);
                                        }
                                        break;
                                    case "ClearSign":
                                        try
                                        {
                                            // Same four clearing steps as StopSign, with no reply
                                            // and no TabletState change.
                                            sigCaptureEvent.axSigPlusObj.ClearSigWindow(1);
                                            sigCaptureEvent.axSigPlusObj.KeyPadClearHotSpotList();
                                            sigCaptureEvent.axSigPlusObj.LCDCaptureMode = 1;
                                            sigCaptureEvent.axSigPlusObj.ClearTablet();
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("ClearSign command :: Exception: " + e.Message);
                                        }
                                        break;
                                    // Start Signature Data member Commands
                                    case "GetTotalPoints":
                                        // responseType 15; no status is set, and errors show only
                                        // in errorMsg.
                                        NumberOfTotalPoints total = new NumberOfTotalPoints();
                                        total.responseType = 15;

                                        try
                                        {
                                            total.totalPoints = Convert.ToInt32(sigCaptureEvent.axSigPlusObj.NumberOfTabletPoints());
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("GetTotalPoints command :: Exception: " + e.Message);
                                            total.errorMsg = e.Message;
                                        }
                                        finally
                                        {
                                            Global.writeOutputMessage(total);
                                        }
                                        break;
                                    case "GetNumberOfStrokes":
                                        // responseType 16; the stroke count from the control,
                                        // converted to int.
                                        NumberOfStrokesResponse totalStrokes = new NumberOfStrokesResponse();
                                        totalStrokes.responseType = 16;

                                        try
                                        {
                                            totalStrokes.numberOfStrokes = Convert.ToInt32(sigCaptureEvent.axSigPlusObj.GetNumberOfStrokes());
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("GetNumberOfStrokes command :: Exception: " + e.Message);
                                            totalStrokes.errorMsg = e.Message;
                                        }
                                        finally
                                        {
                                            Global.writeOutputMessage(totalStrokes);
                                        }
                                        break;
                                    case "GetNumberOfPointsInStroke":
                                        NumberOfStrokesResponse stroke = new NumberOfStrokesResponse();
                                        // responseType 17; strokeNo from the request is passed to
                                        // the control unchecked.
                                        stroke.responseType = 17;

                                        try
                                        {
                                            NumberOfStrokes points = JsonConvert.DeserializeObject<NumberOfStrokes>(text);
                                            stroke.numberOfPointsInStroke = Convert.ToInt32(sigCaptureEvent.axSigPlusObj.GetNumPointsForStroke(points.strokeNo));
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("GetNumberOfPointsInStroke command :: Exception: " + e.Message);
                                            stroke.errorMsg = e.Message;
                                        }
                                        finally
                                        {
                                            Global.writeOutputMessage(stroke);
                                        }
                                        break;
                                    case "GetPointXValue":
                                        NumberOfStrokesResponse x = new NumberOfStrokesResponse();
                                        // responseType 18. The point is addressed by strokeId and
                                        // pointId, not by strokeNo as in the points-per-stroke
                                        // command.
                                        x.responseType = 18;

                                        try
                                        {
                                            NumberOfStrokes points = JsonConvert.DeserializeObject<NumberOfStrokes>(text);
                                            x.pointXValue = Convert.ToInt32(sigCaptureEvent.axSigPlusObj.GetPointXValue(points.strokeId, points.pointId));
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("GetPointXValue command :: Exception: " + e.Message);
                                            x.errorMsg = e.Message;
                                        }
                                        finally
                                        {
                                            Global.writeOutputMessage(x);
                                        }
                                        break;
                                    case "GetPointYValue":
                                        NumberOfStrokesResponse y = new NumberOfStrokesResponse();
                                        // responseType 19; same addressing as GetPointXValue.
                                        y.responseType = 19;

                                        try
                                        {
                                            NumberOfStrokes points = JsonConvert.DeserializeObject<NumberOfStrokes>(text);
                                            y.pointYValue = Convert.ToInt32(sigCaptureEvent.axSigPlusObj.GetPointYValue(points.strokeId, points.pointId));
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("GetPointYValue command :: Exception: " + e.Message);
                                            y.errorMsg = e.Message;
                                        }
                                        finally
                                        {
                                            Global.writeOutputMessage(y);
                                        }
                                        break;
                                    // End Signature Data member Commands

                                    case "SetSigString":
                                        try
                                        {
                                            // Key and modes are set before the string, the same
                                            // order as in the first table; no reply.
                                            Sign sign = JsonConvert.DeserializeObject<Sign>(text);
                                            sigCaptureEvent.axSigPlusObj.AutoKeyStart();
                                            sigCaptureEvent.axSigPlusObj.AutoKeyData = sign.encryptionKey;
                                            sigCaptureEvent.axSigPlusObj.AutoKeyFinish();
                                            sigCaptureEvent.axSigPlusObj.EncryptionMode = sign.encryptionMode;
                                            sigCaptureEvent.axSigPlusObj.SigCompressionMode = sign.sigCompressionMode;
                                            sigCaptureEvent.axSigPlusObj.SigString = sign.sigString;
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("SetSigString command :: Exception: " + e.Message);
                                        }
                                        break;
                                    case "GetSigString":
                                        SignResponse signStringResponse = new SignResponse();
                                        // responseType 23; the string is included only when the
                                        // tablet holds at least one point.
                                        signStringResponse.responseType = 23;

                                        try
                                        {
                                            if (sigCaptureEvent.axSigPlusObj.NumberOfTabletPoints() > 0)
                                            {
                                                signStringResponse.sigString = sigCaptureEvent.axSigPlusObj.SigString;
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("GetSigString command :: Exception: " + e.Message);
                                            signStringResponse.errorMsg = e.Message;
                                        }
                                        finally
                                        {
                                            Global.writeOutputMessage(signStringResponse);
                                        }
                                        break;
                                    case "GetSignatureImage":
                                        SignResponse imageResponse = new SignResponse();
                                        // responseType 52; with zero points the reply carries
                                        // neither image nor error.
                                        imageResponse.responseType = 52;
                                        try
                                        {
                                            if (sigCaptureEvent.axSigPlusObj.NumberOfTabletPoints() > 0)
                                            {
                                                string encodedData = Global.GetSignatureImage(sigCaptureEvent.axSigPlusObj);
                                                if (!string.IsNullOrEmpty(encodedData))
                                                {
                                                    imageResponse.imageData = encodedData;
                                                }
                                                else
                                                {
                                                    imageResponse.errorMsg = "Signature Image is empty.";
                                                }
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("GetSignatureImage command :: Exception: " + e.Message);
                                            imageResponse.errorMsg = e.Message;
                                        }
                                        finally
                                        {
                                            Global.writeOutputMessage(imageResponse);
                                        }
                                        break;
                                    case "SignComplete":
                                        try
                                        {
                                            if (capture != null)
                                            {
                                                // When a preloaded window still has its form, the
                                                // connection is closed through capture before both
                                                // references are dropped; the next pass rebuilds
                                                // them. No reply is written.
                                                if (isLoadSigCapture && sigCapture!=null)
                                                {
                                                    capture.CloseConnection();
                                                }

                                                capture = null;
                                            }

                                            if (sigCapture != null)
                                            {
                                                sigCapture = null;
                                            }

                                            isLoadSigCapture = false;
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("SignComplete command :: Exception: " + e.Message);
                                        }
                                        break;
                                    case "LoadSignatureCaptureWindow":
                                        try
                                        {
                                            // A repeated preload does nothing and sends no reply;
                                            // the break leaves the switch.
                                            if (isLoadSigCapture)
                                            {
                                                break;
                                            }

                                            // verify SigPlus product is installed

                                            if (string.IsNullOrEmpty(capture.SigPlusVersion))
                                            {
                                                isLoadSigCapture = false;
                                                logger.Debug("LoadSignatureCaptureWindow command :: " + SIGPLUS_DRIVERS_NOT_INSTALLED);
                                            }
                                            else
                                            {
                                                // As in the first table, the flag stays true even if
                                                // PrepareForSigning returns early because the mutex
                                                // is held.
                                                isLoadSigCapture = true;
                                                PrepareForSigning(gemViewTabletDisplay, text, mutex);
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Debug("LoadSignatureCaptureWindow command :: Exception: " + e.Message);
                                        }
                                        break;
                                    default:
                                        // Any name not handled by this table, including an empty
                                        // one, gets the responseType -1 reply.
                                        Global.writeOutputMessage(new UnsupportedCommandResponse
                                        {
                                            responseType = -1,
                                            errorMsg = "Unsupported command. Cannot process the request."
                                        });
                                        break;
                                        #endregion
                                }

                                // Same after-command cleanup as in the first table; when Close
                                // throws, the indicator is hidden through Invoke and the field
                                // cleared.
                                if (loadIndicator != null)
                                {
                                    try
                                    {
                                        loadIndicator.Close();
                                    }
                                    catch (Exception e)
                                    {
                                        logger.Debug("Exception: " + e.Message);
                                        loadIndicator.Invoke(new MethodInvoker(delegate
                                        {
                                            loadIndicator.Hide();
                                            loadIndicator = null;
                                        }));
                                    }
                                }
                            }
                            finally
                            {
                                // close mutex object
                                if (mutex != null)
                                {
                                    // Runs whether the case finished or threw; the next pass opens
                                    // a new handle with the same name.
                                    mutex.Close();
                                    logger.Debug("Evrinex mutex object closed");
                                }
                            }
                        }
                    }
                    #endregion
                }
            }
            catch (SerializationException e)
            {
                // Catches SerializationException that escapes a case; parse errors from Json.NET
                // are JsonException instead and land in the general catch below unless a case
                // caught them first. Either way one SignResponse with isSigned false and empty
                // data is written, and the thread ends because the whole loop sits inside this
                // try.
                logger.Debug("Exception: " + e.Message);
                Global.writeOutputMessage(new SignResponse()
                {
                    isSigned = false,
                    imageData = string.Empty,
                    rawData = string.Empty,
                    padInfo = string.Empty,
                    errorMsg = "Could not parse json string. " + e.Message
                });
            }
            catch (Exception e)
            {
                // The exception message is appended to a fixed prefix; after this reply nothing
                // more is read.
                Global.writeOutputMessage(new SignResponse()
                {
                    isSigned = false,
                    imageData = string.Empty,
                    rawData = string.Empty,
                    padInfo = string.Empty,
                    errorMsg = "The application has encountered an " + e.Message
                });
                logger.Debug("Exception: " + e.Message);
            }
        }

        /// <summary>
        /// Checks an int against the range a short can hold: 1 to 32767 when isMinValueNotZero is
        /// true, 0 to 32767 when false. E.g. (0, true) gives false, (0, false) gives true, 32767
        /// passes either way and 32768 fails either way. Callers cast to short only after a true
        /// result, so the cast never changes the value.
        /// </summary>
        private static bool ValidateInputValue(int inputValue, bool isMinValueNotZero)
        {
            logger.Debug("In ValidateInputValue() method");

            bool isValid = false;
            try
            {
                if (isMinValueNotZero)
                {
                    //validates for values greater than zero
                    if (inputValue > 0 && inputValue <= 32767)
                    {
                        isValid = true;
                    }
                }
                else
                {
                    //allows value even if it is zero
                    if (inputValue >= 0 && inputValue <= 32767)
                    {
                        isValid = true;
                    }
                }
            }
            catch (Exception e)
            {
                logger.Debug("Exception: " + e.Message);
            }

            return isValid;
        }

        /// <summary>
        /// Shows the signing form for either a preload or a real session, chosen by
        /// isLoadSigCapture. It parses the request from the raw text, gives up at once when the
        /// mutex is held elsewhere, places the form on the pen display monitor when
        /// capture.UseTabletDisplay is set, and then shows sigCapture modally, which blocks the
        /// calling loop. Only COMException is handled here; other exceptions reach the caller's
        /// catch. Needs non-null capture and sigCapture and the mutex of the current pass.
        /// </summary>
        private static void PrepareForSigning(GemViewTabletDisplay gemViewTabletDisplay, string input, Mutex mutex)
        {
            logger.Debug("In PrepareForSigning() method");

            // The request is parsed here from the text rather than taken from the caller. The
            // WaitOne(0) below returns at once; when it fails, nothing is shown and the method
            // returns after the messages below.
            Sign sign = JsonConvert.DeserializeObject<Sign>(input);
            // use the mutex to determine if another instance of this code is already running
            if (!mutex.WaitOne(0, false))
            {
                // the other instance is already running
                if (capture.UseEvrinexPad)
                {
                    // Sent whenever the mutex is held elsewhere and capture's pad flag is set, for
                    // a preload as well as for a real signing request.
                    sign.WriteOutPutMessage("Signature Pads");
                }

                //write the output only if the command is from start signing
                if (!isLoadSigCapture)
                {
                    // Only a real signing request also gets the instance error; a preload returns
                    // with at most the message above.
                    sign.WriteOutPutMessage("Evrinex SigPlusExtLite failed to start, another instance already running.");
                    logger.Debug("Signing request received from another browser. Returning with error: Another instance already running.");
                }
                return;
            }

            // Used only by the COMException handler at the end.
            SignResponse response = new SignResponse();

            // take gemview display name from here..
            if (capture.UseTabletDisplay)
            {
                #region custom window
                Process[] processes = Process.GetProcessesByName("Evrinex.SigPlusExtLite");
                // Passes every process with this executable name to the request's
                // CloseIdleScreenIfAlreadyRunning before the form is placed.
                sign.CloseIdleScreenIfAlreadyRunning(processes);

                Screen[] screens = Screen.AllScreens;
                int gemViewMonitorNumber = gemViewTabletDisplay.GemViewMonitorNumber;
                logger.Debug("Screen Number: " + gemViewMonitorNumber.ToString());
                // With a usable monitor number and more than one screen, the form's top-left moves
                // to that monitor's working area; e.g. monitor 1 with a working area starting at
                // (1920, 0) puts the form at (1920, 0).
                if (gemViewMonitorNumber >= 0 && screens.Length > 1)
                {
                    Screen currentScreen = screens[gemViewMonitorNumber];
                    sigCapture.Left = currentScreen.WorkingArea.Left;
                    sigCapture.Top = currentScreen.WorkingArea.Top;
                    logger.Debug("SigCapture Left: " + sigCapture.Left.ToString());
                    logger.Debug("SigCapture Top: " + sigCapture.Top.ToString());
                }

                // Manual start position makes the form keep the location set here instead of one
                // chosen by WinForms.
                sigCapture.StartPosition = FormStartPosition.Manual;
                sigCapture.IsTabletDisplay = capture.UseTabletDisplay;
                sigCapture.GemViewDisplayName = gemViewTabletDisplay.GemViewDisplayName;
                sigCapture.GemViewMonitorNumber = gemViewMonitorNumber;

                // Unless the request asks for a custom window, the form is centred in the
                // monitor's working area. E.g. left 1920, width 1280, form width 800: X =
                // max(1920, 1920 + 240) = 2160. A form 1400 wide gives 1920 + (-60) = 1860, and
                // Math.Max pulls X back to 1920 so the left edge stays on that monitor; Y works
                // the same with top and height.
                if (!sign.customWindow && gemViewMonitorNumber >= 0)
                {
                    //center to the screen
                    int screenLeft = Screen.AllScreens[gemViewMonitorNumber].WorkingArea.X;
                    int screenWidth = Screen.AllScreens[gemViewMonitorNumber].WorkingArea.Width;

                    int screenTop = Screen.AllScreens[gemViewMonitorNumber].WorkingArea.Y;
                    int screenHeight = Screen.AllScreens[gemViewMonitorNumber].WorkingArea.Height;

                    sigCapture.Location = new System.Drawing.Point
                    {
                        X = Math.Max(screenLeft, screenLeft + (screenWidth - sigCapture.Width) / 2),
                        Y = Math.Max(screenTop, screenTop + (screenHeight - sigCapture.Height) / 2)
                    };
                }
                #endregion
            }
            // end gemview stuff
            try
            {

                // The request and the shared capture are attached before the form is shown, so the
                // form works with the same Capture that later commands use.
                sigCapture.Sign = sign;
                sigCapture.CaptureClass = capture;

                // if the incoming command is "LoadSignatureCaptureWindow" do not pass TabletState On(1) to AxSigPlus.SetTabletState and only load the signing window.
                if (isLoadSigCapture)
                {
                    // Load path: a custom window also gets a manual start position, and the
                    // request is flagged as a preload before the dialog. sigCapture is kept
                    // afterwards, which lets a later SignatureCapture reuse it.
                    if (sign.customWindow)
                    {
                        sigCapture.StartPosition = FormStartPosition.Manual;
                    }

                    sigCapture.Sign.IsLoadSigCapture = true;
                    sigCapture.ShowDialog();
                }
                else
                {
                    // Set TabletState On(1) for signing.
                    sigCapture.Sign.IsSigCapture = true;
                    // Signing path: the form receives the load indicator, and once the dialog
                    // returns both fields are cleared, so the next message builds a fresh
                    // SigCapture and the cleanup after the switch skips the indicator.
                    sigCapture.LoadIndicator = loadIndicator;
                    sigCapture.ShowDialog();
                    sigCapture = null;
                    loadIndicator = null;
                }
            }
            catch (COMException e)
            {
                // A COM failure while setting up or showing the form is answered with the driver
                // error text; no responseType is set on this reply.
                logger.Debug("Exception: " + e.Message);
                response.errorMsg = SIGPLUS_DRIVERS_NOT_INSTALLED;

                Global.writeOutputMessage(response);
            }
        }
    }
}
