// Stand-in for the pen display's device library (EvrinexTabletCapture). No pen display exists on
// this machine: one of the screens plays it. The environment variable STANDIN_PENDISPLAY names
// that screen by its device name (under Xvfb with +xinerama "Display 0", "Display 1", ...);
// STANDIN_PENDISPLAY_REMOTE=1 makes the session a remote one.
using System;
using System.Linq;
using System.Windows.Forms;

namespace EvrinexTabletCapture
{
    public class GemViewDeviceAccess
    {
        /// <summary>
        /// True while the setting names a screen this session has.
        /// </summary>
        public bool Present
        {
            get { return GemView.FindScreen() != null; }
        }

        public bool Remote
        {
            get { return Environment.GetEnvironmentVariable("STANDIN_PENDISPLAY_REMOTE") == "1"; }
        }
    }

    public class GemView
    {
        private readonly Screen screen = FindScreen();

        internal static Screen FindScreen()
        {
            string name = Environment.GetEnvironmentVariable("STANDIN_PENDISPLAY");
            return Screen.AllScreens.FirstOrDefault(s => !string.IsNullOrEmpty(name) && s.DeviceName == name);
        }

        public string DisplayName
        {
            get { return screen == null ? string.Empty : screen.DeviceName; }
        }

        /// <summary>
        /// The device reports no product name of its own.
        /// </summary>
        public string Product
        {
            get { return string.Empty; }
        }

        public string DisplayID
        {
            get { return screen == null ? string.Empty : screen.DeviceName + "@" + screen.Bounds.Location; }
        }

        public System.Drawing.Rectangle DisplayBounds
        {
            get { return screen == null ? System.Drawing.Rectangle.Empty : screen.Bounds; }
        }
    }
}
