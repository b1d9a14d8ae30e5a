namespace NationalInstruments.SoftFrontPanel.Model
{
    public enum BusType
    {
    }
}
