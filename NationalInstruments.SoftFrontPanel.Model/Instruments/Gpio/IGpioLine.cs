namespace NationalInstruments.SoftFrontPanel.Model
{
    public partial interface IGpioLine
    {
        IEnumAttribute<GpioLineDirection> Direction { get; }

        /// <summary>Gets the level: set by the user on an output, read from the device on an input.</summary>
        IBooleanAttribute State { get; }
    }
}
