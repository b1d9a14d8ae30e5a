namespace NationalInstruments.SoftFrontPanel.Model
{
    public enum MsoCaptureRequiredStableTime
    {
    }
}
