namespace Evrinex.SigPlusExtLite.Common
{
    /// <summary>
    /// Response types that tell the extension which request a reply answers. The numbers written
    /// directly in Program and Signer are not repeated here.
    /// </summary>
    public static class Command
    {
        public const int CONNECTSTATUS = 1;
        public const int DEVICESTATUS = 2;
        public const int VERSIONINFO = 3;
        public const int ACTIVEXVERSIONINFO = 4;
        public const int CUSTOMSIGNINGWINDOW = 5;
        public const int CUSTOMWINDOWATTRIBUTES = 6;
        public const int SETPENDETAILS = 27;
    }
}
