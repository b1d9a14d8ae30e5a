/*
 * Exposes two read-only format strings, one for a first value and one for a second.
 */
namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal interface ICursorIndicatorFormat
    {
        string FirstValueFormat { get; }
        string SecondValueFormat { get; }
    }
}
