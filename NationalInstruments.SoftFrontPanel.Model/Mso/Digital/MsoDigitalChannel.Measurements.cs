namespace NationalInstruments.SoftFrontPanel.Model
{
    public partial interface IMsoDigitalChannel
    {
        /// <summary>Gets the timing measurements of the line, computed on every acquisition.</summary>
        IDigitalMeasurements Measurements { get; }

        /// <summary>Gets whether the line has measurements: it does while it is enabled.</summary>
        IBooleanAttribute HasMeasurements { get; }
    }

    internal sealed partial class MsoDigitalChannel
    {
        public DigitalMeasurements Measurements { get; }

        IDigitalMeasurements IMsoDigitalChannel.Measurements => Measurements;

        /// <summary>
        /// Measurements exist exactly while the line is enabled, so Enabled itself serves as the
        /// flag.
        /// </summary>
        IBooleanAttribute IMsoDigitalChannel.HasMeasurements => Enabled;
    }
}
