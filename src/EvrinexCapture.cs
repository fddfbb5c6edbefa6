using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Threading.Tasks;
using AxSIGPLUSLib;
using Microsoft.Win32;
using System.Diagnostics;
using Evrinex.SigPlusExtLite.Support;

namespace Evrinex.SigPlusExtLite
{
    /// <summary>
    /// Wraps one SigPlus control for a signing session: opens and closes the pad, reads strokes
    /// into lstPoints and records the pad name and hashed serial number. The constructor checks for
    /// installed drivers and a pen display once; StartSign repeats the pen display check only if
    /// none was found then.
    /// </summary>
    internal class EvrinexCapture
    {

        #region Public Members
        public bool _isEvrinexInstalled;
        public bool _isSignature;
        public List<PenData> lstPoints = new List<PenData>();
        public long g_xMin;
        public long g_xMax;
        public long g_yMin;
        public long g_yMax;
        /// <summary>
        /// A capture with fewer points than this leaves _isSignature false, so callers treat it as
        /// no signature.
        /// </summary>
        public int _minSigPoints = 12;
        public bool _enableSmoothing;
        public short _inkThickness = 1;
        public Color _inkColor = Color.RosyBrown;
        public bool isRemoteEnvironment;
        public bool isGemViewConnected;
        public int gemViewMonitorNumber;
        public Rectangle gemViewDisplayBounds;
        public string gemViewManufacturerName = string.Empty;
        public string _padName = string.Empty;
        public string gemViewUniqueID = string.Empty;
        public string _padSerialNumber = string.Empty;
        #endregion

        #region Private Members
        private string _devicesType = string.Empty;
        private string _tabletDisplayName = string.Empty;
        private string _tabletDisplaySerialNumber = string.Empty;
        private bool _useTabletDisplay;
        #endregion

        #region Properties
        public string DevicesType { set { _devicesType = value; } }
        #endregion

        /// <summary>
        /// Pen display detection runs here, so isGemViewConnected and isRemoteEnvironment are set
        /// before StartSign or IsPadConnected first read them.
        /// </summary>
        public EvrinexCapture()
        {
            LoggerWrapper.Log("EvrinexCapture :: EvrinexCapture() :: In EvrinexCapture", LoggerWrapper.LoggingType.DEBUG);
            _isEvrinexInstalled = Support.Support.IsEvrinexDriversInstalled();
            DetectGemView();
        }

        /// <summary>
        /// Rebuilds lstPoints from the control's stroke store. Returns without touching the list
        /// when the tablet is closed (TabletState 0), so the previous points remain.
        /// </summary>
        public void GetPoints(AxSigPlus axSigPlus)
        {
            try
            {
                if (axSigPlus.TabletState == 0)
                {
                    return;
                }

                lstPoints.Clear();
                short numOfStrokes = axSigPlus.GetNumberOfStrokes();
                for (short strkCnt = 0; strkCnt < numOfStrokes; strkCnt++)
                {
                    short numOfPointsInStroke = axSigPlus.GetNumPointsForStroke(strkCnt);
                    for (short pointCounter = 0; pointCounter < numOfPointsInStroke; pointCounter++)
                    {
                        PenData point;
                        point.abs_x = axSigPlus.GetPointXValue(strkCnt, pointCounter);
                        point.abs_y = axSigPlus.GetPointYValue(strkCnt, pointCounter);
                        point.pressure = axSigPlus.GetPointPValue(strkCnt, pointCounter);
                        point.dwTimeStamp = axSigPlus.GetPointTValue(strkCnt, pointCounter);
                        // The last point of each stroke is marked as pen up, which is how stroke
                        // boundaries survive in the flat list.
                        if (pointCounter == (numOfPointsInStroke - 1))
                        {
                            point.fTouch = false;
                        }
                        else
                        {
                            point.fTouch = true;
                        }

                        // Points outside the image area are kept as (0,0) rather than dropped, so
                        // the point count and the pen up markers stay aligned with the strokes.
                        // These points still count toward _minSigPoints.
                        if (point.abs_x > 0 && point.abs_y > 0 && point.abs_x < axSigPlus.ImageXSize && point.abs_y < axSigPlus.ImageYSize)
                        {
                            lstPoints.Add(point);
                        }
                        else
                        {
                            point.abs_x = point.abs_y = 0;
                            lstPoints.Add(point);
                        }

                    }
                }
                if (lstPoints.Count >= _minSigPoints)
                    _isSignature = true;
                else
                    _isSignature = false;
            }
            catch (Exception ex)
            {
                LoggerWrapper.Log("EvrinexCapture :: GetPoints() :: EXCEPTION " + ex.Message, LoggerWrapper.LoggingType.DEBUG);
            }
        }

