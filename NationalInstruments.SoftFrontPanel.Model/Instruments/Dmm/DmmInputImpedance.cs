namespace NationalInstruments.SoftFrontPanel.Model
{
    public enum DmmInputImpedance
    {
    }
}
