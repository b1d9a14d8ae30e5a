namespace NationalInstruments.SoftFrontPanel.Model
{
    public enum TriggerType
    {
    }
}
