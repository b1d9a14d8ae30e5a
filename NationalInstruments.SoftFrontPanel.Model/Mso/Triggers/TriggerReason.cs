namespace NationalInstruments.SoftFrontPanel.Model
{
    public enum TriggerReason
    {
    }
}
