namespace NationalInstruments.SoftFrontPanel.Model
{
    public enum TriggerEdge
    {
    }
}
