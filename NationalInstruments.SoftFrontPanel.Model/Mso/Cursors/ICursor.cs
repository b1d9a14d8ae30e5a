using System.Collections.Generic;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>A cursor of the MSO graph, placed on a terminal (a channel).</summary>
    public partial interface ICursor
    {
        IEnumAttribute<CursorTerminalName> Terminal { get; }

        IEnumAttribute<CursorDomain> Domain { get; }

        /// <summary>Gets the terminals whose channels are enabled: those the cursor may be placed on.</summary>
        IEnumArrayAttribute<CursorTerminalName> EnabledTerminals { get; }

        /// <summary>Gets the voltage of the cursor (NaN when it has none).</summary>
        IDoubleAttribute Voltage { get; }

        /// <summary>Gets whether the cursor's position is shown on the thumbnail of the record.</summary>
        bool ShowInThumbnail { get; }

        void UpdateTerminal(CursorTerminalName terminal);

        void UpdateVoltage(double voltage);

        /// <summary>Puts the cursor back at its default position.</summary>
        void Reset();
    }

    /// <summary>A pair of cursors of one <see cref="CursorType"/>.</summary>
    /// <summary>The axis a cursor measures along.</summary>
    public enum CursorDomain
    {
        Time,
        Frequency,
        Voltage
    }

    public interface ICursorGroup
    {
        /// <summary>Gets whether the group applies to the current configuration.</summary>
        IBooleanAttribute Available { get; }

        IList<ICursor> Cursors { get; }
    }

    /// <summary>The cursors of the MSO: whether they are shown, and which pair is active.</summary>
    public interface ICursorCollection
    {
        IBooleanAttribute Enabled { get; }

        IEnumAttribute<CursorType> ActiveCursorType { get; }

        ICursorGroup ActiveCursorGroup { get; }

        IEnumerable<KeyValuePair<CursorType, ICursorGroup>> CursorGroupForCursorType { get; }

        ITimeCursorGroup TimeCursorGroup { get; }

        IVoltageCursorGroup VoltageCursorGroup { get; }

        IManualCursorGroup TrackCursorGroup { get; }

        IManualCursorGroup ManualCursorGroup { get; }

        ICursorGroup CursorGroupForType(CursorType type);

        /// <summary>Updates the enabled terminals and moves each cursor off a terminal that is no longer enabled.</summary>
        void ValidateCursorTerminals();
    }

    /// <summary>An attribute holding values of an enumeration.</summary>
    public interface IEnumArrayAttribute<T> : IAttribute
    {
        T[] CurrentValue { get; }
    }
}
