namespace NationalInstruments.SoftFrontPanel.Model
{
    public enum MsoCaptureStatus
    {
    }
}
