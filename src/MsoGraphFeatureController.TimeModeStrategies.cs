/*
 * Defines the graph controller's time-mode strategies, which decide per mode which analog channel
 * handles and plots are shown and how mouse zoom, horizontal pan and drag move the instrument.
 * NormalTimeModeStrategy zooms and pans the acquisition time window around the mouse.
 * XYTimeModeStrategy works only on the supported XY channel, moving its offsets and briefly
 * showing origin lines. Both read and write the owning controller's pan helper, handle maps,
 * graticule renderer and channelOffsetChangeInProgress flag, and both measure mouse positions in
 * divisions from the centre of the plot area.
 */
using NationalInstruments.Controls;
using NationalInstruments.Controls.Graphs;
using NationalInstruments.Controls.Primitives;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Controls.Numerics;
using NationalInstruments.SoftFrontPanel.Model;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using HorizontalAlignment = System.Windows.HorizontalAlignment;
using VerticalAlignment = System.Windows.VerticalAlignment;
using Point = System.Windows.Point;
using Image = System.Windows.Controls.Image;

#pragma warning disable 436

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
	internal sealed partial class MsoGraphFeatureController : FeatureController<IMsoInstrument>, IFeatureAttributeObserver, IMsoGraphController
	{
		#region TimeModeStrategy sub-type and sub-classes

		private abstract partial class TimeModeStrategy
		{
			private readonly MsoGraphFeatureController graphFeatureController;

			internal TimeModeStrategy(MsoGraphFeatureController graphFeatureController)
			{
				this.graphFeatureController = graphFeatureController;
			}

			/// <summary>
			/// True in XY mode, where trigger handles stay hidden whatever the trigger state.
			/// </summary>
			internal abstract bool AlwaysHidesTriggerHandles { get; }

			internal abstract bool ShouldDisplayChannelHandle(IMsoAnalogChannel channel);

			internal abstract bool ShouldDisplayChannelPlot(IMsoAnalogChannel channel);

			internal abstract void Zoom(int increment, MouseEventArgs e);

			internal abstract void HorizontalPan(double deltaInDivisions);

			internal abstract void HandleMainGraphMouseMove(object sender, MouseEventArgs e);

			protected MsoGraphFeatureController GraphFeatureController
			{
				get { return graphFeatureController; }
			}

			protected IMsoInstrument Instrument
			{
				get { return graphFeatureController.Instrument; }
			}

			protected double GetMainGraphMouseEventHorizontalPositionInDivisions(MouseEventArgs e)
			{
				var position = e.GetPosition(graphFeatureController.View.MixedGraph);
				var graphWidth = graphFeatureController.View.MixedGraph.GetPlotAreaSize().Width;
				// In a plot area 1000 px wide with 10 divisions on screen, X = 750 gives (0.75 -
				// 0.5) × 10 = 2.5 divisions right of centre.
				var widthScreenPercent = (position.X / graphWidth) - 0.5;
				var widthPositionInDivisions = this.graphFeatureController.graticuleRenderer.HorizontalDivisionsOnScreen * widthScreenPercent;
				return widthPositionInDivisions;
			}

			protected double GetMainGraphMouseEventVerticalPositionInDivisions(MouseEventArgs e)
			{
				var position = e.GetPosition(graphFeatureController.View.MixedGraph);
				var graphHeight = graphFeatureController.View.MixedGraph.GetPlotAreaSize().Height;
				// Screen Y grows downward, so it is flipped before centring: in a plot area 400 px
				// high with 8 divisions, Y = 100 gives ((400 - 100) / 400 - 0.5) × 8 = 2 divisions
				// above centre.
				var heightScreenPercent = ((graphHeight - position.Y) / graphHeight) - 0.5;
				var heightPositionInDivisions = this.graphFeatureController.graticuleRenderer.VerticalDivisionsOnScreen * heightScreenPercent;
				return heightPositionInDivisions;
			}
		}

		private sealed class NormalTimeModeStrategy : TimeModeStrategy
		{
			internal NormalTimeModeStrategy(MsoGraphFeatureController graphFeatureController)
				: base(graphFeatureController)
			{
			}

			internal override bool AlwaysHidesTriggerHandles
			{
				get { return false; }
			}

			internal override bool ShouldDisplayChannelHandle(IMsoAnalogChannel channel)
			{
				var channelEnabled = channel.Enabled.CurrentValue;
				var offsetAvailable = channel.VerticalDivisionsOffset.Available;
				// A handle needs both an enabled channel and an available vertical offset, whereas
				// a plot needs only the enabled channel.
				return channelEnabled && offsetAvailable;
			}

			internal override bool ShouldDisplayChannelPlot(IMsoAnalogChannel channel)
			{
				return channel.Enabled.CurrentValue;
			}

			internal override void Zoom(int increment, MouseEventArgs e)
			{
				var horizontalDivisionPositionInUnits = this.GetMainGraphMouseEventHorizontalPositionInDivisions(e);
				// The zoom, the notice that the window is changing and the re-centring of the
				// window offset run together as one hardware update, with all three flags set.
				GraphFeatureController.Instrument.UpdateHardwareWithAction(
					delegate
						{
							Instrument.Timing.ZoomAroundTimeDivision(horizontalDivisionPositionInUnits,increment);
							Instrument.WindowIsChanging(true, true);
							GraphFeatureController.TryCenterWindowOffsetInAcquisition(true, true);
						},
					true, true, true);

				SfpAnalytics.Instance.UsedMso();
			}

			internal override void HorizontalPan(double deltaInDivisions)
			{
				GraphFeatureController.PanInstrument(deltaInDivisions);
			}

			internal override void HandleMainGraphMouseMove(object sender, MouseEventArgs e)
			{
				// In monitor mode, horizontal drags still pan the time window, but the trigger
				// position and level lines are not updated, and vertical drags do nothing.
				bool isMonitorMode = InstrumentModeBehavior.GetMonitorMode(GraphFeatureController.View) == MonitorMode.Monitoring;

				GraphFeatureController.UpdatePersistenceState(false);
				// Horizontal drags pan the acquisition window. Vertical drags move the grabbed
				// channel handle by the pointer change and mark a channel offset change in
				// progress on the controller.
				if (GraphFeatureController.panHelper.PanDirection == PanDirection.Horizontal)
				{
					HorizontalPan(GraphFeatureController.GetPanDeltaInDivisions(GraphFeatureController.panHelper.GetPositionChange()));
					if (!isMonitorMode)
					{
						GraphFeatureController.UpdateTriggerPosition(GraphFeatureController.TriggerPositionInDivisions);
						GraphFeatureController.UpdateTriggerPositionLine(true);
					}
				}
				else if (GraphFeatureController.panHelper.PanDirection == PanDirection.Vertical)
				{
					if (!isMonitorMode)
					{
						GraphFeatureController.channelOffsetChangeInProgress = true;
						GraphFeatureController.UpdateHandlePanningWindow(GraphFeatureController.panHelper.GetPositionChange());
						GraphFeatureController.UpdateTriggerLevelLine(true);
					}
				}
			}
		}

		private sealed class XYTimeModeStrategy : TimeModeStrategy
		{
			private readonly DispatcherTimer hideOriginLineTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(0.3) };

			internal XYTimeModeStrategy(MsoGraphFeatureController graphFeatureController)
				: base(graphFeatureController)
			{
				this.hideOriginLineTimer.Tick += delegate
													 {
														 GraphFeatureController.View.XYVerticalOriginLine.Visible = false;
														 GraphFeatureController.View.XYHorizontalOriginLine.Visible = false;
														 this.hideOriginLineTimer.Stop();
													 };
			}

			internal override bool AlwaysHidesTriggerHandles
			{
				get { return true; }
			}

			internal override bool ShouldDisplayChannelHandle(IMsoAnalogChannel channel)
			{
				// In XY mode, only the supported XY channel, compared by reference, shows a handle
				// and a plot.
				return ReferenceEquals(channel, GraphFeatureController.SupportedXYChannel);
			}

			internal override bool ShouldDisplayChannelPlot(IMsoAnalogChannel channel)
			{
				return ReferenceEquals(channel, GraphFeatureController.SupportedXYChannel);
			}

			internal override void Zoom(int increment, MouseEventArgs e)
			{
				var xyChannel = this.GraphFeatureController.SupportedXYChannel;
				var horizontalSourceChannel = xyChannel.XSource.Channel;
				var verticalSourceChannel = xyChannel.YSource.Channel;
				GraphFeatureController.Instrument.UpdateHardwareWithAction(
					delegate
						{
							var horizontalDivisionPositionInUnits = this.GetMainGraphMouseEventHorizontalPositionInDivisions(e);
							var verticalDivisionPositionInUnits = this.GetMainGraphMouseEventVerticalPositionInDivisions(e);
							// Zooms both axes around the mouse point, then refreshes the vertical
							// handle from the model and sets the horizontal handle to the new
							// horizontal offset, so that the handles and origin lines match the
							// zoom.
							xyChannel.ZoomAroundDivisions(horizontalDivisionPositionInUnits, verticalDivisionPositionInUnits, increment);
							GraphFeatureController.UpdateVerticalChannelHandleFromModel(xyChannel);
							var hForChan = GraphFeatureController.horizontalHandleForChannel[xyChannel];
							hForChan.Handle.Position = xyChannel.HorizontalDivisionsOffset.CurrentValue;
							this.UpdateOriginLinePositionsAndMakeVisible(xyChannel);
							// Stopping and then starting the timer restarts the 0.3 s countdown,
							// so repeated wheel steps keep the lines visible until 0.3 s after the
							// last step.
							this.hideOriginLineTimer.Stop();
							this.hideOriginLineTimer.Start();
						},
					false);

				SfpAnalytics.Instance.UsedMso();
			}

			internal override void HorizontalPan(double deltaInDivisions)
			{
				// The offset change is marked in progress at once, and the delayed hardware update
				// clears the mark after writing.
				GraphFeatureController.channelOffsetChangeInProgress = true;
				var xyChannel = GraphFeatureController.SupportedXYChannel;
				var horizontalSourceChannel = xyChannel.XSource.Channel;
				// Value stemming from the data of the X channel must be subtracted from the Y channel offset value instead of added
				var newOffHorizontalOffset = GraphFeatureController.SupportedXYChannel.XSource.Channel.VerticalDivisionsOffset.CurrentValue - deltaInDivisions;
				// The same action sets the offset, redraws the axis and the graph, and shifts the
				// cursors. It runs immediately for feedback and runs again inside the delayed
				// hardware update.
				Action updateChannelOffsetAction = delegate
					{
						GraphFeatureController.SupportedXYChannel.UpdateHorizontalDivisionsOffset(newOffHorizontalOffset);
						GraphFeatureController.UpdateHorizontalAxis(false);
						GraphFeatureController.View.MixedGraph.Refresh();
						GraphFeatureController.cursorManager.AdjustCursorsBasedOnChannelOffset();
						GraphFeatureController.UpdateHorizontalAxis(true);
					};
				updateChannelOffsetAction();

				var controller = (MsoInstrumentController)GraphFeatureController.InstrumentController;
				// The delayed update repeats the action and then clears
				// channelOffsetChangeInProgress; the channel's averaging and persistence support
				// are passed as its two flags.
				controller.ScheduleHardwareUpdateAfterDelay(
					delegate
						{
							updateChannelOffsetAction();
							GraphFeatureController.channelOffsetChangeInProgress = false;
						}, xyChannel.SupportsAveraging, xyChannel.SupportsPersistence);

			}

			internal override void HandleMainGraphMouseMove(object sender, MouseEventArgs e)
			{
				GraphFeatureController.UpdatePersistenceState(false);
				// Unlike normal mode, the drag is not locked to one direction, so both the
				// horizontal and the vertical change apply on each move.
				double horizontalChange = GraphFeatureController.panHelper.GetDirectionalPositionChange(PanDirection.Horizontal);
				double verticalChange = GraphFeatureController.panHelper.GetDirectionalPositionChange(PanDirection.Vertical);
				var horizontalPanInDivisions = GraphFeatureController.GetPanDeltaInDivisions(horizontalChange + GraphFeatureController.panHelper.PanRemainderInDivisions);

				HorizontalPan(horizontalPanInDivisions);
				var xyChannel = GraphFeatureController.SupportedXYChannel;
				// Subtract 'horizontalPanInDiv' because dragging operation moves both 'X' and 'Y' channel offsets in the same direction
				GraphFeatureController.horizontalHandleForChannel[xyChannel].Handle.Position -= horizontalPanInDivisions;
				GraphFeatureController.channelOffsetChangeInProgress = true;

				// The vertical change moves the handle being dragged, and the origin lines then
				// follow both handles.
				GraphFeatureController.UpdateHandlePanningWindow(verticalChange);
				this.UpdateOriginLinePositionsAndMakeVisible(xyChannel);
			}

			/// <summary>
			/// Each origin line sits at the relative position of a handle: the vertical line at the
			/// horizontal handle's and the horizontal line at the vertical handle's.
			/// </summary>
			private void UpdateOriginLinePositionsAndMakeVisible(IMsoAnalogChannel xyChannel)
			{
				GraphFeatureController.View.XYVerticalOriginLine.Visible = true;
				GraphFeatureController.View.XYHorizontalOriginLine.Visible = true;
				GraphFeatureController.View.XYVerticalOriginLine.RelativeX = GraphFeatureController.horizontalHandleForChannel[xyChannel].Handle.RelativePosition;
				GraphFeatureController.View.XYHorizontalOriginLine.RelativeY = GraphFeatureController.verticalHandleForChannel[xyChannel].Handle.RelativePosition;
			}
		}

		#endregion
		private delegate double GetCursorPosition();
		private enum ThumbnailActionState { Idle, DragWindow, DragCursor, DragTrigger, HoverWindow, HoverCursor }
		/// <summary>
		/// Indeterminate matches neither branch of NormalTimeModeStrategy.HandleMainGraphMouseMove,
		/// so a move in that state only updates the persistence state there.
		/// </summary>
		private enum PanDirection { Vertical, Horizontal, Indeterminate }
	}
}
