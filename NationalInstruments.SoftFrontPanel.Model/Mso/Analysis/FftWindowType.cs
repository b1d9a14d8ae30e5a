namespace NationalInstruments.SoftFrontPanel.Model
{
    public enum FftWindowType
    {
    }
}
