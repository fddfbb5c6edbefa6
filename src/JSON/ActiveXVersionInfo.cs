using Evrinex.SigPlusExtLite.Common;
using Evrinex.SigPlusExtLite.Support;

namespace Evrinex.SigPlusExtLite.JSON
{
    /// <summary>
    /// GetActiveXVersionInfo request: answers like VersionInfo, with the SigPlus driver's version.
    /// </summary>
    internal class ActiveXVersionInfo
    {
        private const string SIGPLUS_DRIVERS_NOT_INSTALLED = "Evrinex SigPlusExtLite could not find SigPlus drivers installed.";

        public MetaData metadata { get; set; }

        public void GetActiveXVersionInfo(string version)
        {
            VersionInfoResponse response = new VersionInfoResponse();
            response.responseType = Command.ACTIVEXVERSIONINFO;
            if (string.IsNullOrEmpty(version))
            {
                response.errorMsg = SIGPLUS_DRIVERS_NOT_INSTALLED;
                response.status = 0;
            }
            else
            {
                response.spelVersion = version;
                response.status = Constants.SUCCESS;
            }
            Global.writeOutputMessage(response);
        }
    }
}
