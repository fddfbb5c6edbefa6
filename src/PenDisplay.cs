/*
 * Detects a signature pen display and records its details. IsPenDisplayConnected asks
 * GemViewDeviceAccess whether a device is present and remote, and makes sure the shared static
 * GemView exists. It then copies that object's product name, display ID, matching monitor index
 * and bounds into instance fields exposed by read-only properties. ScreenIndex finds the monitor
 * by comparing the GemView display name with each Screen device name. GetIniFileFullPath probes
 * for a SigPlus ini file in a fixed order, and SigGetPrivateProfileInt reads integer settings from
 * such a file.
 */
using System;
using System.Reflection;
using System.Text;
using System.IO;
using System.Security;
using System.Security.Permissions;
using System.Drawing;
using EvrinexTabletCapture;
using System.Windows.Forms;

namespace Evrinex.SigPlusExtLite
{
    class PenDisplay
    {
        //String for ini file locatation for signature display
        //local, root, user, windows
        internal const String SigPlusIniFile = "SigPlus.ini";                //Local Directory
        internal const String SigPlusLocalIniFile = "\\SigPlusLocal.ini";    //Current Directory
        internal const String SigPlusRootIniFile = "\\SigPlusRoot.ini";      //Root Directory
        internal const String SigPlusFullDefaultIniFile = "\\Windows\\SigPlus.ini";  //Windows directory


        /// <summary>
        /// Shell folder id of the user profile directory, used only to find the system drive
        /// letter.
        /// </summary>
        internal const int CSIDL_PROFILE = 40;

        [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true)]
        internal static extern int GetPrivateProfileInt(String lpApplicationName, String lpKeyName, int nDefault, String lpFileName);

        [System.Runtime.InteropServices.DllImport("shell32.dll", SetLastError = true)]
        internal static extern uint SHGetFolderPathW(IntPtr Owner, int Folder, IntPtr Token, uint Flags, [System.Runtime.InteropServices.Out] System.Text.StringBuilder Path);

        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Shared by all PenDisplay instances; it stays null until one of the creating members
		/// runs.
		/// </summary>
		private static GemView _GemView = null;

        private string _gvManufacturerName = String.Empty;
        public string GemViewManufacturerName
        {
            get
            {
                return _gvManufacturerName;
            }
        }

        private string _gvUniqueID = string.Empty;
        public string GemViewUniqueID
        {
            get
            {
                return _gvUniqueID;
            }
        }


        /// <summary>
        /// Stays -1 when no monitor matches or the device has not been queried.
        /// </summary>
        private int _gvMonitorNumber = -1;
        public int GemViewMonitorNumber
        {
            get
            {
                return _gvMonitorNumber;
            }
        }

        private bool _isRemote = false;
        public bool IsRemoteEnvironment
        {
            get
            {
                return _isRemote;
            }
        }

        
        private Rectangle _gvDisplayBounds;
        public Rectangle GemViewDisplayBounds
        {
            get
            {
                return _gvDisplayBounds;
            }
        }

        /// <summary>
        /// Returns and index to the monitor with the display name attached to the current session
        /// </summary>
        public static int ScreenIndex
        {
            // Each read creates a new GemView and replaces the shared instance, then returns the
            // index of the first screen whose DeviceName equals DisplayName. For example, a
            // display name matching the second entry of AllScreens yields 1. An empty display name
            // or no match yields -1.
            get
            {
                int screenIndex = -1;

                _GemView = new GemView();

                // Find the screen object that matches the name
                // and use it for the drawing of the signature
                if (!string.IsNullOrEmpty(_GemView.DisplayName))
                {
                    Screen[] screens = Screen.AllScreens;

                    for(int i = 0 ; i < screens.Length ; i++)
                    {
                        if (_GemView.DisplayName.CompareTo(screens[i].DeviceName) == 0)
                        {
                            screenIndex = i;
                            break;
                        }
                    }
                }

                return screenIndex;
            }
        }

        /// <summary>
        /// Provides access to the GemView object
        /// </summary>
		public static GemView GemView
		{
			get
			{
				return _GemView;
			}
		}

        public PenDisplay()
        {
            LoggerWrapper.Log("PenDisplay :: PenDisplay() :: In PenDisplay", LoggerWrapper.LoggingType.DEBUG);
        }
    
