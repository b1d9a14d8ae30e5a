using NationalInstruments.Controls.Primitives;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Controls.Graphs;
using NationalInstruments.SoftFrontPanel.Model;
using NationalInstruments.SoftFrontPanel.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Instrumentation;
using System.Windows;
using System.Windows.Input;
using Cursors = System.Windows.Input.Cursors;
using CursorType = NationalInstruments.SoftFrontPanel.Model.CursorType;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
   /// <summary>
   /// Handles making, updating, and positioning cursors.
   /// </summary>
   internal sealed class CursorManager : IGraphCursorFeatureController
   {
      private readonly IMsoInstrument instrument;
      private readonly MsoInstrumentView view;
      private readonly IDictionary<IChannel, IPlotInformation> plotForChannel;

      private readonly TimeCursorGroupInformation timeCursorGroupInformation;
      private readonly VoltageCursorGroupInformation voltageCursorGroupInformation;
      private readonly TrackCursorGroupInformation trackCursorGroupInformation;
      private readonly ManualCursorGroupInformation manualCursorGroupInformation;
      private readonly Dictionary<CursorType, CursorGroupInformation> cursorPairInformationForCursorType;

      private bool cursorPanInProgress;
      private Size lastPlotAreaSize;
      private Cursor nextMouseCursor;

      // The following dictionary stores the key of the correct Brush in our Dynamic Resource Dictionary XAML files for each CursorTerminal.
      private readonly Dictionary<CursorTerminalName, string> colorForCursorTerminal = new Dictionary<CursorTerminalName, string>()
      {
         {CursorTerminalName.Ch1, "Ch1MainBrush"},
         {CursorTerminalName.Ch2, "Ch2MainBrush"},
         {CursorTerminalName.Ch3, "Ch3MainBrush"},
         {CursorTerminalName.Ch4, "Ch4MainBrush"},
         {CursorTerminalName.Math1, "MathIndicatorBrush"},
         {CursorTerminalName.Math2, "MathIndicatorBrush"},
         {CursorTerminalName.Ref1, "Ref1MainBrush"},
         {CursorTerminalName.Ref2, "Ref2MainBrush"},
         {CursorTerminalName.Ref3, "Ref3MainBrush"},
         {CursorTerminalName.Ref4, "Ref4MainBrush"},
         {CursorTerminalName.XYMath, "XYMainBrush"},
         {CursorTerminalName.D0, "DigitalIndicatorBrush"},
         {CursorTerminalName.D1, "DigitalIndicatorBrush"},
         {CursorTerminalName.D2, "DigitalIndicatorBrush"},
         {CursorTerminalName.D3, "DigitalIndicatorBrush"},
         {CursorTerminalName.D4, "DigitalIndicatorBrush"},
         {CursorTerminalName.D5, "DigitalIndicatorBrush"},
         {CursorTerminalName.D6, "DigitalIndicatorBrush"},
         {CursorTerminalName.D7, "DigitalIndicatorBrush"}
      };
      /// <summary>
      /// Constructs an instance of the CursorManager class.
      /// </summary>
      /// <param name="instrument">The instrument with which to create cursors.</param>
      /// <param name="view">The MSO instrument view from the associated IMsoInstrumentController.</param>
      /// <param name="panInformation">The pan information to inject into the VoltageCursorInformation and TimeCursorInformation.</param>
      /// <param name="divisionInformation">The division information to inject into the TimeCursorInformation.</param>
      /// <param name="plotForChannel">A mapping of IChannels to their corresponding IPlotInformation. This indicates
      /// all the IPlots that an instance of TimeCursorInformation should hook up CursorHandle dragging and snap points.</param>
      /// <param name="plotOrderManager">The injectable plot order manager.</param>
      public CursorManager(IMsoInstrument instrument, MsoInstrumentView view, IPanInformation panInformation,
         IDivisionInformation divisionInformation, IDictionary<IChannel, IPlotInformation> plotForChannel,
         IDigitalPlotOrderManager plotOrderManager)
      {
         this.instrument = instrument;
         this.view = view;
         // A private copy, so AddPlot and RemovePlot never change the caller's dictionary. This
         // same instance is handed to the Time, Track and Manual groups, so plots added or removed
         // later are seen by them too. The Voltage group does not take it.
         this.plotForChannel = new Dictionary<IChannel, IPlotInformation>(plotForChannel);

         // These five indicators are shared by all four cursor groups. Only the active group is
         // made visible, so at most one group drives them at a time.
         var time1Indicator = new CursorIndicator(Strings.Cur1, 1, CursorIndicator.ValueWithSubordinateFormat);
         var time2Indicator = new CursorIndicator(Strings.Cur2, 2, CursorIndicator.ValueWithSubordinateFormat);
         var deltaXIndicator = new CursorIndicator(Strings.DeltaX, 0, CursorIndicator.SingleValueFormat);
         var deltaYIndicator = new CursorIndicator(Strings.DeltaY, 0, CursorIndicator.SingleValueFormat);
         var deltaTimeIndicator = new CursorIndicator(Strings.InverseDeltaX, 0, CursorIndicator.SingleValueFormat);

         this.timeCursorGroupInformation =
            new TimeCursorGroupInformation(
               this.view, this.instrument,
               time1Indicator, time2Indicator, deltaXIndicator, deltaYIndicator, deltaTimeIndicator,
               this.plotForChannel, plotOrderManager, divisionInformation);

         this.trackCursorGroupInformation =
            new TrackCursorGroupInformation(
               this.view, instrument,
               time1Indicator, time2Indicator, deltaXIndicator, deltaYIndicator, deltaTimeIndicator,
               this.plotForChannel, divisionInformation);

         this.voltageCursorGroupInformation =
            new VoltageCursorGroupInformation(
               this.view, this.instrument,
               time1Indicator, time2Indicator, deltaYIndicator,
               divisionInformation, panInformation);

         this.manualCursorGroupInformation =
            new ManualCursorGroupInformation(
               this.view, instrument,
               time1Indicator, time2Indicator, deltaXIndicator, deltaYIndicator, deltaTimeIndicator,
               this.plotForChannel, divisionInformation);

         // Every CursorType the model can report must have an entry here. Each lookup by the
         // active type throws KeyNotFoundException otherwise.
         this.cursorPairInformationForCursorType = new Dictionary<CursorType, CursorGroupInformation>
         {
            {CursorType.Time, this.timeCursorGroupInformation},
            {CursorType.Track, this.trackCursorGroupInformation},
            {CursorType.Voltage, this.voltageCursorGroupInformation},
            {CursorType.Manual, this.manualCursorGroupInformation}
         };
      }

      /// <summary>
      /// Updates the IPlot reference for hooking up dragging and snap points when BTC enabled.
      /// </summary>
      /// <param name="plotToAdd">The plot information of the plot to add.</param>
      void IGraphCursorFeatureController.AddPlot(IPlotInformation plotToAdd)
      {
         if (plotToAdd.Channel != null)
         {
            // Dictionary.Add throws if a plot for this channel is already registered. Plots with
            // no channel are ignored.
            plotForChannel.Add(plotToAdd.Channel, plotToAdd);
         }
      }

      /// <summary>
      /// Updates the IPlot reference for hooking up dragging and snap points when BTC enabled.
      /// </summary>
      /// <param name="plotToRemove">The plot information of the plot to remove.</param>
      void IGraphCursorFeatureController.RemovePlot(IPlotInformation plotToRemove)
      {
         if (plotToRemove.Channel != null)
         {
            // Removing a channel that is not present is a no-op.
            plotForChannel.Remove(plotToRemove.Channel);
         }
      }

      #region Public API
      /// <summary>
      /// Called by the IMsoInstrumentController in response to the main plota area size
      /// being changed. The cursor handle sizes need to be changed to avoid clipping the handles.
      /// </summary>
      public void UpdateCursorHandlesOnGraphResize()
      {
         var plotAreaSize = this.view.MixedGraph.GetPlotAreaSize();

         // Handles are relaid out only when the size actually changes. lastPlotAreaSize starts as
         // an empty Size, so the first call with a non-empty plot area always updates.
         if (!plotAreaSize.Equals(this.lastPlotAreaSize))
         {
            this.lastPlotAreaSize = plotAreaSize;
            // Update the handle sizes
            this.view.TimeCursor1Handle.Width = plotAreaSize.Width;
            // Time, Track and ManualX handles span the plot width, while Voltage and ManualY
            // handles span its height.
            this.view.TimeCursor2Handle.Width = plotAreaSize.Width;
            this.view.TrackCursor1Handle.Width = plotAreaSize.Width;
            this.view.TrackCursor2Handle.Width = plotAreaSize.Width;
            this.view.VoltageCursor1Handle.Height = plotAreaSize.Height;
            this.view.VoltageCursor2Handle.Height = plotAreaSize.Height;
            this.view.ManualCursorX1Handle.Width = plotAreaSize.Width;
            this.view.ManualCursorX2Handle.Width = plotAreaSize.Width;
            this.view.ManualCursorY1Handle.Height = plotAreaSize.Height;
            this.view.ManualCursorY2Handle.Height = plotAreaSize.Height;

            // Update the handle translation & on-screen positions accordingly
            this.view.TimeCursor1Handle.UpdateTranslateTransform();
            this.view.TimeCursor2Handle.UpdateTranslateTransform();
            this.view.TrackCursor1Handle.UpdateTranslateTransform();
            this.view.TrackCursor2Handle.UpdateTranslateTransform();
            this.view.VoltageCursor1Handle.UpdateTranslateTransform();
            this.view.VoltageCursor2Handle.UpdateTranslateTransform();
            this.view.ManualCursorX1Handle.UpdateTranslateTransform();
            this.view.ManualCursorX2Handle.UpdateTranslateTransform();
            this.view.ManualCursorY1Handle.UpdateTranslateTransform();
            this.view.ManualCursorY2Handle.UpdateTranslateTransform();
         }
      }

      /// <summary>
      /// Called by the IMsoInstrumentController when the cursors properties from the model need updated.
      /// Creates the cursors with their default values from the current values in the model if they do not
      /// exist, or refreshes their brushes if they already exist. Creates the cursor dictionary based on the
      /// current cursor group selected in the model. If the cursors are not enabled in the model, then this
      /// controls the cursors to hide themselves as well as their cursor indicators.
      /// </summary>
      public void UpdateCursorProperties()
      {
         // Always have to insert the items if Cursors are enabled (new items are inserted,
         // and handle they plot being changed)
         bool isEnabled = this.instrument.CursorCollection.Enabled.CurrentValue;
         CursorType currentCursorType = this.instrument.CursorCollection.ActiveCursorType.CurrentValue;
         CursorGroupInformation activeCursorPairInformation = cursorPairInformationForCursorType[currentCursorType];

         // Handle sizes are synced first, even when cursors are disabled, so later enabling starts
         // from the current plot area.
         UpdateCursorHandleSizesIfNeeded();
         if (isEnabled)
         {
            // The indicator list is rebuilt before positions are read, because
            // UpdateCursorsFromModel ends in UpdateIndicators, which writes into that list.
            UpdateIndicatorList();
            RefreshCursorBrushes();
            UpdateCursorsFromModel();
         }

         // Hide all cursors/indicators except for the active ones
         bool cursorVisible;
         foreach (CursorGroupInformation cursorPairInformation in this.cursorPairInformationForCursorType.Values)
         {
            // Only the group for the active type is shown. When cursors are disabled, every group
            // is hidden.
            cursorVisible = isEnabled && cursorPairInformation == activeCursorPairInformation;
            cursorPairInformation.UpdateVisibility(cursorVisible);
         }
         this.view.cursorIndicatorItemsControl.Visibility = isEnabled ? Visibility.Visible : Visibility.Collapsed;

         UpdateThumbnailPositionVisibility();
         UpdateSnapPointsAndLines();
      }

      /// <summary>
      /// Called by the IMsoInstrumentController when the cursor positions from the model need updated.
      /// Currently used when scrubbing the time values in the change cursor controls, and when the
      /// properties of the model are being updated.
      /// </summary>
      public void UpdateCursorsFromModel()
      {
         UpdateCursorHandleSizesIfNeeded();
         if (this.instrument.CursorCollection.Enabled.CurrentValue)
         {
            // Update based on the new model values
            GetCursorInformation(CursorNumber.cursor1).UpdateCursorFromModel();
            GetCursorInformation(CursorNumber.cursor2).UpdateCursorFromModel();

            UpdateIndicators();
         }
      }

      /// <summary>
      /// Called by the IMsoInstrumentController when the cursor indicator list needs to be updated.
      /// Will change the list of cursor indicators and reorder the indicators.
      /// </summary>
      public void UpdateIndicatorList()
      {
         CursorType activeCursorType = this.instrument.CursorCollection.ActiveCursorType.CurrentValue;
         CursorGroupInformation activeCursorPairInformation = this.cursorPairInformationForCursorType[activeCursorType];
         activeCursorPairInformation.UpdateIndicatorList();
      }

      /// <summary>
      /// Called by the IMsoInstrumentController when the cursor indicator values need to be updated.
      /// </summary>
      public void UpdateIndicators()
      {
         CursorType activeCursorType = this.instrument.CursorCollection.ActiveCursorType.CurrentValue;
         CursorGroupInformation activeCursorPairInformation = this.cursorPairInformationForCursorType[activeCursorType];
         activeCursorPairInformation.UpdateIndicators();
      }

      /// <summary>
      /// Resets the cursor based on the cursor number.
      /// </summary>
      /// <param name="cursorNumber">The cursor number of the cursor to reset.</param>
      public void ResetCursorPosition(CursorNumber cursorNumber)
      {
         UpdateCursorHandleSizesIfNeeded();
         GetCursorInformation(cursorNumber).ResetCursorPosition();
         // The instrument is refreshed after the reset so the new position is reflected outside
         // the graph.
         this.instrument.Refresh();
      }

      /// <summary>
      /// Called by the IMsoInstrumentController when the channel offset has changed. The cursors may need to be
      /// adjusted since the cursor positions are based upon the on-screen channel offset positions.
      /// </summary>
      public void AdjustCursorsBasedOnChannelOffset()
      {
         UpdateCursorHandleSizesIfNeeded();
         if (this.instrument.CursorCollection.Enabled.CurrentValue)
         {
            // Only voltage cursors and manual cursors are attached to the coarse graph.
            // Only track cursors need to be updated since they may not show up anymore
            // due to the active waveform changing.
            CursorType activeCursorType = this.instrument.CursorCollection.ActiveCursorType.CurrentValue;
            if (activeCursorType == CursorType.Voltage || activeCursorType == CursorType.Manual)
            {
               UpdateCursorsFromModel();
            }
            else if (activeCursorType == CursorType.Track)
            {
               var activeCursorPairInformation = this.cursorPairInformationForCursorType[activeCursorType];

               // These casts rely on the Track group holding TrackCursorInformation for both
               // cursors; anything else throws InvalidCastException.
               var trackCursor1Information = (TrackCursorInformation)activeCursorPairInformation.CursorInformation1;
               var trackCursor2Information = (TrackCursorInformation)activeCursorPairInformation.CursorInformation2;

               trackCursor1Information.UpdateCursorVoltageLineFromModel();
               trackCursor2Information.UpdateCursorVoltageLineFromModel();
            }
         }
      }

      /// <summary>
      /// Called by the IMsoInstrumentController when the vertical pan has changed. The Track and Voltage
      /// Cursors may need to be adjusted since the vertical position is based upon the on-screen channel offset positions.
      /// </summary>
      public void AdjustCursorsBasedOnVerticalPan()
      {
         UpdateCursorHandleSizesIfNeeded();
         if (this.instrument.CursorCollection.Enabled.CurrentValue)
         {
            CursorType activeCursorType = this.instrument.CursorCollection.ActiveCursorType.CurrentValue;
            var activeCursorPairInformation = this.cursorPairInformationForCursorType[activeCursorType];

            switch (activeCursorType)
            {
               case CursorType.Voltage:
                  // The casts require the Voltage group's cursors to be VoltageCursorInformation.
                  var voltageCursor1Information = (VoltageCursorInformation)activeCursorPairInformation.CursorInformation1;
                  var voltageCursor2Information = (VoltageCursorInformation)activeCursorPairInformation.CursorInformation2;

                  voltageCursor1Information.AdjustCursorPositionFromVerticalPan();
                  voltageCursor2Information.AdjustCursorPositionFromVerticalPan();
                  break;
               case CursorType.Track:
                  var trackCursor1Information = (TrackCursorInformation)activeCursorPairInformation.CursorInformation1;
                  var trackCursor2Information = (TrackCursorInformation)activeCursorPairInformation.CursorInformation2;

                  trackCursor1Information.UpdateCursorVoltageLineFromModel();
                  trackCursor2Information.UpdateCursorVoltageLineFromModel();
                  break;
               case CursorType.Manual:
                  // The manual cursor is attached to the main graph area and will automatically
                  // adjust as needed when the cursor positions change on the main area graph.
                  break;
               case CursorType.Time:
                  // The time cursor is attached to the main graph area and will automatically
                  // adjust as needed when the cursor positions change on the main area graph.
                  break;
            }
         }
      }

      /// <summary>
      /// Called when the Mouse Left Button is clicked, and did hit the graph element.
      /// </summary>
      public void OnCursorPositionChangeStarted()
      {
         // The flag gates OnCursorPositionChanged, so handle movement that was not started by a
         // press on the graph does not write back to the model.
         this.cursorPanInProgress = true;
         SfpAnalytics.Instance.UsedCursors();
      }

      /// <summary>
      /// Called when the Mouse Left Button is released (regardless of whether or not the mouse actually hit the graph).
      /// </summary>
      public void OnCursorPositionChangeCompleted()
      {
         // The refresh happens once per drag, on release, rather than on every move.
         this.cursorPanInProgress = false;
         this.instrument.Refresh();
      }

      /// <summary>
      /// Called when the cursor is changing position in response to a panning event.
      /// </summary>
      public void OnCursorPositionChanged(CursorNumber cursorNumber)
      {
         UpdateCursorHandleSizesIfNeeded();

         // Outside a drag the handle change is ignored and the model is left as is.
         if (this.cursorPanInProgress)
         {
            GetCursorInformation(cursorNumber).UpdateModelFromCursorHandles();
            UpdateIndicators();
         }
      }

      /// <summary>
      /// Called when the Cursor Thumb is receiving a pan event.
      /// </summary>
      /// <param name="cursorNumber">The Cursor Number of the cursor to update</param>
      /// <param name="positionInDivisions">The thumb's current position in divisions.</param>
      public void UpdateCursorPositionFromThumbnail(CursorNumber cursorNumber, double positionInDivisions)
      {
         UpdateCursorHandleSizesIfNeeded();
         // This throws InvalidCastException if the active cursor type's information is not a
         // VerticalCursorInformation.
         var verticalCursorInformation = (VerticalCursorInformation)GetCursorInformation(cursorNumber);
         verticalCursorInformation.UpdateModelFromThumbnailCursor(positionInDivisions); // does not move cursor handles!
         UpdateIndicators();                     // moves cursor handles!
      }

      internal void UpdateSnapPointsAndLines()
      {
         if (this.instrument.CursorCollection.Enabled.CurrentValue)
         {
            // GetAllActiveCursorsInformation throws if CursorNumber has a value other than cursor1
            // or cursor2.
            GetAllActiveCursorsInformation().ForEach(cursor => cursor.UpdateSnapPointsAndLines());
         }
      }

      internal Cursor GetMouseCursorForGraphPoint(Point hoverPoint)
      {
         if (!this.instrument.CursorCollection.Enabled.CurrentValue)
         {
            return null;
         }

         // nextMouseCursor is set when a cursor accepts a mouse down and cleared when one accepts
         // the mouse up. While it is set, the pointer keeps the shape chosen at the press, even if
         // it leaves the cursor line mid-drag.
         if (this.nextMouseCursor != null)
         {
            // don't check for cursor panning about to occur until
            // we're done with the guaranteed cursor pan for receiving the mouse click.
            return this.nextMouseCursor;
         }

         var activeCursorPairs = GetAllActiveCursorsInformation();
         var mousePositions = activeCursorPairs.Select(cursor => cursor.GetCursorPanInformation(hoverPoint)).ToList();
         // A result of -1 means no active cursor is under the point.
         int panCursorInformationIndex = CursorUtility.GetPannedCursorInformationIndex(mousePositions);

         if (panCursorInformationIndex != -1)
         {
            CursorPanInformation panInformation = mousePositions[panCursorInformationIndex];

            if (panInformation.PanType == CursorPanType.Center)
            {
               return Cursors.SizeAll;
            }
            else if (panInformation.PanType == CursorPanType.HorizontalLine)
            {
               return Cursors.SizeNS;
            }
            else if (panInformation.PanType== CursorPanType.VerticallLine)
            {
               return Cursors.SizeWE;
            }
            else
            {
               // Any other pan type falls back to the default pointer.
               return null;
            }
         }
         else
         {
            return null;
         }
      }

      internal bool TryReceiveMainGraphMouseDown(Point graphPoint)
      {
         var activeCursorPairs = GetAllActiveCursorsInformation();
         var mousePositions = activeCursorPairs.Select(cursor => cursor.GetCursorPanInformation(graphPoint)).ToList();
         int panCursorInformationIndex = CursorUtility.GetPannedCursorInformationIndex(mousePositions);

         if (panCursorInformationIndex != -1)
         {
            // The index can be used on activeCursorPairs because mousePositions was built from
            // that list in the same order.
            CursorInformation panningCursor = activeCursorPairs[panCursorInformationIndex];
            bool receivedEvent = panningCursor.ReceiveMouseDown(graphPoint);

            if (receivedEvent)
            {
               // The shape under the press point is captured here and then held until the matching
               // mouse up.
               nextMouseCursor = GetMouseCursorForGraphPoint(graphPoint);
            }

            return receivedEvent;
         }
         else
         {
            return false;
         }
      }

      internal bool TryReceiveMainGraphMouseMove(Point graphPoint)
      {
         var activeCursorPairs = GetAllActiveCursorsInformation();
         foreach (var cursor in activeCursorPairs)
         {
            // The first cursor that consumes the move wins, so cursor1 takes precedence when both
            // could respond.
            if (cursor.ReceiveMouseMove(graphPoint))
            {
               return true;
            }
         }

         return false;
      }

      internal bool TryReceiveMainGraphMouseUp(Point graphPoint)
      {
         var activeCursorPairs = GetAllActiveCursorsInformation();
         foreach (var cursor in activeCursorPairs)
         {
            if (cursor.ReceiveMouseUp(graphPoint))
            {
               // The held pointer shape is released only when a cursor consumes the up event. An
               // up event consumed by nothing leaves it in place.
               nextMouseCursor = null;
               return true;
            }
         }

         return false;
      }
      #endregion

      #region Private API

      private void UpdateThumbnailPositionVisibility()
      {
         bool isEnabled = this.instrument.CursorCollection.Enabled.CurrentValue;
         CursorType currentType = this.instrument.CursorCollection.ActiveCursorType.CurrentValue;
         var group = this.instrument.CursorCollection.ActiveCursorGroup;
         bool cursor1Visible = false;
         bool cursor2Visible = false;

         if (isEnabled)
         {
            // Thumbnail position markers exist only for Time and Track cursors; for other types,
            // or when disabled, both are collapsed. The active group must hold at least two
            // cursors.
            if (currentType == CursorType.Time || currentType == CursorType.Track)
            {
               cursor1Visible = group.Cursors[0].ShowInThumbnail;
               cursor2Visible = group.Cursors[1].ShowInThumbnail;
            }
         }

         this.view.Cursor1Position.Visibility = cursor1Visible ? Visibility.Visible : Visibility.Collapsed;
         this.view.Cursor2Position.Visibility = cursor2Visible ? Visibility.Visible : Visibility.Collapsed;
      }

      private CursorInformation GetCursorInformation(CursorNumber cursorNumber)
      {
         CursorType cursorType = this.instrument.CursorCollection.ActiveCursorType.CurrentValue;

         if (cursorNumber == CursorNumber.cursor1)
         {
            return this.cursorPairInformationForCursorType[cursorType].CursorInformation1;
         }
         else if (cursorNumber == CursorNumber.cursor2)
         {
            return this.cursorPairInformationForCursorType[cursorType].CursorInformation2;
         }
         else
         {
            // Only cursor1 and cursor2 have a mapping; any other CursorNumber value throws.
            throw new InstanceNotFoundException();
         }
      }

      private IList<CursorInformation> GetAllActiveCursorsInformation()
      {
         // Every CursorNumber value is visited in enum value order. This list has the same order
         // that TryReceiveMainGraphMouseMove and TryReceiveMainGraphMouseUp use for precedence.
         var values = Enum.GetValues(typeof(CursorNumber)).Cast<CursorNumber>();
         IList<CursorInformation> cursors = new List<CursorInformation>();

         foreach (CursorNumber cursorNumber in values)
         {
            cursors.Add(GetCursorInformation(cursorNumber));
         }

         return cursors;
      }


      private void RefreshCursorBrushes()
      {
         var group = this.instrument.CursorCollection.ActiveCursorGroup;
         var cursor1 = group.Cursors[0];
         var cursor2 = group.Cursors[1];

         // This throws KeyNotFoundException if a terminal has no entry in colorForCursorTerminal.
         string cursor1Color = this.colorForCursorTerminal[cursor1.Terminal.CurrentValue];
         string cursor2Color = this.colorForCursorTerminal[cursor2.Terminal.CurrentValue];

         SetCursorBrushColor("Cursor1Brush", cursor1Color);
         SetCursorBrushColor("Cursor2Brush", cursor2Color);
      }

      private void SetCursorBrushColor(string cursorBrushKey, string cursorBrushName)
      {
         // FindResource throws if the brush name is not found in the view's resources. The result
         // is stored under a fixed key in the shared DynamicResourceDictionary, so everything
         // bound to "Cursor1Brush" or "Cursor2Brush" picks up the new color.
         object colorResource = view.FindResource(cursorBrushName);
         DynamicResourceDictionary.Instance[cursorBrushKey] = colorResource;
      }

      private void UpdateCursorHandleSizesIfNeeded()
      {
         // This check runs at each entry point so handle sizes follow the plot area even when the
         // resize notification has not arrived yet.
         if (!this.view.MixedGraph.GetPlotAreaSize().Equals(this.lastPlotAreaSize))
         {
            UpdateCursorHandlesOnGraphResize();
         }
      }

      #endregion
   }
}
