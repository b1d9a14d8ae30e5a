/*
 * Declares a cursor group of two cross-hair cursors and the X and Y differences between them;
 * CursorGroup implements it.
 */
namespace NationalInstruments.SoftFrontPanel.Model
{
    public partial interface IManualCursorGroup : ICursorGroup
    {
        IManualCursor ManualCursor1 { get; }

        IManualCursor ManualCursor2 { get; }

        IDoubleAttribute DeltaX { get; }

        IDoubleAttribute DeltaY { get; }

        /// <summary>Gets 1/Δx; unavailable when Δx is zero.</summary>
        IDoubleAttribute InverseDeltaX { get; }
    }
}
