namespace NationalInstruments.SoftFrontPanel.Model
{
    public enum NumericAttributeField
    {
    }
}
