namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>How a GPIO line is shown: as an input or as an output.</summary>
    public enum GpioLineState
    {
        Input,
        Output
    }
}
