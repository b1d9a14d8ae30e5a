/*
 * Declares an enumeration of two cursor indices, valued 0 and 1, plus an internal cursor pan-type
 * enumeration.
 */
namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    public enum CursorNumber
    {
        cursor1 = 0,
        cursor2 = 1
    }

    internal enum CursorPanType
    {
        None,
        Center,
        HorizontalLine,
        VerticallLine
    }
}