        /// <summary>
        /// Returns only the device's Present flag; the remaining details are side effects. If an
        /// exception is thrown, it is logged and the fields keep whatever values they had reached.
        /// </summary>
        public bool IsPenDisplayConnected()
        {
            LoggerWrapper.Log("PenDisplay :: IsPenDisplayConnected() :: In IsPenDisplayConnected", LoggerWrapper.LoggingType.DEBUG);
            bool bRetVal = false;
            try
            {
                LoggerWrapper.Log("PenDisplay :: IsPenDisplayConnected() :: Before EvrinexTabletCapture.GemViewDeviceAccess", LoggerWrapper.LoggingType.DEBUG);
                EvrinexTabletCapture.GemViewDeviceAccess gvDevice = new EvrinexTabletCapture.GemViewDeviceAccess();
                bRetVal = gvDevice.Present;
                _isRemote = gvDevice.Remote;

                if (_GemView == null)
                {
                    LoggerWrapper.Log("PenDisplay :: IsPenDisplayConnected() :: Before calling CreateAutoContextGemView.", LoggerWrapper.LoggingType.DEBUG);
                    this.CreateAutoContextGemView();
                    LoggerWrapper.Log("PenDisplay :: IsPenDisplayConnected() :: After calling CreateAutoContextGemView.", LoggerWrapper.LoggingType.DEBUG);
                }


                LoggerWrapper.Log("PenDisplay :: IsPenDisplayConnected() ::  Before getting GemView information.", LoggerWrapper.LoggingType.DEBUG);

                _gvManufacturerName = _GemView.Product;
                if (string.IsNullOrEmpty(_gvManufacturerName))
                {
                    // Default name used when the device reports no product string.
                    _gvManufacturerName = "Penwright";
                }

                _gvUniqueID = _GemView.DisplayID;
                // ScreenIndex swaps in a new GemView, so the display bounds on the next line are
                // read from that newer instance.
                _gvMonitorNumber = ScreenIndex;
                _gvDisplayBounds = _GemView.DisplayBounds;
            }
            catch (Exception ex)
            {
                LoggerWrapper.Log("PenDisplay :: IsPenDisplayConnected() :: EXCEPTION " + ex.Message, LoggerWrapper.LoggingType.DEBUG);
            }

            LoggerWrapper.Log("PenDisplay :: IsPenDisplayConnected() :: Out IsPenDisplayConnected", LoggerWrapper.LoggingType.DEBUG);
            return bRetVal;
        }

        public static int SigGetPrivateProfileInt(String Section, String Item, int Default, String IniFileName)
        {
            // Returns Default when the section, key or file is not found.
            return PenDisplay.GetPrivateProfileInt(Section, Item, Default, IniFileName);
        }


        /// <summary>
        /// A candidate counts as found if a StreamReader can open it; the reader is closed at once
        /// and that path is returned. The search order is the root of the current drive, then the
        /// Windows folder, then the current directory, and finally the bare SigPlus.ini name. If
        /// the Windows path is null, concatenation yields \SigPlus.ini.
        /// </summary>
        internal String GetIniFileFullPath()
        {
            // We need to search for the .ini file and use it if found
            // otherwise we use the default file
            String Filespec;
            System.IO.StreamReader Reader = null;
            //	root dir

            Filespec = SigPlusRootIniFile;
            try
            {
                Reader = new System.IO.StreamReader(Filespec);
            }
            catch (Exception)
            {
                // no file found, we could log it but no reason not to keep looking
            }
            if (Reader != null)
            {
                Reader.Close();
                return Filespec;
            }
            //	windows dir

            Filespec = PenDisplay.GetWindowsFolderPath();
            // add SigPlus.ini
            Filespec = Filespec + ("\\" + PenDisplay.SigPlusIniFile);
            try
            {
                Reader = new System.IO.StreamReader(Filespec);
            }
            catch
            {
                // no file found, we could log it but no reason not to keep looking
            }

            if (Reader != null)
            {
                Reader.Close();
                return Filespec;
            }
            //	local dir (failure)

            Filespec = System.IO.Directory.GetCurrentDirectory();
            // add sigpluslocal.ini
            Filespec = Filespec + SigPlusLocalIniFile;
            try
            {
                Reader = new System.IO.StreamReader(Filespec);
            }
            catch
            {
                // no file found, we could log it but no reason not to keep looking
            }
            if (Reader != null)
            {
                Reader.Close();
                return Filespec;
            }
            return PenDisplay.SigPlusIniFile;
        }

        /// <summary>
        /// Returns null when the shell call fails.
        /// </summary>
        internal static String GetWindowsFolderPath()
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder(1024);
            String sRetVal;

            if (SHGetFolderPathW(System.IntPtr.Zero, PenDisplay.CSIDL_PROFILE, System.IntPtr.Zero, 0, builder) == 0)
            {
                // The profile folder's drive letter, e.g. C from C:\Users\name, gives C:\Windows.
                sRetVal = builder.ToString(0, 1) + ":\\Windows";
            }
            else
            {
                sRetVal = null;
            }
            return sRetVal;
        }

        /// <summary>
        /// Returns -1 if no screen matches or an exception occurs; ScreenIndex builds its own
        /// GemView regardless of the creation step here.
        /// </summary>
        public int GetTDMonitorNumber()
        {
            LoggerWrapper.Log("PenDisplay :: GetTDMonitorNumber() :: In GetTDMonitorNumber", LoggerWrapper.LoggingType.DEBUG);
            int iRetVal = -1;
            try
            {
                if (_GemView == null)
                {
                    this.CreateAutoContextGemView();
                }

                iRetVal = PenDisplay.ScreenIndex;
            }
            catch (Exception ex)
            {
                LoggerWrapper.Log("PenDisplay:: GetTDMonitorNumber() :: EXCEPTION " + ex.Message, LoggerWrapper.LoggingType.DEBUG);
            }

            LoggerWrapper.Log("PenDisplay:: GetTDMonitorNumber() :: Out GetTDMonitorNumber", LoggerWrapper.LoggingType.DEBUG);
            return iRetVal;
        }

        /// <summary>
        /// Checks to see for GemView object and creates one if not
        /// </summary>
        public bool CreateAutoContextGemView()
        {
            bool bRetVal = false;
            if (_GemView == null)
            {
                _GemView = new GemView();
                bRetVal = true;
            }

            return bRetVal;
        }

    }
}