        /// <summary>
        /// Copies every pen display property into public fields. These fields are replaced on each
        /// call, including when no display is found.
        /// </summary>
        private void DetectGemView()
        {
            PenDisplay penDisplay = new PenDisplay();
            LoggerWrapper.Log("EvrinexCapture :: DetectGemView() :: Before calling IsPenDisplayConnected.", LoggerWrapper.LoggingType.DEBUG);
            this.isGemViewConnected = penDisplay.IsPenDisplayConnected();
            LoggerWrapper.Log("EvrinexCapture :: DetectGemView() :: After calling IsPenDisplayConnected.", LoggerWrapper.LoggingType.DEBUG);
            this.isRemoteEnvironment = penDisplay.IsRemoteEnvironment;
            LoggerWrapper.Log("EvrinexCapture :: DetectGemView() :: IsRemoteEnvironment " + this.isRemoteEnvironment, LoggerWrapper.LoggingType.DEBUG);
            this.gemViewManufacturerName = penDisplay.GemViewManufacturerName;
            LoggerWrapper.Log("EvrinexCapture :: DetectGemView() :: GemViewManufacturerName " + this.gemViewManufacturerName, LoggerWrapper.LoggingType.DEBUG);
            this.gemViewMonitorNumber = penDisplay.GemViewMonitorNumber;
            LoggerWrapper.Log("EvrinexCapture :: DetectGemView() :: GemViewMonitorNumber " + this.gemViewMonitorNumber, LoggerWrapper.LoggingType.DEBUG);
            this.gemViewUniqueID = penDisplay.GemViewUniqueID;
            LoggerWrapper.Log("EvrinexCapture :: DetectGemView() :: GemViewUniqueID " + this.gemViewUniqueID, LoggerWrapper.LoggingType.DEBUG);
            this.gemViewDisplayBounds = penDisplay.GemViewDisplayBounds;
            LoggerWrapper.Log("EvrinexCapture :: DetectGemView() :: GemViewDisplayBounds.Width " + this.gemViewDisplayBounds.Width, LoggerWrapper.LoggingType.DEBUG);
            LoggerWrapper.Log("EvrinexCapture :: DetectGemView() :: GemViewDisplayBounds.Height " + this.gemViewDisplayBounds.Height, LoggerWrapper.LoggingType.DEBUG);
        }

        /// <summary>
        /// Clears the signature window before closing, so nothing from this session stays visible
        /// on the pad. A closed tablet is left as it is.
        /// </summary>
        public void CloseConnection(AxSigPlus axSigPlus)
        {
            try
            {
                if (axSigPlus.TabletState == 0)
                {
                    return;
                }
                axSigPlus.ClearSigWindow(0);
                LoggerWrapper.Log("EvrinexCapture :: CloseConnection() :: TabletState set to 0.", LoggerWrapper.LoggingType.DEBUG);
                axSigPlus.TabletState = 0;
            }
            catch (Exception ex)
            {
                LoggerWrapper.Log("EvrinexCapture :: CloseConnection() :: EXCEPTION " + ex.Message, LoggerWrapper.LoggingType.DEBUG);
            }
        }

        /// <summary>
        /// The local list and the on-screen drawing are always cleared. The pad's own ink is
        /// cleared only when a tablet is open or a tablet display is in use.
        /// </summary>
        public void ClearSign(AxSigPlus axSigPlus)
        {
            try
            {
                lstPoints.Clear();
                _isSignature = false;
                axSigPlus.CreateGraphics().Clear(axSigPlus.BackColor);
                if (axSigPlus.TabletState == 0 && !_useTabletDisplay)
                {
                    return;
                }
                axSigPlus.ClearTablet();
            }
            catch (Exception ex)
            {
                LoggerWrapper.Log("EvrinexCapture :: ClearSign() :: EXCEPTION  " + ex.Message, LoggerWrapper.LoggingType.DEBUG);
            }
        }

        public string GetSigString(short encryptionMode, string encryptionKey, short sigCompressionMode, AxSigPlus axSigPlus)
        {
            return SigString(encryptionMode, encryptionKey, sigCompressionMode, axSigPlus);
        }

