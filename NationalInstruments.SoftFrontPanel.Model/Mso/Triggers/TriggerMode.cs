namespace NationalInstruments.SoftFrontPanel.Model
{
    public enum TriggerMode
    {
    }
}
