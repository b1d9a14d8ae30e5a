namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>What a signal of the logic analyzer is.</summary>
    public enum MsoDigitalSignalType
    {
        DigitalChannel,
        SoftwareBus
    }
}
