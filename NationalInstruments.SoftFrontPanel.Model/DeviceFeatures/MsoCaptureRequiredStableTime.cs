namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>How long, in seconds, the signals must stay the same before a change is an event.</summary>
    public enum MsoCaptureRequiredStableTime
    {
        OneSecond = 1,
        FiveSeconds = 5,
        TenSeconds = 10,
        ThirtySeconds = 30
    }
}
