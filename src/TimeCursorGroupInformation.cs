/*
 * Gathers the UI state for the pair of time cursors and the readouts shared between them. Its
 * constructor reads the instrument's time cursor group and builds one TimeCursorInformation per
 * cursor, wiring each to that cursor's view handle, graph renderer, position element and left and
 * right off-screen indicators. The base class uses the two cursor properties, and the overrides
 * refresh and register the delta X, delta Y and inverse delta X readouts from the group model.
 */
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;
using System.Collections.Generic;
using IDivisionInformation = NationalInstruments.SoftFrontPanel.Controls.IDivisionInformation;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal sealed class TimeCursorGroupInformation : CursorGroupInformation
    {
        private readonly ITimeCursorGroup _timeCursorGroup;
        private readonly CursorIndicator _deltaXIndicator;
        private readonly CursorIndicator _deltaYIndicator;
        private readonly CursorIndicator _inverseDeltaXIndicator;
        private readonly TimeCursorInformation _cursorInformation1;
        private readonly TimeCursorInformation _cursorInformation2;

        public TimeCursorGroupInformation(MsoInstrumentView view, IMsoInstrument instrument,
            CursorIndicator timeCursorIndicator1, CursorIndicator timeCursorIndicator2,
            CursorIndicator deltaXIndicator, CursorIndicator deltaYIndicator, CursorIndicator inverseDeltaXIndicator,
            IDictionary<IChannel, IPlotInformation> plotForChannel, IDigitalPlotOrderManager plotOrderManager, IDivisionInformation divisionInformation)
            : base(view, instrument)
        {
            // Instrument is set by the base constructor, which has already run, so the group can
            // be read here.
            _timeCursorGroup = Instrument.CursorCollection.TimeCursorGroup;
            _deltaXIndicator = deltaXIndicator;
            _deltaYIndicator = deltaYIndicator;
            _inverseDeltaXIndicator = inverseDeltaXIndicator;
            // Both cursors share the plot map, terminal-name map, plot order manager and division
            // information; only the per-cursor view elements and model cursor differ.
            _cursorInformation1 = new TimeCursorInformation(view, instrument, timeCursorIndicator1, View.TimeCursor1Handle,
                _timeCursorGroup.TimeCursor1, View.TimeCursor1, view.Cursor1Position,
                ChannelForTerminalNameDictionary, plotForChannel, view.TimeCursor1HandleLeftOffScreenIndicator,
                view.TimeCursor1HandleRightOffScreenIndicator, plotOrderManager, divisionInformation);
            _cursorInformation2 = new TimeCursorInformation(view, instrument, timeCursorIndicator2, View.TimeCursor2Handle,
                _timeCursorGroup.TimeCursor2, View.TimeCursor2, view.Cursor2Position,
                ChannelForTerminalNameDictionary, plotForChannel, view.TimeCursor2HandleLeftOffScreenIndicator,
                view.TimeCursor2HandleRightOffScreenIndicator, plotOrderManager, divisionInformation);
        }

        public override CursorInformation CursorInformation1
        {
            get { return _cursorInformation1; }
        }

        public override CursorInformation CursorInformation2
        {
            get { return _cursorInformation2; }
        }

        protected override void UpdateCursorSpecificGroupIndicators()
        {
            // Each group readout shows a single value, so the second value slot is cleared on
            // every update.
            _deltaXIndicator.UpdateFirstValueAndClearSecondValue(_timeCursorGroup.DeltaX);
            _deltaYIndicator.UpdateFirstValueAndClearSecondValue(_timeCursorGroup.DeltaY);
            _inverseDeltaXIndicator.UpdateFirstValueAndClearSecondValue(_timeCursorGroup.InverseDeltaX);
        }

        protected override void AddCursorGroupSpecificIndicators()
        {
            // Readouts are added as delta X, inverse delta X, then delta Y, which sets their order
            // in the items control.
            View.cursorIndicatorItemsControl.Items.Add(_deltaXIndicator);
            View.cursorIndicatorItemsControl.Items.Add(_inverseDeltaXIndicator);
            View.cursorIndicatorItemsControl.Items.Add(_deltaYIndicator);
        }
    }
}
