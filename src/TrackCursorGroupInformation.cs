using System.Collections.Generic;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
	/// <summary>The track cursor group information.</summary>
	internal sealed class TrackCursorGroupInformation : CursorGroupInformation
	{
		#region Private Fields

		/// <summary>The first cursor information.</summary>
		private readonly CursorInformation cursorInformation1;

		/// <summary>The cursor information 2.</summary>
		private readonly CursorInformation cursorInformation2;

		/// <summary>The track cursor group.</summary>
		private readonly IManualCursorGroup trackCursorGroup;

		/// <summary>The inverse delta cursor indicator.</summary>
		private readonly CursorIndicator inverseDeltaIndicator;

		/// <summary>The delta x cursor indicator.</summary>
		private readonly CursorIndicator deltaXIndicator;

		/// <summary>The delta y cursor indicator.</summary>
		private readonly CursorIndicator deltaYIndicator;

		#endregion Private Fields

		#region Constructors

		/// <summary>Initializes a new instance of the TrackCursorGroupInformation class.</summary>
		/// <param name="view">The instrument view.</param>
		/// <param name="instrument">The instrument.</param>
		/// <param name="trackCursorIndicator1">The first track cursor indicator.</param>
		/// <param name="trackCursorIndicator2">The second track cursor indicator.</param>
		/// <param name="deltaXIndicator">The delta-x indicator.</param>
		/// <param name="deltaYIndicator">The delta-y indicator.</param>
		/// <param name="inverseDeltaIndicator">The inverse delta indicator.</param>
		/// <param name="plotForChannel">The plot for each available IChannel mapping.</param>
		/// <param name="divisionInformation">The arg. that specifies the # of horizontal & vertical divisions for the graph.</param>
		public TrackCursorGroupInformation(MsoInstrumentView view, 
										   IMsoInstrument instrument, 
										   CursorIndicator trackCursorIndicator1,
										   CursorIndicator trackCursorIndicator2, 
										   CursorIndicator deltaXIndicator,
										   CursorIndicator deltaYIndicator, 
										   CursorIndicator inverseDeltaIndicator,
										   IDictionary<IChannel, IPlotInformation> plotForChannel,
										   IDivisionInformation divisionInformation)
			: base(view, instrument)
		{
			// The model group comes from the instrument, and both cursors below are its
			// ManualCursor1 and ManualCursor2, so the group deltas describe these two cursors.
			trackCursorGroup = Instrument.CursorCollection.TrackCursorGroup;

			this.inverseDeltaIndicator = inverseDeltaIndicator;
			this.deltaXIndicator = deltaXIndicator;
			this.deltaYIndicator = deltaYIndicator;

			// Track cursors reuse the time cursor off-screen indicator elements: cursor 1 uses
			// those of time cursor 1, and cursor 2 those of time cursor 2.
			cursorInformation1 = new TrackCursorInformation(view, instrument, trackCursorIndicator1, View.TrackCursor1Handle,
															trackCursorGroup.ManualCursor1, View.TrackCursor1, view.Cursor1Position,
															ChannelForTerminalNameDictionary, plotForChannel, 
															view.TimeCursor1HandleLeftOffScreenIndicator,
															view.TimeCursor1HandleRightOffScreenIndicator,
															divisionInformation);

			cursorInformation2 = new TrackCursorInformation(view, instrument, trackCursorIndicator2, View.TrackCursor2Handle,
															trackCursorGroup.ManualCursor2, View.TrackCursor2, view.Cursor2Position,
															ChannelForTerminalNameDictionary, plotForChannel, 
															view.TimeCursor2HandleLeftOffScreenIndicator,
															view.TimeCursor2HandleRightOffScreenIndicator,
															divisionInformation);
		}

		#endregion Constructors

		#region Public Properties

		/// <summary>Gets the first cursor information.</summary>
		public override CursorInformation CursorInformation1
		{
			get
			{
				return cursorInformation1;
			}
		}

		/// <summary>Gets the second cursor information.</summary>
		public override CursorInformation CursorInformation2
		{
			get
			{
				return cursorInformation2;
			}
		}

		#endregion Public Properties

		#region Protected Methods

		/// <summary>Updates the cursor group specific indicators.</summary>
		protected override void UpdateCursorSpecificGroupIndicators()
		{
			// Deltas are read from the group model, so the cursors must be updated first for
			// current values. The second value of each indicator is cleared because each shows a
			// single number.
			deltaXIndicator.UpdateFirstValueAndClearSecondValue(trackCursorGroup.DeltaX);
			deltaYIndicator.UpdateFirstValueAndClearSecondValue(trackCursorGroup.DeltaY);
			inverseDeltaIndicator.UpdateFirstValueAndClearSecondValue(trackCursorGroup.InverseDeltaX);
		}

		/// <summary>Adds the cursor group specific indicators to the item collection.</summary>
		protected override void AddCursorGroupSpecificIndicators()
		{
			// The order of adding sets the display order: delta X, then inverse delta X, then
			// delta Y.
			View.cursorIndicatorItemsControl.Items.Add(deltaXIndicator);
			View.cursorIndicatorItemsControl.Items.Add(inverseDeltaIndicator);
			View.cursorIndicatorItemsControl.Items.Add(deltaYIndicator);
		}

		#endregion Protected Methods
	}
}
