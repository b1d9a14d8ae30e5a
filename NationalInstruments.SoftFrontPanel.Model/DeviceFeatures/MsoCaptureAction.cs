namespace NationalInstruments.SoftFrontPanel.Model
{
    public enum MsoCaptureAction
    {
    }
}
