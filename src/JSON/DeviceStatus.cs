using System;
using System.Reflection;
using log4net;

using Evrinex.SigPlusExtLite.Common;
using Evrinex.SigPlusExtLite.Support;

namespace Evrinex.SigPlusExtLite.JSON
{
    /// <summary>
    /// GetDeviceStatus request. Program writes the reply only when the request's deviceStatus is
    /// empty.
    /// </summary>
    public class DeviceStatus
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public MetaData metadata { get; set; }
        public string deviceStatus { get; set; } = string.Empty;

        public Capture Capture { get; set; }

        /// <summary>
        /// 0 no device, 1 signature pad, 2 pen display.
        /// </summary>
        public DeviceStatusResponse GetDeviceStatus()
        {
            DeviceStatusResponse response = new DeviceStatusResponse();
            response.responseType = Command.DEVICESTATUS;
            try
            {
                response.deviceStatus = Capture.GetDeviceStatus();
            }
            catch (Exception e)
            {
                logger.Debug("DeviceStatus :: GetDeviceStatus() :: EXCEPTION " + e.Message);
                response.errorMsg = e.Message;
            }
            return response;
        }

        public void SigPlusExtLiteProcessRunning(string message)
        {
            Global.writeOutputMessage(new DeviceStatusResponse
            {
                responseType = Command.DEVICESTATUS,
                errorMsg = message
            });
        }
    }

    public class DeviceStatusResponse
    {
        public int deviceStatus { get; set; }
        public int responseType { get; set; }
        public string errorMsg { get; set; }
    }
}
