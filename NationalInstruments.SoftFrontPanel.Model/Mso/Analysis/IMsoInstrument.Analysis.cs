/*
 * Adds the cursor collection to the MSO instrument's interface.
 */
namespace NationalInstruments.SoftFrontPanel.Model
{
    public partial interface IMsoInstrument
    {
        ICursorCollection CursorCollection { get; }
    }
}
