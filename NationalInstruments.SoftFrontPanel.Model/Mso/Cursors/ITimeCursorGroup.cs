using System.Collections.Generic;

namespace NationalInstruments.SoftFrontPanel.Model
{
    public partial interface ITimeCursorGroup : ICursorGroup
    {
        ITimeCursor TimeCursor1 { get; }

        ITimeCursor TimeCursor2 { get; }

        /// <summary>Gets the time from cursor 1 to cursor 2.</summary>
        IDoubleAttribute DeltaX { get; }

        /// <summary>Gets the voltage from cursor 1 to cursor 2.</summary>
        IDoubleAttribute DeltaY { get; }

        /// <summary>Gets 1/Δt; unavailable when Δt is zero.</summary>
        IDoubleAttribute InverseDeltaX { get; }

        /// <summary>Gets the number of digital lines of each digital port terminal, in display order.</summary>
        IDictionary<CursorTerminalName, int> NumberOfLinesInPortForCursorTerminalName { get; }
    }
}
