namespace NationalInstruments.SoftFrontPanel.Model
{
    public enum FGenWaveformType
    {
    }
}
