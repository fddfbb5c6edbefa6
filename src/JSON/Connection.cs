/*
 * Implements the process-instance check behind the connection handshake and defines the
 * JSON-shaped classes that the program sends and receives. The Connection methods look for other
 * processes named "Evrinex.SigPlusExtLite" in the current session, and may terminate this process
 * when too many are found. Each outcome is reported through Global.writeOutputMessage as a
 * response object with responseType, status and errorMsg. The other classes are mostly property
 * bags with that same envelope. PenData pushes ink settings onto a Capture, and VersionInfo
 * reports the assembly version; both always write their response from a finally block.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.Linq;
using System.Timers;
using System.Windows.Forms;
using Evrinex.SigPlusExtLite.Support;
using Evrinex.SigPlusExtLite.JSON;
using System.Drawing;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using System.ComponentModel.Design;
using System.Security.AccessControl;
using AxSIGPLUSLib;
using Svg;
using System.Drawing.Imaging;
using Evrinex.SigPlusExtLite.Common;

namespace Evrinex.SigPlusExtLite.JSON
{
    /// <summary>
    /// Stateless helper whose two public entry points differ only in the threshold passed to
    /// KillCurrentProcess and in how they report the result.
    /// </summary>
    public static class Connection
    {
        /// <summary>
        /// Sent as errorMsg with status -1 when the connection check finds more than one matching
        /// process in this session.
        /// </summary>
        private const String INSTANCE_ALREADY_RUNNING = "Evrinex SigPlusExtLite failed to start, another instance already running.";
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        
        /// <summary>
        /// Answers a CONNECTSTATUS request. A count of one same-session process (normally this one)
        /// passes the check and yields SUCCESS; a thrown exception yields status 0 with its
        /// message.
        /// </summary>
        public static void SendConnectionStatusToExtension()
        {
            
            ConnectionResponse response = new ConnectionResponse()
            {
                responseType = Command.CONNECTSTATUS
            };

            try
            {
                // Threshold 1: two matching processes in this session give 2 > 1, so this process
                // reports -1 and kills itself; one matching process gives 1 > 1 false, so nothing
                // happens.
                KillCurrentProcess(1);
                response.status = Constants.SUCCESS;
            }
            catch (Exception e)
            {
                // Status 0 marks an exception here, which keeps it apart from the -1 written for a
                // duplicate instance.
                response.status = 0;
                response.errorMsg = e.Message;
                logger.Debug("Connection :: SendConnectionStatusToExtension() :: EXCEPTION " + e.Message);
            }
            finally
            {
                // The response is written on both the success path and the exception path.
                Global.writeOutputMessage(response);
            }
        }


        /// <summary>
        /// Uses threshold 0, so any same-session match leads to the kill. Because processNumber is
        /// below 1, no status message is sent first, and exceptions are only logged.
        /// </summary>
        public static void DisconnectNMH()
        {
            try
            {
                logger.Debug($"Connection :: DisconnectNMH() :: KillCurrentProcess ");
                KillCurrentProcess(0);                
            }
            catch (Exception e)
            {
                logger.Debug("Connection :: DisconnectNMH() :: EXCEPTION " + e.Message);
            }
            
        }
        /// <summary>
        /// processNumber is a threshold count, not a process ID. The current process is killed when
        /// the number of same-session processes with the fixed name exceeds it; the other matching
        /// processes are left running.
        /// </summary>
        private static void KillCurrentProcess(int processNumber)
        {
            Process currentProcess = Process.GetCurrentProcess();
            Process[] processes = Process.GetProcessesByName("Evrinex.SigPlusExtLite");
            logger.Debug("Connection :: KillCurrentProcess() :: Number of processes running for SigPlusExtLite " + processes.Count().ToString());
            // Filtering by SessionId ignores copies running in other Windows sessions, such as
            // other logged-in users, so only duplicates in this session count.
            Process[] matchingProcesses = Array.FindAll(processes, proc => proc.SessionId == currentProcess.SessionId);
            // With threshold 0, a single match triggers the kill; with threshold 1, at least two
            // matches are needed.
            if (matchingProcesses.Count() > processNumber)
            {
                logger.Debug("Connection :: KillCurrentProcess() :: Number of processes running for SigPlusExtLite with matching session id: " + matchingProcesses.Count().ToString());
                logger.Debug("Connection :: KillCurrentProcess() :: Current Process Session ID " + currentProcess.SessionId.ToString()+ " ID "+ currentProcess.Id.ToString());
                // Only the connection-check path (threshold 1) sends the duplicate-instance
                // message, and it does so before the kill.
                if(processNumber >= 1)
                {
                    Global.writeOutputMessage(new ConnectionResponse()
                    {
                        responseType = Command.CONNECTSTATUS,
                        status = -1,
                        errorMsg = INSTANCE_ALREADY_RUNNING
                    });
                }
                logger.Debug("Connection :: KillCurrentProcess() :: Kill Process " + currentProcess.Id.ToString());
                // Terminates this process itself, not the earlier instances found above.
                currentProcess.Kill();
            }
        }
    }

    /// <summary>
    /// Envelope used for CONNECTSTATUS replies; status is Constants.SUCCESS, 0 for an exception, or
    /// -1 for a duplicate instance.
    /// </summary>
    public class ConnectionResponse
    {
        public int status { get; set; }
        public int responseType { get; set; }
        public String errorMsg { get; set; }
    }

    /// <summary>
    /// Carries LCD tablet settings together with the usual responseType/status/errorMsg envelope,
    /// plus a string result.
    /// </summary>
    public class LCDTablet
    {
        public int justifyMode { get; set; }
        public int justifyX { get; set; }
        public int justifyY { get; set; }
        public short inside { get; set; }
        public short width { get; set; }
        public short height { get; set; }
        public int captureMode { get; set; }
        public short pixelDepth { get; set; }
        public int responseType { get; set; }
        public String errorMsg { get; set; }
        public int status { get; set; }
        public String result { get; set; }
    }
    public class TabletModelNumber
    {
        public int tabletModelNumber { get; set; }
        public int responseType { get; set; }
        public String errorMsg { get; set; }
        public int status { get; set; }
    }
    public class TabletSerialNumber
    {
        public int tabletSerialNumber { get; set; }
        public int responseType { get; set; }
        public String errorMsg { get; set; }
        public int status { get; set; }
    }
    public class TabletState
    {
        /// <summary>
        /// TabletState has no status property, unlike most other response classes here.
        /// </summary>
        public short tabletState { get; set; }
        public int responseType { get; set; }
        public String errorMsg { get; set; }
    }
    public class TabletType
    {
        public short tabletType { get; set; }
        public int status { get; set; }
        public int responseType { get; set; }
        public String errorMsg { get; set; }
    }
    public class TabletComPort
    {
        public short port { get; set; }
        public int status { get; set; }
        public int responseType { get; set; }
        public String errorMsg { get; set; }
    }
    public class LCDSize
    {
        public int lcdSize { get; set; }
        public int tabletLogicalXSize { get; set; }
        public int tabletLogicalYSize { get; set; }
        public int responseType { get; set; }
        public String errorMsg { get; set; }
        public int status { get; set; }
    }
    public class LCDWriteImage
    {
        public short destination { get; set; }
        public short mode { get; set; }
        public short xPos { get; set; }
        public short yPos { get; set; }
        public short width { get; set; }
        public short height { get; set; }
        public short format { get; set; }
        public String url { get; set; }
        public int responseType { get; set; }
        public String errorMsg { get; set; }
        public int status { get; set; }
    }
    /// <summary>
    /// LCDWriteString has no responseType, status or errorMsg, so it describes input data rather
    /// than a reply.
    /// </summary>
    public class LCDWriteString
    {
        public short destination { get; set; }
        public short mode { get; set; }
        public short xPos { get; set; }
        public short yPos { get; set; }
        public String text { get; set; }
    }
    /// <summary>
    /// LCDFont also carries no response envelope.
    /// </summary>
    public class LCDFont
    {
        public int height { get; set; }
        public int weight { get; set; }
        public short italic { get; set; }
        public short underline { get; set; }
        public short pitchAndFamily { get; set; }
        public String faceName { get; set; }
    }
    public class LCDSignatureWindow
    {
        public short coord { get; set; }
        public short mode { get; set; }
        public short xPos { get; set; }
        public short yPos { get; set; }
        public short width { get; set; }
        public short height { get; set; }
        public int tabletXStart { get; set; }
        public int tabletYStart { get; set; }
        public int tabletXStop { get; set; }
        public int tabletYStop { get; set; }
        public int responseType { get; set; }
        public String errorMsg { get; set; }
        public int status { get; set; }
    }
    public class LCDCompression
    {
        public short lcdCompMode { get; set; }
        public short lcdZCompMode { get; set; }
        public short lcdCompFast { get; set; }
        public short lcdCompSlow { get; set; }
        /// <summary>
        /// result here is a bool, while LCDTablet's result is a string.
        /// </summary>
        public bool result { get; set; }
    }
    public class KeyPadAddHotSpot
    {
        public short keyCode { get; set; }
        public short coord { get; set; }
        public short xPos { get; set; }
        public short yPos { get; set; }
        public short width { get; set; }
        public short height { get; set; }
        public int responseType { get; set; }
        public String errorMsg { get; set; }
        public int status { get; set; }
    }
    public class KeyPadQueryHotSpot
    {
        public short keyCode { get; set; }
        public short queryHotSpot { get; set; }
        public int responseType { get; set; }
        public String errorMsg { get; set; }
    }
    public class NumberOfTotalPoints
    {
        public int totalPoints { get; set; }

        public int responseType { get; set; }

        public string errorMsg { get; set; }
    }
    /// <summary>
    /// Input shape identifying a stroke and point, with no envelope; the matching output fields are
    /// in NumberOfStrokesResponse.
    /// </summary>
    public class NumberOfStrokes
    {
        public short strokeNo { get; set; }

        public short strokeId { get; set; }

        public short pointId { get; set; }
    }

    public class NumberOfStrokesResponse
    {
        public int numberOfStrokes { get; set; }

        public int numberOfPointsInStroke { get; set; }

        public int pointXValue { get; set; }

        public int pointYValue { get; set; }

        public int responseType { get; set; }

        public string errorMsg { get; set; }
    }

    /// <summary>
    /// Receives pen settings and applies them to the Capture control through SetPenDetails. capture
    /// must be assigned first; a null capture throws a NullReferenceException inside the try block,
    /// which is reported as status -1.
    /// </summary>
    public class PenData
    {
        public Evrinex.SigPlusExtLite.Support.Capture capture;
        /// <summary>
        /// The public field and this property read and write the same storage, so either can be
        /// used to set the capture target.
        /// </summary>
        public Evrinex.SigPlusExtLite.Support.Capture Capture { get { return capture; } set { capture = value; } }

        public int thickness { get; set; }

        public string colorCode { get; set; }

        public int imagePenWidth { get; set; }

        public int displayPenWidth { get; set; }

        public string errorMsg { get; set; }

        /// <summary>
        /// A single response object is kept per PenData instance and written on every SetPenDetails
        /// call.
        /// </summary>
        private PenDataResponse penDataResponse = new PenDataResponse();
        public void SetPenDetails()
        {
            penDataResponse.responseType = Command.SETPENDETAILS;
            try
            {
                // InkThickness takes a short, so the int thickness is narrowed by the cast.
                capture.InkThickness = (short)thickness;
                // FromHtml accepts forms such as "#FF0000" or a named color like "Red". A string
                // it cannot parse throws, and the catch block turns that into status -1 with the
                // exception message.
                capture.InkColor = ColorTranslator.FromHtml(colorCode);
                penDataResponse.status = Constants.SUCCESS;
            }
            catch (Exception ex)
            {
                penDataResponse.status = -1;
                penDataResponse.errorMsg = ex.Message;
            }
            finally { Global.writeOutputMessage(penDataResponse); }
        }
    }

    public class PenDataResponse
    {
        public int status { get; set; }
        public int responseType { get; set; }
        public String errorMsg { get; set; }
    }

    public class SigCaptureEventResponse
    {
        public int responseType { get; set; }
        public String errorMsg { get; set; }

    }

    /// <summary>
    /// Groups the nested appearance settings for the signing window, its signing area and the
    /// container and buttons for its icons.
    /// </summary>
    public class SigningWindowProperties
    {
        public SigningWindow signingWindow { get; set; }
        public SigningArea signingArea { get; set; }
        public SigningWindowIconButtonsContainer signingWindowIconButtonsContainer { get; set; }
        public SigningWindowIconButtons signingWindowIconButtons { get; set; }
    }
    public class SigningWindow
    {
        public String backColor { get; set; }
        public WindowSize size { get; set; }
        public Location location { get; set; }
        public int windowState { get; set; }
        public int formBorderStyle { get; set; }
        public String windowTitle { get; set; }
    }
    public class WindowSize
    {
        /// <summary>
        /// Nullable so that a size left out of the JSON can be told apart from an explicit 0.
        /// </summary>
        public Nullable<int> width { get; set; }
        public Nullable<int> height { get; set; }
    }
    public class Location
    {
        public Nullable<int> x { get; set; }
        public Nullable<int> y { get; set; }
    }
    /// <summary>
    /// Carries both an overall value and per-side values, each of which may be absent.
    /// </summary>
    public class PaddingOrMargin
    {
        public Nullable<int> all { get; set; }
        public Nullable<int> left { get; set; }
        public Nullable<int> top { get; set; }
        public Nullable<int> right { get; set; }
        public Nullable<int> bottom { get; set; }
    }
    public class IconBackColorAndImage
    {
        public String backColor { get; set; }
        public string image { get; set; }
    }
    public class SigningArea
    {
        public String backColor { get; set; }
        public WindowSize size { get; set; }
        public Location location { get; set; }
        public int dock { get; set; }
    }
    public class SigningWindowIconButtonsContainer
    {
        public String backColor { get; set; }
        public Nullable<int> size { get; set; }
        public PaddingOrMargin padding { get; set; }
        public int dock { get; set; }
    }
    public class SigningWindowIconButtons
    {
        public String backColor { get; set; }
        public Nullable<int> size { get; set; }
        public PaddingOrMargin margin { get; set; }
        public IconBackColorAndImage iconOK { get; set; }
        public IconBackColorAndImage iconCancel { get; set; }
        public IconBackColorAndImage iconClear { get; set; }
    }

    /// <summary>
    /// Reply for a command that is not supported; it carries only a type and a message, with no
    /// status.
    /// </summary>
    public class UnsupportedCommandResponse
    {
        public int responseType { get; set; }
        public String errorMsg { get; set; }
    }

    /// <summary>
    /// Answers a VERSIONINFO request with the version of the executing assembly. On success status
    /// is Constants.SUCCESS; if reading the version throws, status is 0 with the exception message.
    /// </summary>
    internal class VersionInfo
    {
        public MetaData metadata { get; set; }
        public void GetAssemblyVersionInfo()
        {
            VersionInfoResponse response = new VersionInfoResponse();
            response.responseType = Command.VERSIONINFO;
            try
            {
                response.spelVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                response.status = Constants.SUCCESS;
            }
            catch (Exception ex)
            {
                response.errorMsg = ex.Message;
                response.status = 0;
            }
            finally { Global.writeOutputMessage(response); }
        }
    }

    /// <summary>
    /// spelVersion stays null when the version lookup failed.
    /// </summary>
    public class VersionInfoResponse
    {
        public String spelVersion { get; set; }
        public int responseType { get; set; }
        public String errorMsg { get; set; }
        public int status { get; set; }
    }
}
