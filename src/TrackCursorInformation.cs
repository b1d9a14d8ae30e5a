using System.Collections.Generic;
using System.Windows;
using NationalInstruments.Controls;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
	/// <summary>The track cursor information.</summary>
	internal sealed class TrackCursorInformation : VerticalCursorInformation
	{
		#region Private Fields

		/// <summary>The model track cursor.</summary>
		private readonly IManualCursor modelTrackCursor;

		/// <summary>The graph cursor.</summary>
		private readonly GraphPositionRenderer graphCursor;

		/// <summary>The channel for terminal name.</summary>
		private readonly IDictionary<CursorTerminalName, IMsoAnalogChannel> channelForTerminalName;

		/// <summary>The plot for channel.</summary>
		private readonly IDictionary<IChannel, IPlotInformation> plotForChannel;

		#endregion Private Fields

		#region Constructors

		/// <summary>Initializes a new instance of the TrackCursorInformation class.</summary>
		/// <param name="view">The instrument view.</param>
		/// <param name="instrument">The instrument.</param>
		/// <param name="indicator">The cursor's indicator.</param>
		/// <param name="handle">The cursor's handle.</param>
		/// <param name="modelTrackCursor">The model track cursor.</param>
		/// <param name="graphCursor">The graph cursor.</param>
		/// <param name="thumbnailIndicator">The cursor's thumbnail indicator object.</param>
		/// <param name="channelForTerminalName">The channel for terminal name.</param>
		/// <param name="plotForChannel">The plot for channel.</param>
		/// <param name="offscreenIndicatorLeftOrAbove">The left or above offscreen indicator.</param>
		/// <param name="offscreenIndicatorRightOrBelow">The right or below offscreen indicator.</param>
		/// <param name="divisionInformation">The arg. that specifies the # of horizontal & vertical divisions for the graph.</param>
		public TrackCursorInformation(MsoInstrumentView view, 
									  IMsoInstrument instrument, 
									  CursorIndicator indicator, 
									  Handle handle, 
									  IManualCursor modelTrackCursor,
									  GraphPositionRenderer graphCursor, 
									  FrameworkElement thumbnailIndicator, 
									  IDictionary<CursorTerminalName, IMsoAnalogChannel> channelForTerminalName,
									  IDictionary<IChannel, IPlotInformation> plotForChannel, 
									  FrameworkElement offscreenIndicatorLeftOrAbove,
									  FrameworkElement offscreenIndicatorRightOrBelow,
									  IDivisionInformation divisionInformation)
			: base(view, instrument, indicator, handle, modelTrackCursor, graphCursor, plotForChannel, thumbnailIndicator, 
			offscreenIndicatorLeftOrAbove, offscreenIndicatorRightOrBelow, channelForTerminalName, divisionInformation)
		{
			this.modelTrackCursor = modelTrackCursor;
			this.graphCursor = graphCursor;
			this.channelForTerminalName = channelForTerminalName;
			this.plotForChannel = plotForChannel;
		}

		#endregion Constructors

		#region Internal Methods

		/// <summary>Updates the cursor voltage line from the model.</summary>
		internal void UpdateCursorVoltageLineFromModel()
		{
			// A track cursor terminal must map to an analog channel that has a plot. Otherwise
			// either lookup throws KeyNotFoundException.
			var analogChannel = channelForTerminalName[modelTrackCursor.Terminal.CurrentValue];
			var plotInformation = plotForChannel[analogChannel];

			// Translate back from data coordinates to relative positioning to move the lines.
			var scale = (AxisDouble)plotInformation.ActivePlot.ActualPlot.VerticalScale;
			var relativeYCoordinate = View.MixedGraph.DataToRelative(scale, modelTrackCursor.Voltage.CurrentValue);

			graphCursor.RelativeY = relativeYCoordinate;
		}

		/// <summary>
		/// Resets the cursor position, unlocks, and possibly changes terminal if the current one
		/// has become invalid
		/// </summary>
		internal override void ResetCursorPosition()
		{
			modelTrackCursor.Reset();
		}

		/// <summary>Updates the indicator.</summary>
		internal override void UpdateIndicator()
		{
			Indicator.FormatInformation = CursorIndicator.ValueWithSubordinateFormat;
			Indicator.UpdateValues(modelTrackCursor.Time, modelTrackCursor.Voltage);
		}

		/// <summary>Updates the cursor from model.</summary>
		internal override void UpdateCursorFromModel()
		{
			// The base update runs first, and the voltage line is then placed from the model
			// voltage.
			base.UpdateCursorFromModel();
			UpdateCursorVoltageLineFromModel();
		}

		/// <summary>
		/// Updates the voltage based on the position of the cursor line and moves
		/// the cursor voltage line to match it.
		/// </summary>
		protected override void UpdateCursorIntercept()
		{
			// The model voltage is updated before the line is moved, so the line follows the new
			// voltage rather than the old one.
			UpdateModelVoltage();
			UpdateCursorVoltageLineFromModel();
		}

		/// <summary>Gets the model time in seconds.</summary>
		/// <returns>The model time in seconds.</returns>
		protected override double GetModelTimeInSeconds()
		{
			return modelTrackCursor.Time.CurrentValue;
		}

		/// <summary>Updates the model time.</summary>
		/// <param name="coercedTimeInSeconds">The coerced time in seconds.</param>
		protected override void UpdateModelTime(double coercedTimeInSeconds)
		{
			modelTrackCursor.UpdateTime(coercedTimeInSeconds);
		}

		/// <summary>Updates the model frequency.</summary>
		/// <param name="coercedFrequencyInHertz">The coerced frequency in hertz.</param>
		protected override void UpdateModelFrequency(double coercedFrequencyInHertz)
		{
			modelTrackCursor.UpdateFrequency(coercedFrequencyInHertz);
		}

		#endregion Internal Methods
	}
}
