namespace NationalInstruments.SoftFrontPanel.Model
{
    public enum VoltageMode
    {
    }
}
