/*
 * Builds a position message for the browser extension: when the pushCurrentTab flag is true,
 * SendGemViewPositionToExtension puts the given left and top coordinates into a
 * PushCurrentTabResponse and hands it to Global.writeOutputMessage.
 */
using System;
using System.Reflection;
using System.Diagnostics;

using log4net;
using Newtonsoft.Json;

using Evrinex.SigPlusExtLite.Common;
using Evrinex.SigPlusExtLite.Support;

namespace Evrinex.SigPlusExtLite.JSON
{
    /// <summary>
    /// Send ScreenLeft and ScreenTop position When BrowserExtension Push Current Tab.
    /// </summary>

    class PushCurrentTab
    {
        /// <summary>
        /// One logger for the class, shared by all instances.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public PushCurrentTab()
        {
        }

        public MetaData metadata { get; set; }
        public bool pushCurrentTab { get; set; }

        public void SendGemViewPositionToExtension(int gemViewLeft, int gemViewTop)
        {

            PushCurrentTabResponse pushCurrentTabResponse = new PushCurrentTabResponse();
            try
            {
                // When the flag is false nothing is written, and the caller gets no output.
                if (pushCurrentTab)
                {
                    // errorMsg holds the fixed text pushCurrentTab, not an error description.
                    pushCurrentTabResponse.errorMsg = "pushCurrentTab";
                    pushCurrentTabResponse.screenLeft = gemViewLeft;
                    pushCurrentTabResponse.screenTop = gemViewTop;
                    Global.writeOutputMessage(pushCurrentTabResponse);
                }
            }
            catch (Exception e)
            {
                // Any exception, including one from writing output, is logged at Debug level and
                // swallowed, so the caller sees no failure.
                logger.Debug("PushCurrentTab :: SendGemViewPositionToExtension :: EXCEPTION " + e.Message);
            }
        }
    }

    class PushCurrentTabResponse
    {
        public PushCurrentTabResponse()
        {
        }

        public int screenLeft { get; set; }
        public int screenTop { get; set; }
        public string errorMsg { get; set; }
    }
}
