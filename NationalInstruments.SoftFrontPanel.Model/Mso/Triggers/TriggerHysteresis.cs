namespace NationalInstruments.SoftFrontPanel.Model
{
    public enum TriggerHysteresis
    {
    }
}
