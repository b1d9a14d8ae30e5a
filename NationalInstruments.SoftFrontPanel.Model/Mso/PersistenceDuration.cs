namespace NationalInstruments.SoftFrontPanel.Model
{
    public enum PersistenceDuration
    {
    }
}
