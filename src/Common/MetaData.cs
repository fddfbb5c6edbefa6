namespace Evrinex.SigPlusExtLite.Common
{
    /// <summary>
    /// The metadata part of every request: the command name that Program dispatches on and the
    /// version of the extension that sent it.
    /// </summary>
    public class MetaData
    {
        public string command { get; set; }
        public string version { get; set; }
    }
}
