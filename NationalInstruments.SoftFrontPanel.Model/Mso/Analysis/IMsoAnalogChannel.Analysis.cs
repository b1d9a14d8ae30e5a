namespace NationalInstruments.SoftFrontPanel.Model
{
    public partial interface IMsoAnalogChannel
    {
        /// <summary>Gets the measurements of the channel, computed on every acquisition.</summary>
        IAnalogMeasurements Measurements { get; }
    }
}