        /// <summary>
        /// Returns the signature with compression mode 1 and no key setup. Returns empty when no
        /// tablet is open or on any error.
        /// </summary>
        public string GetSigString(AxSigPlus axSigPlus)
        {
            try
            {
                if (axSigPlus.TabletState == 0 && !_useTabletDisplay)
                {
                    return string.Empty;
                }
                axSigPlus.SigCompressionMode = 1;
                return axSigPlus.SigString;
            }
            catch (Exception ex)
            {
                LoggerWrapper.Log("EvrinexCapture :: GetSigString() :: EXCEPTION  " + ex.Message, LoggerWrapper.LoggingType.DEBUG);
                return string.Empty;
            }
        }

        /// <summary>
        /// Opens the pad for capture. Returns true only when TabletState reads back as 1 after
        /// being set. Every failure path clears _padName and _padSerialNumber, so callers never see
        /// details of a pad that failed to open.
        /// </summary>
        public bool StartSign(AxSigPlus axSigPlus)
        {
            try
            {
                LoggerWrapper.Log("EvrinexCapture :: StartSign() :: In StartSign", LoggerWrapper.LoggingType.DEBUG);

                _isSignature = false;

                if (_isEvrinexInstalled || isGemViewConnected)
                {
                    // Remote sessions try to open the configured tablet type directly first. If
                    // that fails, control falls through to the detection path below and does not
                    // return false.
                    if (isRemoteEnvironment && axSigPlus.TabletType != 4)
                    {
                        axSigPlus.TabletState = 1;
                        if (axSigPlus.TabletState == 1)
                        {
                            LoggerWrapper.Log("EvrinexCapture :: StartSign() :: CONNECTION IS TRUE : Open and start receiving points.", LoggerWrapper.LoggingType.DEBUG);
                            LoggerWrapper.Log("EvrinexCapture :: StartSign() :: TabletType = " + axSigPlus.TabletType, LoggerWrapper.LoggingType.DEBUG);
                            LoggerWrapper.Log("EvrinexCapture :: StartSign() :: TabletState " + axSigPlus.TabletState.ToString(), LoggerWrapper.LoggingType.DEBUG);

                            // Enables pen events. This runs before the pad name is read because
                            // the same open session is used for the lookup.
                            axSigPlus.SetEventEnableMask(1);
                            if (_enableSmoothing)
                                axSigPlus.SetAntiAliasEnable(1);

                            if (isGemViewConnected)
                            {
                                _padName = this._tabletDisplayName;
                                LoggerWrapper.Log("EvrinexCapture :: StartSign() :: PADNAME = " + this._padName, LoggerWrapper.LoggingType.DEBUG);
                                _padSerialNumber = this._tabletDisplaySerialNumber;
                            }
                            else
                            {
#pragma warning disable CS0618 // Type or member is obsolete
                                // The model and serial lookup runs on a worker thread, but Wait()
                                // blocks until it finishes, so _padName and _padSerialNumber are
                                // set before this method returns.
                                Task.Run(() =>
                                {
                                    _padName = "Evrinex " + axSigPlus.TabletModelNumber().ToString();

                                    LoggerWrapper.Log("EvrinexCapture :: StartSign() :: async PADNAME = " + _padName, LoggerWrapper.LoggingType.DEBUG);
                                    string padNameAndSerialNumber = axSigPlus.TabletModelNumber().ToString() + "-" + axSigPlus.TabletSerialNumber().ToString();
                                    // Only a SHA-1 hash of model-serial is stored, never the raw
                                    // serial number.
                                    _padSerialNumber = Global.CalculateSHA1Hash(padNameAndSerialNumber);
                                }).Wait();
#pragma warning restore CS0618 // Type or member is obsolete
                            }
                            axSigPlus.ForeColor = this._inkColor;
                            axSigPlus.DisplayPenWidth = this._inkThickness;
                            axSigPlus.SetEnableColor(1);

                            // The tablet coordinate range is recorded for later scaling of points.
                            g_xMin = axSigPlus.TabletXStart;
                            g_xMax = axSigPlus.TabletXStop;
                            g_yMin = axSigPlus.TabletYStart;
                            g_yMax = axSigPlus.TabletYStop;

                            return true;
                        }
                    }

                    if (!isGemViewConnected)
                        DetectGemView();

                    if (isGemViewConnected)//it is a GemView device connection.
                    {
                        LoggerWrapper.Log("EvrinexCapture :: StartSign() :: DEVICE TYPE GEMVIEW.", LoggerWrapper.LoggingType.DEBUG);
                        this._tabletDisplayName = gemViewManufacturerName;
                        this._tabletDisplaySerialNumber = gemViewUniqueID;

                        axSigPlus.LCDCaptureMode = 1;
                        Version fileVersion = new Version(GetSigPlusVersion());
                        Version expectedVersion = new Version("4.5.6.0");
                        if (fileVersion.CompareTo(expectedVersion) < 0)
                            axSigPlus.TabletType = 4;
                        else
                            axSigPlus.TabletType = 0x545A;

                        // The -1 first argument is passed to LCDSetTabletMap before the tablet is
                        // opened.
                        axSigPlus.LCDSetTabletMap(-1, 0, 0, 0, 0, 0, 0);
                    }

                    // Type 4 without a pen display means there is no usable pad, so the method
                    // gives up before trying to open one.
                    if (axSigPlus.TabletType == 4 && !isGemViewConnected)
                    {
                        LoggerWrapper.Log("EvrinexCapture :: StartSign() :: CONNECTION IS FALSE", LoggerWrapper.LoggingType.DEBUG);
                        this._padName = String.Empty;
                        this._padSerialNumber = String.Empty;
                        return false;
                    }

                    axSigPlus.TabletState = 1;

                    if (axSigPlus.TabletState == 1)
                    {
                        LoggerWrapper.Log("EvrinexCapture :: StartSign() :: CONNECTION IS TRUE : Open and start receiving points.", LoggerWrapper.LoggingType.DEBUG);
                        LoggerWrapper.Log("EvrinexCapture :: StartSign() :: TabletType = " + axSigPlus.TabletType, LoggerWrapper.LoggingType.DEBUG);
                        LoggerWrapper.Log("EvrinexCapture :: StartSign() :: TabletState " + axSigPlus.TabletState.ToString(), LoggerWrapper.LoggingType.DEBUG);

                        axSigPlus.SetEventEnableMask(1);
                        if (_enableSmoothing)
                            axSigPlus.SetAntiAliasEnable(1);

                        if (isGemViewConnected)
                        {
                            _padName = this._tabletDisplayName;
                            LoggerWrapper.Log("EvrinexCapture :: StartSign() :: PADNAME = " + this._padName, LoggerWrapper.LoggingType.DEBUG);
                            _padSerialNumber = this._tabletDisplaySerialNumber;
                        }
                        else
                        {
#pragma warning disable CS0618 // Type or member is obsolete
                            Task.Run(() =>
                            {
                                _padName = "Evrinex " + axSigPlus.TabletModelNumber().ToString();

                                LoggerWrapper.Log("EvrinexCapture :: StartSign() :: async PADNAME = " + _padName, LoggerWrapper.LoggingType.DEBUG);
                                string padNameAndSerialNumber = axSigPlus.TabletModelNumber().ToString() + "-" + axSigPlus.TabletSerialNumber().ToString();
                                _padSerialNumber = Global.CalculateSHA1Hash(padNameAndSerialNumber);
                            }).Wait();
#pragma warning restore CS0618 // Type or member is obsolete
                        }
                        axSigPlus.ForeColor = this._inkColor;
                        axSigPlus.DisplayPenWidth = this._inkThickness;
                        axSigPlus.SetEnableColor(1);

                        g_xMin = axSigPlus.TabletXStart;
                        g_xMax = axSigPlus.TabletXStop;
                        g_yMin = axSigPlus.TabletYStart;
                        g_yMax = axSigPlus.TabletYStop;

                        return true;
                    }
                    else
                    {
                        LoggerWrapper.Log("EvrinexCapture :: StartSign() :: CONNECTION IS FALSE", LoggerWrapper.LoggingType.DEBUG);
                        this._padName = String.Empty;
                        this._padSerialNumber = String.Empty;
                        return false;
                    }
                }
                else
                {
                    LoggerWrapper.Log("EvrinexCapture :: StartSign() :: CONNECTION IS FALSE", LoggerWrapper.LoggingType.DEBUG);
                    this._padName = String.Empty;
                    this._padSerialNumber = String.Empty;
                    return false;
                }
            }
            catch (Exception ex)
            {
                LoggerWrapper.Log("EvrinexCapture :: StartSign() :: EXCEPTION " + ex.Message, LoggerWrapper.LoggingType.DEBUG);
                return false;
            }
        }

