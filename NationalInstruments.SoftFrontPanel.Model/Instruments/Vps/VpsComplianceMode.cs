namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>How a power supply output regulates: off, holding its voltage, or holding its current limit.</summary>
    public enum VpsComplianceMode
    {
        DisabledNoCompliance,
        ConstantVoltage,
        ConstantCurrent
    }
}
