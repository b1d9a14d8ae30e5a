namespace NationalInstruments.SoftFrontPanel.Model
{
    public enum VpsComplianceMode
    {
    }
}
