namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The change of a signal, in percent of its span, that is an event.</summary>
    public enum MsoCaptureSignalSensitivity
    {
        Low = 20,
        Medium = 10,
        High = 5
    }
}
