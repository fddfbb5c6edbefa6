namespace Evrinex.SigPlusExtLite
{
    /// <summary>
    /// The pen display as Program and the idle screen see it: PenDisplay's detection with the
    /// display's name.
    /// </summary>
    class GemViewTabletDisplay : PenDisplay
    {
        public string GemViewDisplayName { get; private set; } = string.Empty;

        public bool IsGemViewConnected()
        {
            SigCaptureEvent.IsShown.WaitOne(10000);
            bool isConnected = IsPenDisplayConnected();
            GemViewDisplayName = isConnected && GemView != null ? GemView.DisplayName : string.Empty;
            return isConnected;
        }
    }
}
