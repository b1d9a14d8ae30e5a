namespace NationalInstruments.SoftFrontPanel.Model
{
    public enum SampleStride
    {
    }
}
