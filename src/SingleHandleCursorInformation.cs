/*
 * Abstract base for cursors moved by exactly one handle. It passes that handle to
 * CursorInformation as a one-element array and also keeps it in Handle. Subclasses can then read
 * the handle directly and use CursorIsOffScreen to check whether it lies outside the visible
 * graph.
 */
using System.Collections.Generic;
using System.Windows;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// A cursor moved by one handle.
    /// </summary>
    internal abstract class SingleHandleCursorInformation : CursorInformation
    {
        /// <summary>
        /// Every argument but handle goes to the base unchanged; handle is wrapped in a new array
        /// of one, which the base receives as its handle list.
        /// </summary>
        protected SingleHandleCursorInformation(MsoInstrumentView view, IMsoInstrument instrument,
            CursorIndicator indicator, Handle handle, GraphPositionRenderer graphCursor,
            FrameworkElement offscreenIndicatorLeft, FrameworkElement offscreenIndicatorRight,
            FrameworkElement offscreenIndicatorBottom, FrameworkElement offscreenIndicatorTop,
            ICursor modelCursor, IDictionary<CursorTerminalName, IMsoAnalogChannel> channelForTerminalName,
            IDivisionInformation divisionInformation)
            : base(view, instrument, indicator, graphCursor, offscreenIndicatorLeft, offscreenIndicatorRight,
                offscreenIndicatorBottom, offscreenIndicatorTop, modelCursor, channelForTerminalName,
                new[] { handle }, divisionInformation)
        {
            // This runs after the base constructor, so Handle is still null while the base
            // constructor executes.
            Handle = handle;
        }

        /// <summary>Gets the handle that moves the cursor.</summary>
        protected Handle Handle { get; private set; }

        /// <summary>Gets whether the cursor lies outside the visible part of the graph.</summary>
        protected bool CursorIsOffScreen => Handle.OffScreen != HandleOffScreenVisibility.OnScreen;
    }
}
