/*
 * Base for a pair of cursors on an MSO instrument view. The constructor builds a lookup from
 * cursor terminal names to the scope's analog, math, FFT, reference and XY channel objects for
 * subclasses to use. UpdateIndicatorList rebuilds the view's indicator list, UpdateIndicators
 * refreshes the values, and UpdateVisibility shows or hides both cursors. Each of these acts on
 * cursor 1, then cursor 2, then the subclass hooks.
 */
using Strings = NationalInstruments.SoftFrontPanel.Resources.Strings;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal abstract class CursorGroupInformation
    {
        private readonly MsoInstrumentView view;
        private readonly IMsoInstrument instrument;
        private readonly IDictionary<CursorTerminalName, IMsoAnalogChannel> channelForTerminalName;
        /// <summary>
        /// Index 0 to 3 holds the terminal names of analog channels 1 to 4.
        /// </summary>
        private readonly CursorTerminalName[] cursorTerminalNameForAnalogChannelNumber = new CursorTerminalName[]
        {
            CursorTerminalName.AnalogChannel1,
            CursorTerminalName.AnalogChannel2,
            CursorTerminalName.AnalogChannel3,
            CursorTerminalName.AnalogChannel4
        };

        #region Constructors

        protected CursorGroupInformation(MsoInstrumentView view, IMsoInstrument instrument)
        {
            this.view = view;
            this.instrument = instrument;

            // The math entry reads AnalogMathChannels[0] without a check, so the scope must have
            // at least one math channel; the FFT entry is added only when one exists.
            this.channelForTerminalName = new Dictionary<CursorTerminalName, IMsoAnalogChannel>
            {
                { CursorTerminalName.AnalogMath, this.Instrument.Scope.AnalogMathChannels[0] }
            };
            if (this.Instrument.Scope.AnalogFftChannels.Count > 0)
            {
                this.channelForTerminalName.Add(CursorTerminalName.AnalogFft, this.Instrument.Scope.AnalogFftChannels[0]);
            }
            for (int channelIndex = 0; channelIndex < this.Instrument.Scope.AnalogChannels.Count; channelIndex++)
            {
                // Casts the index straight to the enum, so channel i maps to the terminal value i.
                // The indexer replaces an existing key instead of throwing as Add would.
                this.channelForTerminalName[(CursorTerminalName)channelIndex] = this.Instrument.Scope.AnalogChannels[channelIndex];
            }
            for (int channelIndex = 0; channelIndex < this.Instrument.Scope.AnalogReferenceChannels.Count; channelIndex++)
            {
                // Reference channels are offset from FirstAnalogReferenceChannel; for example, the
                // second reference channel (index 1) is stored under FirstAnalogReferenceChannel +
                // 1.
                this.channelForTerminalName[CursorTerminalName.FirstAnalogReferenceChannel + channelIndex] = this.Instrument.Scope.AnalogReferenceChannels[channelIndex];
            }
            for (int channelIndex = 0; channelIndex < this.Instrument.Scope.XYChannels.Count; channelIndex++)
            {
                // XY channels use the same offset scheme, starting at XYChannel1.
                this.channelForTerminalName[CursorTerminalName.XYChannel1 + channelIndex] = this.Instrument.Scope.XYChannels[channelIndex];
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Subclasses supply the two cursors that every public member below works on.
        /// </summary>
        public abstract CursorInformation CursorInformation1 { get; }
        public abstract CursorInformation CursorInformation2 { get; }

        #endregion

        protected MsoInstrumentView View
        {
            get { return this.view; }
        }

        protected IMsoInstrument Instrument
        {
            get { return this.instrument; }
        }

        protected IDictionary<CursorTerminalName, IMsoAnalogChannel> ChannelForTerminalNameDictionary
        {
            get { return this.channelForTerminalName; }
        }

        #region Public members

        public void UpdateVisibility(bool visible)
        {
            this.CursorInformation1.UpdateCursorVisibility(visible);
            this.CursorInformation2.UpdateCursorVisibility(visible);
        }

        public void UpdateIndicators()
        {
            this.CursorInformation1.UpdateIndicator();
            this.CursorInformation2.UpdateIndicator();
            this.UpdateCursorSpecificGroupIndicators();
        }

        /// <summary>
        /// Clearing first keeps repeated calls from duplicating entries; the call order sets
        /// display order as cursor 1, cursor 2, then group-specific indicators.
        /// </summary>
        public void UpdateIndicatorList()
        {
            this.View.cursorIndicatorItemsControl.Items.Clear();
            this.CursorInformation1.AddCursorIndicator();
            this.CursorInformation2.AddCursorIndicator();
            this.AddCursorGroupSpecificIndicators();
        }

        #endregion

        #region Virtual functions

        /// <summary>
        /// Runs after both cursors have refreshed their own indicators.
        /// </summary>
        protected abstract void UpdateCursorSpecificGroupIndicators();

        protected abstract void AddCursorGroupSpecificIndicators();

        #endregion
    }
}
