/*
 * Exposes two voltage cursors of a group and the group's DeltaY attribute.
 */
namespace NationalInstruments.SoftFrontPanel.Model
{
    public partial interface IVoltageCursorGroup : ICursorGroup
    {
        IVoltageCursor VoltageCursor1 { get; }

        IVoltageCursor VoltageCursor2 { get; }

        IDoubleAttribute DeltaY { get; }
    }
}
