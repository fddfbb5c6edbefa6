using System;
using Evrinex.SigPlusExtLite.Common;

namespace Evrinex.SigPlusExtLite.JSON
{
    public class CustomSigningWindow
    {
        public MetaData metadata { get; set; }

        public bool CustomSigningWindowValidation(bool isGemView, string displayName, int monitorNumber, out string message, out int type) { throw new NotImplementedException("issue 4"); }
        public void WriteOutputMessageCustomSigningWindow(string message, int type) { throw new NotImplementedException("issue 4"); }
        public bool SaveCustomSigningWindowJSONToLocalPath(string text) { throw new NotImplementedException("issue 4"); }
        public void GetCustomSigningWindowAttributes() { throw new NotImplementedException("issue 4"); }
        public void ResetCustomWindow() { throw new NotImplementedException("issue 4"); }
    }
}
