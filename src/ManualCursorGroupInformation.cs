/*
 * Assembles the manual cursor pair for an MsoInstrumentView. It takes the instrument's manual
 * cursor group and builds one ManualCursorInformation per cursor, each with its own handles, graph
 * marker, position thumbnail and four off-screen indicators. Both cursors share the terminal-name
 * map, the plot map and the division information. The class also owns three group-level readouts
 * (delta X, delta Y and inverse delta X), which it adds to the view's indicator list and refreshes
 * from the group model.
 */
using System.Collections.Generic;

using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal sealed class ManualCursorGroupInformation : CursorGroupInformation
    {
        private readonly CursorInformation cursorInformation1;
        private readonly CursorInformation cursorInformation2;
        private readonly IManualCursorGroup manualCursorGroup;
        private readonly CursorIndicator inverseDeltaIndicator;
        private readonly CursorIndicator deltaXIndicator;
        private readonly CursorIndicator deltaYIndicator;

        internal ManualCursorGroupInformation(
            MsoInstrumentView view,
            IMsoInstrument instrument,
            CursorIndicator manualCursorIndicator1,
            CursorIndicator manualCursorIndicator2,
            CursorIndicator deltaXIndicator,
            CursorIndicator deltaYIndicator,
            CursorIndicator inverseDeltaIndicator,
            IDictionary<IChannel, IPlotInformation> plotForChannel,
            IDivisionInformation divisionInformation)
            : base(view, instrument)
        {
            // The group is fetched once here; both cursors and the three readouts read from this
            // same object.
            manualCursorGroup = Instrument.CursorCollection.ManualCursorGroup;

            this.inverseDeltaIndicator = inverseDeltaIndicator;
            this.deltaXIndicator = deltaXIndicator;
            this.deltaYIndicator = deltaYIndicator;

            // The X handle is passed as the horizontal handle and the Y handle as the vertical
            // one. The off-screen indicators go in left, right, below, above order, matching the
            // constructor's left, right, bottom, top parameters.
            cursorInformation1 = new ManualCursorInformation(view, instrument, manualCursorIndicator1, View.ManualCursorX1Handle, View.ManualCursorY1Handle, manualCursorGroup.ManualCursor1, View.ManualCursor1, view.Cursor1Position, ChannelForTerminalNameDictionary, plotForChannel, divisionInformation, view.TimeCursor1HandleLeftOffScreenIndicator, view.TimeCursor1HandleRightOffScreenIndicator, view.VoltageCursor1BelowScreenIndicator, view.VoltageCursor1AboveScreenIndicator);
            cursorInformation2 = new ManualCursorInformation(view, instrument, manualCursorIndicator2, View.ManualCursorX2Handle, View.ManualCursorY2Handle, manualCursorGroup.ManualCursor2, View.ManualCursor2, view.Cursor2Position, ChannelForTerminalNameDictionary, plotForChannel, divisionInformation, view.TimeCursor2HandleLeftOffScreenIndicator, view.TimeCursor2HandleRightOffScreenIndicator, view.VoltageCursor2BelowScreenIndicator, view.VoltageCursor2AboveScreenIndicator);
        }

        public override CursorInformation CursorInformation1
        {
            get { return cursorInformation1; }
        }

        public override CursorInformation CursorInformation2
        {
            get { return cursorInformation2; }
        }

        protected override void UpdateCursorSpecificGroupIndicators()
        {
            // Each delta readout shows only one value, so its second slot is cleared.
            deltaXIndicator.UpdateFirstValueAndClearSecondValue(manualCursorGroup.DeltaX);
            deltaYIndicator.UpdateFirstValueAndClearSecondValue(manualCursorGroup.DeltaY);
            inverseDeltaIndicator.UpdateFirstValueAndClearSecondValue(manualCursorGroup.InverseDeltaX);
        }

        protected override void AddCursorGroupSpecificIndicators()
        {
            // Display order is delta X, inverse delta X, then delta Y, which differs from the
            // field order.
            View.cursorIndicatorItemsControl.Items.Add(deltaXIndicator);
            View.cursorIndicatorItemsControl.Items.Add(inverseDeltaIndicator);
            View.cursorIndicatorItemsControl.Items.Add(deltaYIndicator);
        }
    }
}
