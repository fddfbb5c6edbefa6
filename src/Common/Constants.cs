namespace Evrinex.SigPlusExtLite.Common
{
    public static class Constants
    {
        /// <summary>
        /// Status of a reply whose request was carried out.
        /// </summary>
        public const int SUCCESS = 1;
    }
}