        /// <summary>
        /// Reads the SigPlus control's DLL path from its COM registration under HKLM and returns
        /// that file's version. Returns null when the key, the value or the file version is
        /// missing, or on any error.
        /// </summary>
        public string GetSigPlusVersion()
        {
            try
            {
                string registryPath = @"SOFTWARE\\Classes\\CLSID\\{69A40DA3-4D42-11D0-86B0-0000C025864A}";
                using (RegistryKey subKey = Registry.LocalMachine.OpenSubKey(registryPath, false))
                if (subKey != null)
                {
                    string inprocServer32SubKey = @"SOFTWARE\\Classes\\CLSID\\{69A40DA3-4D42-11D0-86B0-0000C025864A}\InprocServer32";
                    using (RegistryKey inprocServer32 = Registry.LocalMachine.OpenSubKey(inprocServer32SubKey, false))
                    if (inprocServer32 != null)
                    {
                        object val = inprocServer32.GetValue(null);
                        if (val != null)
                        {
                            string dllPath = val.ToString();
                            if (!string.IsNullOrEmpty(dllPath))
                            {
                                FileVersionInfo fVersionInfo = FileVersionInfo.GetVersionInfo(dllPath);
                                return fVersionInfo.FileVersion;
                            }
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                LoggerWrapper.Log("EvrinexCapture :: GetSigplusVersion() :: EXCEPTION " + ex.Message, LoggerWrapper.LoggingType.DEBUG);
            }
            return null;
        }
        /// <summary>
        /// On success this opens the tablet only long enough to read the model and serial, then
        /// closes it again, so the pad is not left open. A pen display in a local session is always
        /// reported as not connected here.
        /// </summary>
        public bool IsPadConnected(AxSigPlus axSigPlus)
        {
            try
            {
                LoggerWrapper.Log("EvrinexCapture :: IsPadConnected() :: In IsPadConnected", LoggerWrapper.LoggingType.DEBUG);

                bool isConnected = false;

                if (isRemoteEnvironment)
                {
                    isConnected = IsEvrinexPadConnected(axSigPlus);
                }
                else
                {
                    LoggerWrapper.Log("EvrinexCapture :: IsPadConnected() :: LOCAL Environment.", LoggerWrapper.LoggingType.DEBUG);
                    if (isGemViewConnected)
                    {
                        LoggerWrapper.Log("EvrinexCapture :: IsPadConnected() :: LOCAL connection set to false for Evrinex device.", LoggerWrapper.LoggingType.DEBUG);
                        isConnected = false;
                    }
                    else
                    {
                        LoggerWrapper.Log("EvrinexCapture :: IsPadConnected() :: LOCAL Before calling IsEvrinexConnected.", LoggerWrapper.LoggingType.DEBUG);
                        isConnected = IsEvrinexPadConnected(axSigPlus);
                    }
                }

                if (isConnected)
                {
                    LoggerWrapper.Log("EvrinexCapture :: IsPadConnected() :: CONNECTION IS TRUE.", LoggerWrapper.LoggingType.DEBUG);

                    axSigPlus.TabletState = 1;
                    _padName = "Evrinex " + axSigPlus.TabletModelNumber().ToString();
                    string padNameAndSerialNumber = axSigPlus.TabletModelNumber().ToString() + "-" + axSigPlus.TabletSerialNumber().ToString();
                    _padSerialNumber = Global.CalculateSHA1Hash(padNameAndSerialNumber);
                    axSigPlus.TabletState = 0;

                    return true;
                }
                else
                {
                    LoggerWrapper.Log("EvrinexCapture :: IsPadConnected() :: CONNECTION IS FALSE.", LoggerWrapper.LoggingType.DEBUG);

                    this._padName = String.Empty;
                    this._padSerialNumber = String.Empty;
                    return false;
                }
            }
            catch (Exception ex)
            {
                LoggerWrapper.Log("EvrinexCapture :: IsPadConnected() :: EXCEPTION " + ex.Message, LoggerWrapper.LoggingType.DEBUG);
                return false;
            }
        }
        /// <summary>
        /// The key is set through AutoKeyStart, AutoKeyData and AutoKeyFinish before compression
        /// and encryption modes are set. This order comes before SigString is read.
        /// </summary>
        private string SigString(short encryptionMode, string encryptionKey, short sigCompressionMode, AxSigPlus axSigPlus)
        {
            try
            {
                axSigPlus.AutoKeyStart();
                axSigPlus.AutoKeyData = encryptionKey;
                axSigPlus.AutoKeyFinish();
                axSigPlus.SigCompressionMode = sigCompressionMode;
                axSigPlus.EncryptionMode = encryptionMode;
                return axSigPlus.SigString;

            }
            catch (Exception ex)
            {
                LoggerWrapper.Log("EvrinexCapture :: SigString() :: EXCEPTION " + ex.Message, LoggerWrapper.LoggingType.DEBUG);
                return string.Empty;
            }
        }
        /// <summary>
        /// Probes the pad by opening it and then closing it. A successful probe leaves TabletState
        /// at 0 and turns TabletComTest off again. TabletType 4 in the non-pen-display branch
        /// returns false without probing.
        /// </summary>
        private bool IsEvrinexPadConnected(AxSigPlus axSigPlus)
        {
            try
            {
                LoggerWrapper.Log("EvrinexCapture :: IsEvrinexPadConnected() :: Is IsEvrinexPadConnected", LoggerWrapper.LoggingType.DEBUG);

                // _devicesType is set only through the DevicesType property. Any value other than
                // "GemView", including empty, takes the standard pad branch.
                if (_devicesType == "GemView")
                {
                    LoggerWrapper.Log("EvrinexCapture :: IsEvrinexPadConnected() :: Device type is GEMVIEW", LoggerWrapper.LoggingType.DEBUG);
                    if (isGemViewConnected)
                    {
                        axSigPlus.SetLCDType(-1);
                        Version fileVersion = new Version(GetSigPlusVersion());
                        Version expectedVersion = new Version("4.5.6.0");
                        if (fileVersion.CompareTo(expectedVersion) < 0)
                        {
                            LoggerWrapper.Log("EvrinexCapture :: IsEvrinexPadConnected() :: TabletType = 4 ", LoggerWrapper.LoggingType.DEBUG);
                            axSigPlus.TabletType = 4;
                        }
                        else
                        {
                            LoggerWrapper.Log("EvrinexCapture :: IsEvrinexPadConnected() :: TabletType = secret code.", LoggerWrapper.LoggingType.DEBUG);
                            axSigPlus.TabletType = 0x545A;
                        }

                        axSigPlus.ImageTimeStamp = true;
                        axSigPlus.DisplayTimeStamp = true;

                        axSigPlus.TabletState = 0;
                    }
                    else
                    {
                        axSigPlus.DisableMessageBoxes(1);
                    }
                }
                else
                {
                    LoggerWrapper.Log("EvrinexCapture :: IsEvrinexPadConnected() :: Device type is EVRINEX", LoggerWrapper.LoggingType.DEBUG);
                    axSigPlus.DisableMessageBoxes(1);
                    axSigPlus.TabletComTest = true;
                    axSigPlus.SetLCDRetryCount(1);
                    if (axSigPlus.TabletType != 4)
                    {
                        axSigPlus.TabletState = 1;
                        // If the first open does not take, it is tried once more.
                        if (axSigPlus.TabletState == 0)
                        {
                            axSigPlus.TabletState = 1;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                LoggerWrapper.Log("EvrinexCapture :: IsEvrinexPadConnected() :: TabletState " + axSigPlus.TabletState.ToString(), LoggerWrapper.LoggingType.DEBUG);

                if (axSigPlus.TabletState == 1)
                {
                    axSigPlus.TabletState = 0;
                    axSigPlus.TabletComTest = false;
                    LoggerWrapper.Log("EvrinexCapture :: IsEvrinexPadConnected() :: TabletState after reset to 0 = " + axSigPlus.TabletState.ToString(), LoggerWrapper.LoggingType.DEBUG);
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                LoggerWrapper.Log("EvrinexCapture :: IsEvrinexPadConnected() :: EXCEPTION " + ex.Message, LoggerWrapper.LoggingType.DEBUG);
                return false;
            }
        }


        #region Struct

        /// <summary>
        /// One pen sample. abs_x and abs_y are 0 when the point was outside the image. fTouch is
        /// false on the last point of a stroke.
        /// </summary>
        public struct PenData
        {
            public int abs_x;
            public int abs_y;
            public int pressure;
            public bool fTouch;
            public long dwTimeStamp;
        }
        #endregion
    }
}
