namespace NationalInstruments.SoftFrontPanel.Model
{
    public enum TriggerState
    {
    }
}
