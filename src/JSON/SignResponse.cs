/*
 * Response shape for signing results and status messages; Sign.WriteOutPutMessage fills only
 * isSigned, imageData, rawData, padInfo and errorMsg.
 */
using Newtonsoft.Json;

namespace Evrinex.SigPlusExtLite.JSON {
    public class SignResponse
    {
        public SignResponse()
        {
        }

        public bool isSigned { get; set; }

        public string imageData { get; set; }

        public string rawData { get; set; }

        public string sigString { get; set; }

        public string padInfo { get; set; }

        public string errorMsg { get; set; }

        public int responseType { get; set; }

        public int status { get; set; }

        public int result { get; set; }
    }
}
