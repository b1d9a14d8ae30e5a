namespace NationalInstruments.SoftFrontPanel.Model
{
    public enum MsoSampleMode
    {
    }
}
