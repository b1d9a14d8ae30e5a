/*
 * Links the Mso instrument's pair of voltage cursors to the view. The constructor fetches the
 * model's voltage cursor group and builds one VoltageCursorInformation per cursor, and the base
 * class reaches them through CursorInformation1 and CursorInformation2. Both cursors get the same
 * division information, pan information and the base class's terminal-to-channel dictionary, so
 * they convert handle positions against the same channel settings. The group also owns a delta-Y
 * readout, which AddCursorGroupSpecificIndicators places in the view and
 * UpdateCursorSpecificGroupIndicators refreshes from the group's DeltaY.
 */
using NationalInstruments.Controls;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;
using System.Windows;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    //------------------------------------------------------------------------------
    //
    // VoltageCursorGroupInformation
    //
    //------------------------------------------------------------------------------
    internal sealed class VoltageCursorGroupInformation : CursorGroupInformation
    {
        #region Private Members
        /// <summary>
        /// Model-side group that holds both voltage cursors and their difference; its DeltaY is
        /// read on every group indicator update.
        /// </summary>
        private readonly IVoltageCursorGroup voltageCursorGroup;
        private readonly CursorIndicator deltaYIndicator;

        private readonly CursorInformation cursorInformation1;
        private readonly CursorInformation cursorInformation2;
        #endregion

        #region Construction

        public VoltageCursorGroupInformation(
            MsoInstrumentView view,
            IMsoInstrument instrument,
            CursorIndicator voltageCursorIndicator1,
            CursorIndicator voltageCursorIndicator2,
            CursorIndicator deltaYIndicator,
            IDivisionInformation divisionInformation,
            IPanInformation panInformation) : base(view, instrument)
        {
            // Read from Instrument rather than passed in, which relies on the base constructor
            // having already stored the instrument.
            this.voltageCursorGroup = this.Instrument.CursorCollection.VoltageCursorGroup;
            this.deltaYIndicator = deltaYIndicator;

            // Each cursor gets its own indicator, handle, model cursor, graph renderer and pair of
            // off-screen markers from the view; cursor 2 below repeats this with the second set.
            this.cursorInformation1 = new VoltageCursorInformation(view, instrument, voltageCursorIndicator1,
                this.View.VoltageCursor1Handle, this.voltageCursorGroup.VoltageCursor1, this.View.VoltageCursor1,
                divisionInformation, panInformation, this.ChannelForTerminalNameDictionary, view.VoltageCursor1AboveScreenIndicator,
                view.VoltageCursor1BelowScreenIndicator);
            this.cursorInformation2 = new VoltageCursorInformation(view, instrument, voltageCursorIndicator2,
                this.View.VoltageCursor2Handle, this.voltageCursorGroup.VoltageCursor2, this.View.VoltageCursor2,
                divisionInformation, panInformation, this.ChannelForTerminalNameDictionary, view.VoltageCursor2AboveScreenIndicator,
                view.VoltageCursor2BelowScreenIndicator);
        }

        #endregion

        #region Public Methods

        //----------------------------------------------------------------------------
        // CursorGroupInformation Implementation
        //----------------------------------------------------------------------------
        public override CursorInformation CursorInformation1
        {
            get
            {
                return this.cursorInformation1;
            }
        }

        public override CursorInformation CursorInformation2
        {
            get
            {
                return this.cursorInformation2;
            }
        }

        #endregion

        #region Protected

        //----------------------------------------------------------------------------
        // CursorGroupInformation Implementation
        //----------------------------------------------------------------------------
        protected override void UpdateCursorSpecificGroupIndicators()
        {
            // A voltage difference has only one meaningful value, so the second slot is cleared
            // instead of being left showing an old reading.
            this.deltaYIndicator.UpdateFirstValueAndClearSecondValue(
                this.voltageCursorGroup.DeltaY);
        }

        protected override void AddCursorGroupSpecificIndicators()
        {
            this.View.cursorIndicatorItemsControl.Items.Add(this.deltaYIndicator);
        }

        #endregion
    }
}
