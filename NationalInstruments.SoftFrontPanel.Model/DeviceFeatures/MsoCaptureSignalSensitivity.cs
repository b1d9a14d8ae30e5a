namespace NationalInstruments.SoftFrontPanel.Model
{
    public enum MsoCaptureSignalSensitivity
    {
    }
}
