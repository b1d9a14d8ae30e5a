/*
 * Sets whether a GPIO line drives its level or reads it.
 */
namespace NationalInstruments.SoftFrontPanel.Model
{
    public enum GpioLineDirection
    {
        Input,
        Output
    }
}
