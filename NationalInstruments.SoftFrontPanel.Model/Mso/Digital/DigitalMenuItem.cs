namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The pages of the logic analyzer settings.</summary>
    public enum DigitalMenuItem
    {
        DigitalData,
        SoftwareBus,
        DigitalAcquisition,
        Buses,
        DigitalSettings
    }
}
