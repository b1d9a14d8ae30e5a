namespace NationalInstruments.SoftFrontPanel.Model
{
    public enum MsoDigitalSignalType
    {
    }
}
