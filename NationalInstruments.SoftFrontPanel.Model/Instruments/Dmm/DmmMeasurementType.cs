namespace NationalInstruments.SoftFrontPanel.Model
{
    public enum DmmMeasurementType
    {
    }
}
