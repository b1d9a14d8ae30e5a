namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The measurements of a digital line.</summary>
    public partial interface IDigitalMeasurements : IMsoMeasurements
    {
    }
}
