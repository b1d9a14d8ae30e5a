using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Primitives;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;
using NationalInstruments.SoftFrontPanel.Resources;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
	/// <summary>The time cursor information.</summary>
	internal sealed partial class TimeCursorInformation : VerticalCursorInformation
	{
		#region Private Fields

		/// <summary>The model time cursor.</summary>
		private readonly ITimeCursor modelTimeCursor;

		/// <summary>The port based starting index for digital time cursor terminal collection.</summary>
		private readonly IDictionary<CursorTerminalName, uint> portBasedStartingIndexForDigitalTimeCursorTerminal;

		/// <summary>Digital intercept label for time cursor terminal names.</summary>
		private readonly IDictionary<CursorTerminalName, string> digitalInterceptLabelForTimeCursorTerminal;

		/// <summary>The dictionary of channels for specific terminal names.</summary>
		private readonly IDictionary<CursorTerminalName, IMsoAnalogChannel> channelForTerminalName;

		/// <summary>The total number of lines in logic analyzer.</summary>
		private readonly int totalNumberOfLinesInLogicAnalyzer;

		/// <summary>Plot order manager which is responsible for managing the order of the logic analyzer.</summary>
		private readonly IDigitalPlotOrderManager plotOrderManager;

		/// <summary>The software bus selected by the current terminal name.</summary>
		private ISoftwareBus softwareBus;

		/// <summary>The software bus decode value.</summary>
		private string softwareBusDecodeValue;

		/// <summary>Cursor terminal names that are for analog channels.</summary>
		private static readonly IList<CursorTerminalName> AnalogTerminalNames = new List<CursorTerminalName>
		{
			CursorTerminalName.Ch0Name,
			CursorTerminalName.Ch1Name,
			CursorTerminalName.Ch2Name,
			CursorTerminalName.Ch3Name,
			CursorTerminalName.AuxiliaryName,
			CursorTerminalName.CalibrationName,
			CursorTerminalName.Ext,
			CursorTerminalName.GPIO0,
			CursorTerminalName.GPIO1,
			CursorTerminalName.GPIO2,
			CursorTerminalName.GPIO3
		};

		/// <summary>Maximum software bus name length.</summary>
		private const int MaximumSoftwareBusNameLength = 25;

		/// <summary>Bus name ellipsis.</summary>
		private const string BusNameEllipsis = "... ";

		/// <summary>DataPlots for searching for time cursor intercepts.</summary>
		private static readonly SearchDigitalPlots DigitalPlots = new SearchDigitalPlots();

		/// <summary>Subclass of PlotsToSearch that finds digital plots only</summary>
		private class SearchDigitalPlots : PlotsToSearch
		{
			/// <summary>
			/// Restricts intercept searches to digital signal plots, so the number of results can
			/// be compared with the expected count of enabled digital signals.
			/// </summary>
			protected override IEnumerable<IPlotObserver> FilterCore(IEnumerable<IPlotObserver> plots)
			{
				return plots.Where(plot => plot is PlotObserverBase<DigitalSignalPlot>);
			}
		}

		#endregion Private Fields

		#region Constructors

		/// <summary>Initializes a new instance of the TimeCursorInformation class.</summary>
		/// <param name="view">The instrument view.</param>
		/// <param name="instrument">The instrument.</param>
		/// <param name="indicator">The cursor's indicator.</param>
		/// <param name="handle">The cursor's handle.</param>
		/// <param name="timeCursor">The model time cursor.</param>
		/// <param name="graphCursor">The graphical cursor.</param>
		/// <param name="thumbnailIndicator">The cursor's thumbnail indicator object.</param>
		/// <param name="channelForTerminalName">The dictionary of channels for specific terminal names.</param>
		/// <param name="plotForChannel">The plot of channel mapping.</param>
		/// <param name="offscreenIndicatorLeft">The left offscreen indicator.</param>
		/// <param name="offscreenIndicatorRight">The right offscreen indicator.</param>
		/// <param name="plotOrderManager">The plot order manager.</param>
		/// <param name="divisionInformation">The arg. that specifies the # of horizontal & vertical divisions for the graph.</param>
		public TimeCursorInformation(MsoInstrumentView view, IMsoInstrument instrument, CursorIndicator indicator, Handle handle,
									 ITimeCursor timeCursor, GraphPositionRenderer graphCursor, FrameworkElement thumbnailIndicator,
									 IDictionary<CursorTerminalName, IMsoAnalogChannel> channelForTerminalName, IDictionary<IChannel, IPlotInformation> plotForChannel,
									 FrameworkElement offscreenIndicatorLeft, FrameworkElement offscreenIndicatorRight,
									 IDigitalPlotOrderManager plotOrderManager,
									 IDivisionInformation divisionInformation)
			: base(view, instrument, indicator, handle, timeCursor, graphCursor, plotForChannel, thumbnailIndicator,
				   offscreenIndicatorLeft, offscreenIndicatorRight, channelForTerminalName, divisionInformation)
		{
			// The time cursor is kept typed here because the base class only receives it as a
			// general cursor; digital states, the terminal id and the digital-state update are
			// only reached through this field.
			modelTimeCursor = timeCursor;
			this.channelForTerminalName = channelForTerminalName;
			this.plotOrderManager = plotOrderManager;
			
			// Create labels dictionary
			digitalInterceptLabelForTimeCursorTerminal =
				new Dictionary<CursorTerminalName, string>
				{
					{CursorTerminalName.PortZero, Strings.LogicAnalyzerPort0Label},
					{CursorTerminalName.PortOne, Strings.LogicAnalyzerPort1Label},
					{CursorTerminalName.PortTwo, Strings.LogicAnalyzerPort2Label},
					{CursorTerminalName.PortThree, Strings.LogicAnalyzerPort3Label},
					{CursorTerminalName.LogicAnalyzerClocks, Strings.Clk1_Clk0},
					{CursorTerminalName.LogicAnalyzerGeneralPurposeInputOutput, Strings.GPIO7_GPIO0},
					{CursorTerminalName.LogicAnalyzerMisc, Strings.Misc},
				};

			// Create the total number of lines in the logic analyzer and port-based starting indices for the num-of-lines collection.
			totalNumberOfLinesInLogicAnalyzer =
				Instrument.CursorCollection.TimeCursorGroup.NumberOfLinesInPortForCursorTerminalName.Aggregate(
					0,
					(current, keyValuePair)
						=> current + keyValuePair.Value);

			// Each terminal's starting index is the running sum of the line counts before it, in
			// the enumeration order of NumberOfLinesInPortForCursorTerminalName. With counts 8, 8,
			// 8 the starts are 0, 8 and 16. The slice taken in BuildDigitalTerminalStateList only
			// lines up if this order matches the indices from IndexForDigitalChannelName.
			portBasedStartingIndexForDigitalTimeCursorTerminal = new Dictionary<CursorTerminalName, uint>();
			uint portBasedStartingIndex = 0;

			foreach (var keyValuePair in Instrument.CursorCollection.TimeCursorGroup.NumberOfLinesInPortForCursorTerminalName)
			{
				portBasedStartingIndexForDigitalTimeCursorTerminal.Add(keyValuePair.Key, portBasedStartingIndex);
				portBasedStartingIndex += (uint)keyValuePair.Value;
			}
		}

		#endregion Constructors

		#region Internal Methods

		/// <summary>
		/// Resets the cursor position, unlocks, and possibly changes terminal if the current one
		/// has become invalid
		/// </summary>
		internal override void ResetCursorPosition()
		{
			modelTimeCursor.Reset();
		}

		/// <summary>Updates the indicator.</summary>
		internal override void UpdateIndicator()
		{
			Indicator.FormatInformation = CursorIndicator.ValueWithSubordinateFormat;

			// The analog check runs first, then bus; anything else is treated as digital. A
			// terminal in none of these groups must be a key of the label dictionary, or the
			// lookup below throws KeyNotFoundException.
			if (IsCursorTerminalAnalog())
			{
				Indicator.UpdateValues(modelTimeCursor.Time, modelTimeCursor.Voltage);
			}
			else if (IsCursorTerminalBus())
			{
				// softwareBus is only set by UpdateSoftwareBusIntercept, so a missing or renamed
				// bus shows the invalid-bus label.
				var busName = softwareBus == null ? Strings.InvalidBus : softwareBus.NameAlias.CurrentValue;
				if (busName.Length > MaximumSoftwareBusNameLength)
				{
					// Keeps the shown name at exactly 25 characters. A 30-character name keeps its
					// first 21 characters, and the 4-character "... " is appended.
					busName = busName.Substring(0, MaximumSoftwareBusNameLength - BusNameEllipsis.Length) + BusNameEllipsis;
				}

				Indicator.UpdateValues(modelTimeCursor.Time, busName + ": " + softwareBusDecodeValue);
			}
			else
			{
				// Cursor is on digital signal, so format display string.
				var interceptValues = FormatDigitalInterceptValuesForViewing();
				Indicator.UpdateValues(modelTimeCursor.Time,
									   digitalInterceptLabelForTimeCursorTerminal[modelTimeCursor.Terminal.CurrentValue] +
									   ": " +
									   interceptValues);
			}
		}

		/// <summary>
		/// If the cursor is on an analog channel, updates the voltage based on the position of
		/// the cursor line. If the cursor is on a digital port or logic analyzer (or clips
		/// in any direction), updates stored digital TTL values. If the cursor is on a software
		/// bus, updates stored software bus intercept.
		/// </summary>
		protected override void UpdateCursorIntercept()
		{
			if (IsCursorTerminalAnalog())
			{
				UpdateModelVoltage();
			}
			else if (IsCursorTerminalBus())
			{
				UpdateSoftwareBusIntercept();
			}
			else
			{
				UpdateDigitalIntercept();
			}
		}

		/// <summary>Gets the model time in seconds.</summary>
		/// <returns>The model time in seconds.</returns>
		protected override double GetModelTimeInSeconds()
		{
			return modelTimeCursor.Time.CurrentValue;
		}

		/// <summary>Updates the model time.</summary>
		/// <param name="coercedTimeInSeconds">The coerced time in seconds.</param>
		protected override void UpdateModelTime(double coercedTimeInSeconds)
		{
			modelTimeCursor.UpdateTime(coercedTimeInSeconds);
		}

		/// <summary>Updates the model frequency.</summary>
		/// <param name="coercedFrequencyInHertz">The coerced frequency in hertz.</param>
		protected override void UpdateModelFrequency(double coercedFrequencyInHertz)
		{
			modelTimeCursor.UpdateFrequency(coercedFrequencyInHertz);
		}

		#endregion Internal Methods

		#region Private Static Methods

		/// <summary>At 4 nibbles, there will be a space inserted to separate the lower and upper nibbles.</summary>
		/// <param name="digitalInterceptValues">The digital intercept values.</param>
		private static void InsertSpaceBetweenNibbles(StringBuilder digitalInterceptValues)
		{
			// A space goes in only when there are more than four characters, so exactly four stay
			// unsplit. "10110011" becomes "1011 0011".
			if (digitalInterceptValues.Length > 4)
			{
				digitalInterceptValues.Insert(4, " ");
			}
		}

		#endregion Private Static Methods

		#region Private Methods

		/// <summary>Determines whether cursor terminal selected is analog.</summary>
		/// <returns>Whether cursor terminal is analog.</returns>
		private bool IsCursorTerminalAnalog()
		{
			var currentTerminalName = modelTimeCursor.Terminal.CurrentValue;
			return AnalogTerminalNames.Contains(currentTerminalName);
		}

		/// <summary>Determines whether cursor terminal selected is a software bus.</summary>
		/// <returns>Whether cursor terminal is a software bus.</returns>
		private bool IsCursorTerminalBus()
		{
			var currentTerminalName = modelTimeCursor.Terminal.CurrentValue;
			return currentTerminalName == CursorTerminalName.SoftwareBus;
		}

		/// <summary>Builds a digital terminal state list.</summary>
		/// <returns>
		/// List of digital states based on the terminal names assigned to a specific port index cursor terminal name.
		/// </returns>
		private IList<DigitalState> BuildDigitalTerminalStateList()
		{
			// Get the current terminal type we are on.
			var currentCursorTerminalName = modelTimeCursor.Terminal.CurrentValue;

			// Find the length of the list we are building.
			var numberOfDigitalChannelLines =
				Instrument.CursorCollection.TimeCursorGroup.NumberOfLinesInPortForCursorTerminalName[currentCursorTerminalName];

			// First, check if the logic analyzer is enabled and/or if the cursor is not on the screen.
			var isLogicAnalyzerNotEnabled = !Instrument.LogicAnalyzer.Enabled.CurrentValue;
			// Off screen or with the logic analyzer disabled, every line reports NotPresent, but
			// the list keeps the terminal's line count.
			var cursorNotOnScreen = CursorIsOffScreen;

			if (isLogicAnalyzerNotEnabled || cursorNotOnScreen)
			{
				// If logic analyzer is not enabled _OR_ cursor is not on screen, return a list of not present states.
				return Enumerable.Repeat(DigitalState.NotPresent, numberOfDigitalChannelLines).ToList();
			}

			// The cursor is on screen and logic analyzer is enabled, so find the digital intercepts.
			IDictionary<DigitalChannelName, DigitalState> lineIntercepts;
			var foundDigitalDataPoints = TryGetDigitalIntercepts(out lineIntercepts);

			// If the digital data points cannot be found, abort.
			if (!foundDigitalDataPoints)
			{
				return Enumerable.Repeat(DigitalState.NotPresent, numberOfDigitalChannelLines).ToList();
			}

			// Builds the state list for every logic analyzer line, then takes only the lines of
			// the current terminal, starting at its precomputed offset.
			var digitalStateList = CreateLineInterceptsListFromDictionary(lineIntercepts);
			var startingPortIndex = (int)portBasedStartingIndexForDigitalTimeCursorTerminal[currentCursorTerminalName];
			return ReadDigitalStatesFromLines(startingPortIndex, numberOfDigitalChannelLines, digitalStateList);
		}

		/// <summary>Creates a line intercepts list from dictionary.</summary>
		/// <param name="lineIntercepts">The line intercepts collection represented in a dictionary.</param>
		/// <returns>A list of digital states</returns>
		private IList<DigitalState> CreateLineInterceptsListFromDictionary(IDictionary<DigitalChannelName, DigitalState> lineIntercepts)
		{
			// Prefilled with NotPresent so that lines with no intercept, or channels that are not
			// enabled, still read as NotPresent. Every index from IndexForDigitalChannelName must
			// be below the total line count.
			IList<DigitalState> digitalStateList = new List<DigitalState>(Enumerable.Repeat(DigitalState.NotPresent, totalNumberOfLinesInLogicAnalyzer));

			foreach (var digitalChannel in plotOrderManager.EnabledChannelsInGraphVisualOrder)
			{
				if (lineIntercepts.ContainsKey(digitalChannel.DigitalChannelName))
				{
					var indexIntoDigitalChannelState = (int)Instrument.LogicAnalyzer.IndexForDigitalChannelName[digitalChannel.DigitalChannelName];
					digitalStateList[indexIntoDigitalChannelState] = lineIntercepts[digitalChannel.DigitalChannelName];
				}
			}

			return digitalStateList;
		}
		
		/// <summary>
		/// Formats digital intercept for viewing in the indicator.
		/// </summary>
		/// <returns>
		/// The formatted digital time cursor values as a string.
		/// </returns>
		private string FormatDigitalInterceptValuesForViewing()
		{
			// Create display string.
			// Add 1 for space between nibbles, if needed.
			var digitalInterceptValues = new StringBuilder(modelTimeCursor.DigitalStates.Count + 1);

			// Each state is inserted at the front, so the order is reversed: states s0, s1, s2
			// read as s2 s1 s0, with the first state rightmost.
			foreach (var digitalState in modelTimeCursor.DigitalStates)
			{
				var condensedState = digitalState.GetDisplayString();
				digitalInterceptValues.Insert(0, condensedState);
			}

			// At 4 nibbles, there will be a space inserted to separate the lower and upper nibbles.
			InsertSpaceBetweenNibbles(digitalInterceptValues);

			return digitalInterceptValues.ToString();
		}

		/// <summary>
		/// Updates the digital intercept values based on the time cursor's horizontal position.
		/// If the current terminal is for port-based time cursors (port zero, port one, port two, or port three),
		/// the list containing digital states will only contain states reflecting which port is currently shown.
		/// For logic analyzer-based time cursors (only one is showing at a time), the entire logic analyzer digital
		/// states will be shown.
		/// </summary>
		private void UpdateDigitalIntercept()
		{
			var digitalStates = BuildDigitalTerminalStateList();
			modelTimeCursor.UpdateDigitalStates(new ReadOnlyCollection<DigitalState>(digitalStates));
		}

		/// <summary>
		/// Updates the bus intercept values based on the time cursor's horizontal position.
		/// </summary>
		private void UpdateSoftwareBusIntercept()
		{
			var existingSoftwareBuses = Instrument.LogicAnalyzer.SoftwareBuses;
			var busName = modelTimeCursor.TerminalId.CurrentValue;
			// The bus is matched by name against the cursor's TerminalId. If more names match,
			// only the first is used.
			var busesFound = existingSoftwareBuses.Where(bus => bus.Name.CurrentValue == busName).ToList();

			// Reset before the lookup so a missing, disabled or off-screen bus shows the
			// null-value string, not the previous reading.
			softwareBusDecodeValue = Strings.NullValueStringForCursorsAndMeasurements;
			softwareBus = busesFound.FirstOrDefault();

			if (softwareBus != null && softwareBus.Enabled.CurrentValue && !CursorIsOffScreen)
			{
				// The bus is queried in common timebase ticks, not seconds.
				var timeInCommonTBTicks = Instrument.Timing.ConvertSecondsToCommonTBTicks(GetModelTimeInSeconds());
				var busValue = softwareBus.GetInterceptString(timeInCommonTBTicks);

				// If bus value is null or empty, set the value to be the null value string.
				if (string.IsNullOrEmpty(busValue))
				{
					busValue = Strings.NullValueStringForCursorsAndMeasurements;
				}

				softwareBusDecodeValue = busValue;
			}
		}
		
		/// <summary>
		/// Hacks find nearest values. In the cases where digital signals were clipped, digital signals and analog signals were clipped, or have immediately
		/// clipped -- the search process FindNearestValues thinks that the value for that point does not exist and will give the next nearest value, which is also wrong.
		/// So treat the edge cases by reversing the search direction to get the proper state.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="relativePosition">The relative position.</param>
		/// <returns>The updated plot value.</returns>
		private PlotValue HackFindNearestValueWithReverseDirection(PlotValue value, double relativePosition)
		{
			// Steps back one point only when the found point lies right of the cursor position and
			// an earlier point exists. At index 0 the value is returned unchanged.
			if (value.GetRelativePosition().X > relativePosition && value.ValueIndex > 0)
			{
				var updatedPlotValue = View.MixedGraph.GetValue(value.PlotObserver, value.ValueIndex - 1);
				return updatedPlotValue;
			}
			else
			{
				return value;
			}
		}

		/// <summary>
		/// Tries to get the digital intercepts at the time cursor position.
		/// </summary>
		/// <param name="lineIntercepts">The line intercepts.</param>
		/// <returns>True if the intercepts were found, false if not.</returns>
		private bool TryGetDigitalIntercepts(out IDictionary<DigitalChannelName, DigitalState> lineIntercepts)
		{
			lineIntercepts = new Dictionary<DigitalChannelName, DigitalState>();
			var expectedEnabledSignalCount = plotOrderManager.ExpectedEnabledSignalCount;

			// Create the search objects.
			double time = Handle.RelativePosition;
			// Searches to the right first. The result is accepted only if one value is found for
			// each expected enabled signal.
			var searchConfiguration = new GraphQueryArgs(
				plotsToSearch: DigitalPlots,
				searchDimensions: SearchDimensions.PlotX,
				searchDirections: SearchDirections.Right,
				narrowToProperMultiPointPoint: true);

			var valuesToSearch = View.MixedGraph.FindNearestValues(View.XAxis, time, searchConfiguration).ToList();

			// Number of found digital plots proves the intercept location is "on screen".
			// Data for a side of the graph that is clipped actually exists, but we make the user
			// cycle the plot to show that data. So we also want to scan in the other direction.
			if (valuesToSearch.Count != expectedEnabledSignalCount)
			{
				// Retries to the left, which covers a cursor beside a clipped side of the graph.
				// If this count also differs, no intercepts are reported.
				searchConfiguration = new GraphQueryArgs(
				plotsToSearch: DigitalPlots,
				searchDimensions: SearchDimensions.PlotX,
				searchDirections: SearchDirections.Left,
				narrowToProperMultiPointPoint: true);

				valuesToSearch = View.MixedGraph.FindNearestValues(View.XAxis, time, searchConfiguration).ToList();

				if (valuesToSearch.Count != expectedEnabledSignalCount)
				{
					return false;
				}
			}

			int index = 0;

			// Results are paired with channels by position. This relies on the search returning
			// one value per channel, in the same visual order as
			// EnabledChannelsWithDataInGraphVisualOrder.
			foreach (var digitalChannel in plotOrderManager.EnabledChannelsWithDataInGraphVisualOrder)
			{
				var allSignals = valuesToSearch[index];
				// Element 1 of the point's value is read as its DigitalState.
				var lineInterceptState = (DigitalState)HackFindNearestValueWithReverseDirection(allSignals, time).Value[1];

				// Add throws if the same channel name appears twice.
				lineIntercepts.Add(digitalChannel.DigitalChannelName, lineInterceptState);
				index++;
			}

			return true;
		}

		#endregion Private Methods
	}
}
