namespace NationalInstruments.SoftFrontPanel.Model
{
    public enum DmmNullOffset
    {
    }
}
