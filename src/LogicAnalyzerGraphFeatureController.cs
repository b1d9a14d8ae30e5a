/*
 * Keeps the mixed graph's digital area in step with the instrument's digital channels and software
 * buses. Each signal gets one plot-information entry holding its plot, its draggable handle, its
 * attribute actions and its event commands, and per-type work is routed through a table keyed by
 * signal type. Model changes mostly only request a layout refresh, which can carry queued actions.
 * RefreshLogicAnalyzerGraph later applies all pending requests at once: it runs the queued
 * actions, places the handles, then sets the plot paddings from those handle positions. Dragging a
 * handle sets a shared drag field, re-runs that layout on each move so neighbouring signals can
 * swap order, and clears the field on release so every handle snaps back into place.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NationalInstruments.Controls;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.Controls.Rendering;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// Implements the interface methods explicitly, so calls from inside the class go through
    /// AsLogicAnalyzerGraphFeatureController.
    /// </summary>
    internal sealed class LogicAnalyzerGraphFeatureController :
        FeatureController<IMsoInstrument>,
        ILogicAnalyzerGraphFeatureController,
        ISoftwareBusController
    {
        /// <summary>
        /// Sentinel meaning "no handle is being dragged", so handleBeingDragged never has to be
        /// null.
        /// </summary>
        private static readonly Handle NoHandle = new Handle();

        internal const int LogicAnalyzerZIndex = 0;

        private readonly IMsoGraphController graphController;
        private readonly IDigitalPlotOrderManager plotOrderManager;
        private readonly ILogicAnalyzer logicAnalyzer;
        private readonly IDisplaySettings displaySettings;
        /// <summary>
        /// One entry per channel or bus shown on the graph. Most methods index this map directly,
        /// so a signal that was never added throws KeyNotFoundException.
        /// </summary>
        private readonly IDictionary<IMsoDigitalSignal, IPlotInformation> plotInformationForSignal =
            new Dictionary<IMsoDigitalSignal, IPlotInformation>();
        /// <summary>
        /// Filled once in the constructor with exactly two entries, DigitalChannel and SoftwareBus.
        /// Any other signal type would fail every lookup into this table.
        /// </summary>
        private readonly IDictionary<MsoDigitalSignalType, IDigitalSignalGraphMethods> signalMethodsForType;
        /// <summary>
        /// Holds the position event commands of every handle. ExclusivelyUpdatePlotLayoutWithAction
        /// builds its gate over this list, so AddSignal and RemoveSignal must keep it in step with
        /// the map.
        /// </summary>
        private readonly EventCommandList plotHandleEventHandlers = new EventCommandList(false);
        /// <summary>
        /// Actions queued by RequestLayoutRefreshWithAction. They run and are cleared at the start
        /// of the next forced layout refresh, before any positions are computed.
        /// </summary>
        private readonly IList<Action> deferredRefreshActions = new List<Action>();

        /// <summary>
        /// Set when a drag starts and reset to NoHandle only inside CompleteHandleInteraction.
        /// While it is set, RefreshHandlePositions leaves that handle where the user put it.
        /// </summary>
        private Handle handleBeingDragged = NoHandle;

        internal LogicAnalyzerGraphFeatureController(
            MsoInstrumentController msoInstrumentController,
            IMsoGraphController graphController,
            IDigitalPlotOrderManager plotOrderManager)
            : base(msoInstrumentController)
        {
            this.graphController = graphController;
            this.plotOrderManager = plotOrderManager;
            logicAnalyzer = Instrument.LogicAnalyzer;
            displaySettings = Instrument.DisplaySettings;

            // Gives each signal type its own creation, naming, sizing and line logic, so the rest
            // of the class stays type-agnostic.
            signalMethodsForType = new Dictionary<MsoDigitalSignalType, IDigitalSignalGraphMethods>
            {
                { MsoDigitalSignalType.DigitalChannel, new DigitalChannelGraphMethods(this) },
                { MsoDigitalSignalType.SoftwareBus, new SoftwareBusGraphMethods(this) }
            };
        }

        internal CursorManager CursorManager { get; set; }

        /// <summary>
        /// Stored on the graph's digital axis rather than in this class, so a setter call resizes
        /// the rendered groups directly.
        /// </summary>
        private double DigitalSignalHeight
        {
            get
            {
                return graphController.MixedGraph.DigitalAxis.GroupHeight;
            }
            set
            {
                graphController.MixedGraph.DigitalAxis.GroupHeight = value;
            }
        }

        /// <summary>
        /// Kept locally, unlike the other sizes. It starts at 0.0 and changes only through the
        /// PixelsBetweenDigitalSignals action; plots created earlier received whatever value it had
        /// at that time.
        /// </summary>
        private double DigitalSignalPadding { get; set; }

        private double BusLineHeight
        {
            get
            {
                return graphController.MixedGraph.DigitalAxis.SignalHeight;
            }
            set
            {
                graphController.MixedGraph.DigitalAxis.SignalHeight = value;
            }
        }

        private double BusLinePadding
        {
            get
            {
                return graphController.MixedGraph.DigitalAxis.SignalPadding;
            }
            set
            {
                graphController.MixedGraph.DigitalAxis.SignalPadding = value;
            }
        }

        /// <summary>
        /// Set by RequestLayoutRefresh and cleared by RefreshLogicAnalyzerGraph, so many requests
        /// between refreshes cost one layout pass.
        /// </summary>
        private bool ShouldRefreshDigitalPlotLayout { get; set; }

        /// <summary>
        /// Layout measures downward from half the graph's rendered height. For example, a graph 400
        /// px tall gives 200.
        /// </summary>
        private double TopOfGraticuleFromXAxisInPixels
        {
            get
            {
                return graphController.MixedGraph.ActualHeight / 2;
            }
        }

        /// <summary>
        /// Adds one pixel before halving. For example, a group height of 20 gives 10.5.
        /// </summary>
        private double HalfDigitalSignalPlotHeight
        {
            get
            {
                return (DigitalSignalHeight + 1) / 2.0;
            }
        }

        /// <summary>
        /// True from a handle's change-started event until its change-completed event.
        /// </summary>
        private bool HandleInteractionIsInProgress
        {
            get
            {
                return handleBeingDragged != NoHandle;
            }
        }

        /// <summary>
        /// Explicit interface members cannot be called on this directly, so this property exposes
        /// them through the interface.
        /// </summary>
        private ILogicAnalyzerGraphFeatureController AsLogicAnalyzerGraphFeatureController
        {
            get { return this; }
        }

        public override void InitializeComponentsInternal()
        {
            InitializeDigitalPlots();
        }
        
        #region ILogicAnalyzerGraphController interface methods

        /// <summary>
        /// Contributes no advanced-settings menu items and returns null.
        /// </summary>
        public override ReadOnlyCollection<Control> CollectAdvancedSettingsMenuItems()
        {
            return null;
        }
        /// <summary>
        /// Only acts on expanded software buses. A bus whose stacked lines are taller than the
        /// whole graph gets a handle of that full height, centred. Any other expanded bus has its
        /// handle reset to NaN height and Stretch alignment.
        /// </summary>
        public void UpdateBusHandleHeightForBusesTallerThanGraph(IMsoDigitalSignal signal)
        {
            if (signal is ISoftwareBus)
            {
                var bus = signal as ISoftwareBus;
                if (bus.Expanded.CurrentValue)
                {
                    var handle = plotInformationForSignal[signal].Handle;
                    var methods = signalMethodsForType[signal.Type.CurrentValue];
                    // For example, if the bus's offset step comes to 600 and the graph is 400
                    // tall, the handle becomes 600 high and centred on the graph.
                    var newHeight = methods.PlotOffsetStepForSignal(bus, DigitalSignalHeight, BusLineHeight, BusLinePadding);
                    if (newHeight > graphController.MixedGraph.ActualHeight)
                    {
                        handle.Height = newHeight;
                        handle.VerticalAlignment = VerticalAlignment.Center;
                    }
                    else
                    {
                        handle.Height = double.NaN; //default value
                        handle.VerticalAlignment = VerticalAlignment.Stretch; //default value
                    }
                }
            }
        }

        /// <summary>
        /// Pushes the mode to every plot currently shown. Dragging calls this to switch persistence
        /// off and on again.
        /// </summary>
        public void UpdatePersistenceMode(PhosphorMode newPhosphorMode)
        {
            foreach (var plotInformation in plotInformationForSignal.Values)
            {
                plotInformation.UpdatePersistenceMode(newPhosphorMode);
            }
        }

        public void UpdatePersistenceDuration(int newDurationInMilliseconds)
        {
            foreach (var plotInformation in plotInformationForSignal.Values)
            {
                plotInformation.UpdatePersistenceDuration(newDurationInMilliseconds);
            }
        }

        /// <summary>
        /// Lets a drag begin from the off-screen indicator instead of the handle itself. The handle
        /// passed in is the one stored for that signal.
        /// </summary>
        public void StartDragFromOffScreenIndicator(IMsoDigitalSignal signal, MouseEventArgs e)
        {
            var handle = plotInformationForSignal[signal].Handle;
            // Records the drag before the handle starts moving, so its first position-changed
            // event already passes the HandleInteractionIsInProgress check.
            StartHandleInteraction(handle);
            handle.StartDragging(e);
        }

        #endregion

        #region ISoftwareBusController interface methods

        void ISoftwareBusController.AddSoftwareBus(ISoftwareBus busToAdd)
        {
            AddSignal(busToAdd);
        }

        void ISoftwareBusController.RemoveSoftwareBus(ISoftwareBus busToRemove)
        {
            RemoveSignal(busToRemove);
        }

        /// <summary>
        /// Defers the line rebuild until the next layout refresh and also marks the layout dirty.
        /// </summary>
        void ISoftwareBusController.UpdateSoftwareBus(ISoftwareBus busToUpdate)
        {
            AsLogicAnalyzerGraphFeatureController.RequestLayoutRefreshWithAction(() =>
                {
                    AsLogicAnalyzerGraphFeatureController.UpdateSignalLines(busToUpdate);
                });
        }

        /// <summary>
        /// Rebuilds the bus lines right away, with no layout refresh.
        /// </summary>
        void ISoftwareBusController.UpdateSoftwareBusLines(ISoftwareBus busToUpdate)
        {
            AsLogicAnalyzerGraphFeatureController.UpdateSignalLines(busToUpdate);
        }
        
        #endregion

        #region Private ILogicAnalyzerGraphController interface methods

        void ILogicAnalyzerGraphFeatureController.RequestGraphRefresh()
        {
            graphController.RequestGraphRefresh();
        }

        void ILogicAnalyzerGraphFeatureController.RequestLayoutRefresh()
        {
            ShouldRefreshDigitalPlotLayout = true;
        }

        /// <summary>
        /// Queues the action and raises the layout flag, so the action runs at the start of the
        /// next forced layout refresh.
        /// </summary>
        void ILogicAnalyzerGraphFeatureController.RequestLayoutRefreshWithAction(Action action)
        {
            AsLogicAnalyzerGraphFeatureController.RequestLayoutRefresh();
            deferredRefreshActions.Add(action);
        }
        
        #endregion

        #region Private ILogicAnalyzer implementation

        IMsoDigitalSignal ILogicAnalyzerGraphFeatureController.SignalForHandle(Handle handle)
        {
            // Enumerable.Single throws if no entry, or more than one entry, holds this handle.
            var signalAndPlotInformation = plotInformationForSignal.Single(
                delegate(KeyValuePair<IMsoDigitalSignal, IPlotInformation> kvp) { return kvp.Value.Handle == handle; });
            var signal = signalAndPlotInformation.Key;
            return signal;
        }
        
        /// <summary>
        /// Works out visibility once and applies it to both the handle and the plot, so the two
        /// cannot disagree.
        /// </summary>
        void ILogicAnalyzerGraphFeatureController.UpdateSignalVisibility(IMsoDigitalSignal updatedSignal)
        {
            var methods = signalMethodsForType[updatedSignal.Type.CurrentValue];
            var plotInformation = plotInformationForSignal[updatedSignal];
            var visibility = methods.VisibilityForSignal(updatedSignal);
            plotInformation.UpdateHandleVisibility(visibility == Visibility.Visible);
            var isSignalVisible = visibility == Visibility.Visible;
            plotInformation.UpdatePlotVisibility(isSignalVisible, isSignalVisible);
        }

        void ILogicAnalyzerGraphFeatureController.UpdateSignalName(IMsoDigitalSignal updatedSignal)
        {
            var methods = signalMethodsForType[updatedSignal.Type.CurrentValue];
            var handle = plotInformationForSignal[updatedSignal].Handle;
            var name = methods.NameForSignal(updatedSignal);
            handle.Text = name;
            // Renaming a bus matters to time cursors bound to it by name. The indicators are
            // rebuilt only when at least one active cursor on the digital-bus terminal carries
            // this bus's current name.
            var bus = updatedSignal as ISoftwareBus;
            if (bus != null)
            {
                if (CursorManager != null)
                {
                    var cursorsOnThisBus = Instrument.CursorCollection.ActiveCursorGroup.Cursors
                        .OfType<ITimeCursor>()
                        .Where(c =>
                            c.Terminal.CurrentValue == CursorTerminalName.DigitalBus
                            && c.TerminalId.CurrentValue == bus.Name.CurrentValue);
                    if (cursorsOnThisBus.Any())
                    {
                        CursorManager.UpdateIndicatorList();
                        CursorManager.UpdateIndicators();
                    }
                }
            }
        }

        /// <summary>
        /// Casts the handle to BusHandle, so this only works for signals whose handle is a
        /// BusHandle. Otherwise it throws InvalidCastException.
        /// </summary>
        void ILogicAnalyzerGraphFeatureController.UpdateSignalLines(IMsoDigitalSignal updatedSignal)
        {
            var methods = signalMethodsForType[updatedSignal.Type.CurrentValue];
            var plotInformation = plotInformationForSignal[updatedSignal];
            var busHandle = (BusHandle)plotInformation.Handle;
            var lines = methods.LinesForSignal(updatedSignal);
            busHandle.Lines = lines;

            // Clears persisted traces, since traces drawn under the old lines would no longer
            // match.
            logicAnalyzer.ClearPersistence();
        }
        
        /// <summary>
        /// Copies the signal's expansion state to both the bus handle and the digital plot so they
        /// stay in step.
        /// </summary>
        void ILogicAnalyzerGraphFeatureController.UpdateBusExpansion(IMsoDigitalSignal updatedSignal)
        {
            var methods = signalMethodsForType[updatedSignal.Type.CurrentValue];
            var plotInformation = plotInformationForSignal[updatedSignal];
            var busHandle = (BusHandle)plotInformation.Handle;
            var mixedPlot = plotInformation.MixedPlot.DigitalPlot;
            var isExpanded = methods.SignalIsExpanded(updatedSignal);
            busHandle.IsExpanded = isExpanded;
            mixedPlot.IsExpanded = isExpanded;
        }

        /// <summary>
        /// Only changes the model and refreshes the instrument. The cast throws for anything that
        /// is not an ISoftwareBus.
        /// </summary>
        void ILogicAnalyzerGraphFeatureController.ToggleBusExpansion(IMsoDigitalSignal updatedSignal)
        {
            var bus = (ISoftwareBus)updatedSignal;
            Instrument.LogicAnalyzer.ToggleSoftwareBusExpansion(bus);
            Instrument.Refresh();
        }
        
        #endregion

        /// <summary>
        /// Applies pending layout requests in one go. If no request was made since the last call,
        /// this does nothing.
        /// </summary>
        internal void RefreshLogicAnalyzerGraph()
        {
            if (ShouldRefreshDigitalPlotLayout)
            {
                ForcePlotLayoutRefresh();

                // Cleared only after the refresh has run, so a request made during the refresh is
                // lost.
                ShouldRefreshDigitalPlotLayout = false;
            }
        }

        /// <summary>
        /// The per-channel action and command lists are folded into these main lists. That is why
        /// channels, unlike buses, are not announced through NotifyAddHandlers.
        /// </summary>
        protected override void CollectMainAttributesAndEventsLists(
            out AttributeActionList attributeActionList,
            out EventCommandList eventCommandList)
        {
            attributeActionList = new AttributeActionList();
            eventCommandList = new EventCommandList(false);
            InitializeMainAttributeActions(attributeActionList);
            InitializeMainEventHandlers(eventCommandList);
        }

        protected override void CollectSettingsAttributesAndEventsLists(
            out AttributeActionList attributeActionList,
            out EventCommandList eventCommandList)
        {
            attributeActionList = new AttributeActionList();
            eventCommandList = new EventCommandList(false);
        }
        
        /// <summary>
        /// Adds every channel in graph visual order. This must run before the main lists are
        /// collected, because those lists index plotInformationForSignal by channel.
        /// </summary>
        private void InitializeDigitalPlots()
        {
            plotOrderManager.ChannelsInGraphVisualOrder.ForEach(
                delegate (IMsoDigitalChannel digitalChannel) { AddSignal(digitalChannel); });
        }

        /// <summary>
        /// Channels use the default digital renderer pair and pass true for group persistence.
        /// Their handlers are not announced here, because they reach the main lists instead.
        /// </summary>
        private void AddSignal(IMsoDigitalChannel channelToAdd)
        {
            var rendererPair = graphController.DefaultDigitalPlotRendererPair;
            var plotInformation = InitializePlotFromSignal(channelToAdd, rendererPair, true);

            graphController.AddPlot(plotInformation);

            // Dictionary.Add throws ArgumentException if this channel is already present.
            plotInformationForSignal.Add(channelToAdd, plotInformation);

            plotHandleEventHandlers.Add(plotInformation.EventCommands);
        }

        /// <summary>
        /// Buses can arrive after setup. For that reason they are appended to the bus visual order
        /// and announced through NotifyAddHandlers, and they pass false for group persistence.
        /// </summary>
        private void AddSignal(ISoftwareBus busToAdd)
        {
            var rendererPair = graphController.DefaultBusPlotRendererPair;
            var plotInformation = InitializePlotFromSignal(busToAdd, rendererPair, false);

            graphController.AddPlot(plotInformation);

            plotInformationForSignal.Add(busToAdd, plotInformation);

            // Keeps the order manager's bus list in step with the map; the channel-based actions
            // loop over this list.
            plotOrderManager.BusesInGraphVisualOrder.Add(busToAdd);
            
            plotHandleEventHandlers.Add(plotInformation.EventCommands);
            NotifyAddHandlers(plotInformation.AttributeActions, plotInformation.EventCommands);
        }

        /// <summary>
        /// Undoes AddSignal for a bus in the same order, then forces a layout pass right away, so
        /// the remaining signals close the gap without waiting for RefreshLogicAnalyzerGraph.
        /// </summary>
        private void RemoveSignal(ISoftwareBus busToRemove)
        {
            var plotInformation = plotInformationForSignal[busToRemove];

            graphController.RemovePlot(plotInformation);

            plotInformationForSignal.Remove(busToRemove);

            plotOrderManager.BusesInGraphVisualOrder.Remove(busToRemove);
            
            plotHandleEventHandlers.Remove(plotInformation.EventCommands);
            ForcePlotLayoutRefresh();
            NotifyRemoveHandlers(plotInformation.AttributeActions, plotInformation.EventCommands);
        }

        /// <summary>
        /// Builds the plot, data descriptor and handle through the per-type methods, using the
        /// current display-setting pixel sizes. It then packs them with the signal's actions and
        /// commands into one plot-information object.
        /// </summary>
        private IPlotInformation InitializePlotFromSignal(
            IMsoDigitalSignal signal, DigitalPlotRendererPair rendererPair, bool groupCanPersist)
        {
            var methods = signalMethodsForType[signal.Type.CurrentValue];
            var debugTag = methods.DebugTagForSignal(signal);
            var mixedPlot = methods.CreateMixedPlotForSignal(signal, rendererPair, DigitalSignalPadding, debugTag);
            var dataDescriptor = methods.CreateDataDescriptorForSignal(signal);
            // Casts the group renderer, so the renderer pair must carry a DigitalPlotRenderer or
            // this throws InvalidCastException.
            var plotStroke = ((DigitalPlotRenderer)rendererPair.GroupRenderer).Stroke;
            var handle = methods.CreateHandleForSignal(signal,
                displaySettings.PixelsPerDigitalSignal.CurrentValue,
                displaySettings.PixelsPerBusLine.CurrentValue,
                displaySettings.PixelsBetweenBusLines.CurrentValue,
                plotStroke);
            var attributeActions = CollectAttributeActionsForSignal(signal, handle);
            var eventCommands = CollectEventCommandsForSignal(signal, handle);
            // Only channels are passed through as IMsoDigitalChannel. Buses get null here.
            var digitalChannel = (signal.Type.CurrentValue == MsoDigitalSignalType.DigitalChannel) ?
                (IMsoDigitalChannel)signal :
                null;
            var plotInformation = new DigitalSignalPlotInformation(digitalChannel,
                graphController.MixedGraph, mixedPlot, dataDescriptor,
                handle, attributeActions, eventCommands, groupCanPersist);
            return plotInformation;
        }

        /// <summary>
        /// Requires InitializeDigitalPlots to have run first, because the last block reads each
        /// channel's plot information from the map.
        /// </summary>
        private void InitializeMainAttributeActions(AttributeActionList attributeActionList)
        {
            var displaySettingsActions = CollectDisplaySettingsActions(displaySettings);
            attributeActionList.Add(displaySettingsActions);

            foreach (var channel in plotOrderManager.ChannelsInGraphVisualOrder)
            {
                // Copies the loop variable so each delegate keeps its own channel whatever foreach
                // capture rules the compiler applies.
                var closureChannel = channel;
                attributeActionList.Add(
                    closureChannel.NameAlias,
                    delegate()
                    {
                        // Renaming a channel changes the lines of every bus whose HasSource
                        // reports that channel, so those lines are rebuilt right away.
                        foreach (var bus in plotOrderManager.BusesInGraphVisualOrder)
                        {
                            if (bus.HasSource(closureChannel))
                            {
                                AsLogicAnalyzerGraphFeatureController.UpdateSignalLines(bus);
                            }
                        }
                        return;
                    });
                // Enabling or disabling a channel changes which signals take space, so the whole
                // layout is requested again.
                attributeActionList.Add(
                    closureChannel.Enabled,
                    delegate ()
                    {
                        AsLogicAnalyzerGraphFeatureController.RequestLayoutRefresh();
                        return;
                    });
            }
            {
                // Appends each channel's own attribute actions in visual order. The Select is
                // lazy, so the map lookups happen while ForEach runs.
                var channelActionLists =
                    plotOrderManager.ChannelsInGraphVisualOrder.Select(
                    (channel) =>
                    {
                        return plotInformationForSignal[channel].AttributeActions;
                    });
                channelActionLists.ForEach(
                    delegate(AttributeActionList channelActionList)
                    {
                        attributeActionList.Add(channelActionList);
                    });
            }
        }

        /// <summary>
        /// Combines every channel's event commands into the main list. Like the attribute actions,
        /// this needs the channel entries already in the map.
        /// </summary>
        private void InitializeMainEventHandlers(EventCommandList eventCommandList)
        {
            var channelEventCommandLists =
                plotOrderManager.ChannelsInGraphVisualOrder.Select(
                (channel) =>
                {
                    return plotInformationForSignal[channel].EventCommands;
                });
            channelEventCommandLists.ForEach(
                delegate(EventCommandList channelEventCommandList)
                {
                    eventCommandList.Add(channelEventCommandList);
                });
        }

        /// <summary>
        /// Each size setting first writes its new value into the axis property or padding field,
        /// then requests a layout. This way the next refresh measures with the new size.
        /// </summary>
        private AttributeActionList CollectDisplaySettingsActions(IDisplaySettings displaySettings)
        {
            var attributeActionList = new AttributeActionList();
            {
                // A graticule height change carries no value to store, so it only asks for a new
                // layout.
                var attribute = displaySettings.GraticuleHeight;
                attributeActionList.Add(
                    attribute,
                    () =>
                    {
                        AsLogicAnalyzerGraphFeatureController.RequestLayoutRefresh();
                    });
                var attribute2 = displaySettings.PixelsPerDigitalSignal;
                attributeActionList.Add(
                    attribute2,
                    () =>
                    {
                        UpdateDigitalSignalHeight(attribute2);
                        AsLogicAnalyzerGraphFeatureController.RequestLayoutRefresh();
                    });
                var attribute3 = displaySettings.PixelsBetweenDigitalSignals;
                attributeActionList.Add(
                    attribute3,
                    () =>
                    {
                        UpdateDigitalSignalPadding(attribute3);
                        AsLogicAnalyzerGraphFeatureController.RequestLayoutRefresh();
                    });
                var attribute4 = displaySettings.PixelsPerBusLine;
                attributeActionList.Add(
                    attribute4,
                    () =>
                    {
                        UpdateBusLineHeight(attribute4);
                        AsLogicAnalyzerGraphFeatureController.RequestLayoutRefresh();
                    });
                var attribute5 = displaySettings.PixelsBetweenBusLines;
                attributeActionList.Add(
                    attribute5,
                    () =>
                    {
                        UpdateBusLinePadding(attribute5);
                        AsLogicAnalyzerGraphFeatureController.RequestLayoutRefresh();
                    });
            }
            return attributeActionList;
        }
        
        /// <summary>
        /// Every signal reacts to DisplayPosition by requesting both a layout and a graph refresh.
        /// The per-type methods add the rest.
        /// </summary>
        private AttributeActionList CollectAttributeActionsForSignal(IMsoDigitalSignal signal, Handle handle)
        {
            var methods = signalMethodsForType[signal.Type.CurrentValue];
            var attributeActions = new AttributeActionList();
            attributeActions.Add(signal.DisplayPosition, () => {
                AsLogicAnalyzerGraphFeatureController.RequestLayoutRefresh();
                graphController.RequestGraphRefresh();
                return;
            });
            var typeSpecificActions = methods.CollectTypeSpecificAttributeActionsForSignal(signal, handle);
            attributeActions.Add(typeSpecificActions);
            return attributeActions;
        }

        /// <summary>
        /// Collects all event commands associated with the specified signal and handle.
        /// </summary>
        /// <param name="signal">The signal to collect event commands for.</param>
        /// <param name="handle">The handle that visually represents the specified signal.</param>
        /// <returns>A collection of event commands associated with the specified signal.</returns>
        private EventCommandList CollectEventCommandsForSignal(IMsoDigitalSignal signal, Handle handle)
        {
            var methods = signalMethodsForType[signal.Type.CurrentValue];
            
            var eventCommandList = new EventCommandList(false);
            eventCommandList.Add(
                RegisterEventCommand.CreateChangeStartedEventCommand(handle, OnHandlePositionChangeStarted));
            eventCommandList.Add(
                RegisterEventCommand.CreatePositionChangedEventCommand(
                    handle,
                    OnHandlePositionChangeContinued));
            eventCommandList.Add(
                RegisterEventCommand.CreateChangeCompletedEventCommand(handle, OnHandlePositionChangeCompleted));
            // Attached directly with += rather than through the event command list, so it is not
            // part of the list that plotHandleEventHandlers and the gate handle.
            handle.OffScreenChanged += delegate(object sender, EventArgs e)
            {
                UpdateOffScreenIndicator();
            };

            // Add the methods for dealing with type-specific actions
            var typeSpecificCommands = methods.CollectTypeSpecificEventCommandsForSignal(signal, handle);
            eventCommandList.Add(typeSpecificCommands);

            return eventCommandList;
        }

        /// <summary>
        /// Order matters here. Deferred actions may change lines or sizes, handle positions are
        /// computed from those, and plot paddings are then derived from the new handle positions.
        /// </summary>
        private void ForcePlotLayoutRefresh()
        {
            ExecuteDeferredRefreshActions();
            RefreshHandlePositions();
            RefreshPlotPositions();
        }

        /// <summary>
        /// Runs the actions in the order they were queued, then empties the queue so each action
        /// runs once.
        /// </summary>
        private void ExecuteDeferredRefreshActions()
        {
            foreach (var action in deferredRefreshActions)
            {
                action();
            }

            deferredRefreshActions.Clear();
        }

        /// <summary>
        /// Lays out every signal from scratch. Non-dragged handles are moved to their computed
        /// centre and offset, while the dragged handle keeps its pixel position and may trigger a
        /// reorder. A successful reorder refreshes the whole instrument once, after the loop.
        /// </summary>
        private void RefreshHandlePositions()
        {
            bool didSignalOrderChange = false;

            var signals = logicAnalyzer.DigitalSignals;
            var signalsWithNewPositions = CalculateLayout(signals);

            foreach (var signal in signals)
            {
                var handle = plotInformationForSignal[signal].Handle;
                // A dragged handle shouldn't update, or the two will fight, but still affect others
                if (handle == handleBeingDragged)
                {
                    // Overwrites the computed centre with where the user dropped the handle. The
                    // sort in CalculateNewLayout then sees its real position.
                    signalsWithNewPositions[signal].PlaceHandleAtPixelLocation(handle.Position);

                    var newSignalOrder = CalculateNewLayout(signalsWithNewPositions, signal);

                    didSignalOrderChange = logicAnalyzer.TryReorderSignals(
                        new ReadOnlyCollection<IMsoDigitalSignal>(newSignalOrder));
                }
                else
                {
                    handle.Position = signalsWithNewPositions[signal].CenterOfHandle;
                    handle.Offset = signalsWithNewPositions[signal].PlotOffset;
                }

                // Bus handle heights are only recalculated while nothing is being dragged.
                if (handleBeingDragged == NoHandle)
                {
                    UpdateBusHandleHeightForBusesTallerThanGraph(signal);
                }
            }

            // A drag or layout change can move handles past the border, so the indicator is
            // recomputed after every placement.
            UpdateOffScreenIndicator();

            if (didSignalOrderChange)
            {
                Instrument.Refresh();
            }
        }

        /// <summary>
        /// Shows the graph's off-screen indicator if at least one signal's handle is collapsed to
        /// the border; otherwise it hides it.
        /// </summary>
        private void UpdateOffScreenIndicator()
        {
            // Update the digital off screen indicator
            var isIndicatorVisible = false;
            foreach (var signal in logicAnalyzer.DigitalSignals)
            {
                var handle = plotInformationForSignal[signal].Handle;
                if (handle.OffScreen == HandleOffScreenVisibility.CollapseToBorder)
                {
                    isIndicatorVisible = true;
                }
            }
            graphController.UpdateDigitalOffscreenIndicatorVisibility(isIndicatorVisible);
        }

        /// <summary>
        /// Stacks signals downward from the graticule top. For example, with top 200, group height
        /// 20 and padding 4, the first handle centre is 200 - 0 - 14.5 = 185.5. If its offset step
        /// is 20, the running height becomes 24 and the next centre is 161.5.
        /// </summary>
        private IDictionary<IMsoDigitalSignal, PlotLayoutInformation> CalculateLayout(
            IList<IMsoDigitalSignal> signalsInDisplayPositionOrder)
        {
            var signalsWithNewPositions = new Dictionary<IMsoDigitalSignal, PlotLayoutInformation>();

            var currentHeight = 0.0;

            // The handle centre uses the same half-height for every signal, whatever its data
            // height. Only the running total grows by each signal's own step plus padding.
            var halfSignalHeight = HalfDigitalSignalPlotHeight + DigitalSignalPadding;

            foreach (var signal in signalsInDisplayPositionOrder)
            {
                var signalMethods = signalMethodsForType[signal.Type.CurrentValue];

                var signalHeight = halfSignalHeight;
                var handleCenter =
                    TopOfGraticuleFromXAxisInPixels
                    - currentHeight
                    - signalHeight;

                var signalDataHeight =
                    signalMethods.PlotOffsetStepForSignal(signal, DigitalSignalHeight, BusLineHeight, BusLinePadding);
                var signalOffsetStep = signalDataHeight + DigitalSignalPadding;
                currentHeight += signalOffsetStep;
                
                // y = (h - m) / 2
                var normalizedHeightAboveCenter = (DigitalSignalHeight - signalDataHeight) / 2.0;
                // The third value becomes the handle's Offset. For a group height of 20 and data
                // height 60, it is (20 - 60) / 2 = -20; a signal whose data height equals the
                // group height gets 0.
                var plotLayoutInfo = new PlotLayoutInformation(handleCenter, signalOffsetStep, normalizedHeightAboveCenter);
                signalsWithNewPositions.Add(signal, plotLayoutInfo);
            }

            return signalsWithNewPositions;
        }

        /// <summary>
        /// Each signal's half-extent is a quarter of PixelsPerDigitalSignal, so centres overlap
        /// when they are within half that value. For example, 20 pixels gives a 5 px half-extent,
        /// and centres 185.5 and 182 overlap.
        /// </summary>
        private bool DoDigitalSignalsOverlap(double firstSignalCenter, double secondSignalCenter)
        {
            var digitalSignalHeightMinusPadding = (displaySettings.PixelsPerDigitalSignal.CurrentValue) / 2;
            var firstSignalTop = firstSignalCenter + (digitalSignalHeightMinusPadding / 2);
            var firstSignalBottom = firstSignalCenter - (digitalSignalHeightMinusPadding / 2);
            var secondSignalTop = secondSignalCenter + (digitalSignalHeightMinusPadding / 2);
            var secondSignalBottom = secondSignalCenter - (digitalSignalHeightMinusPadding / 2);

            var doesFirstSignalOverlapSecondSignal =
                firstSignalTop >= secondSignalBottom
                && firstSignalBottom <= secondSignalTop;
            var doesSecondSignalOverlapFirstSignal =
                secondSignalTop >= firstSignalBottom
                && secondSignalBottom <= firstSignalTop;

            return doesFirstSignalOverlapSecondSignal || doesSecondSignalOverlapFirstSignal;
        }

        /// <summary>
        /// Sorts by handle centre from highest to lowest, which is top to bottom in this coordinate
        /// space. The dragged signal then swaps with the neighbour above it if they overlap, and
        /// with the neighbour below if they overlap.
        /// </summary>
        private IList<IMsoDigitalSignal> CalculateNewLayout(
            IDictionary<IMsoDigitalSignal, PlotLayoutInformation> signalsWithNewPositions,
            IMsoDigitalSignal signalBeingDragged)
        {
            var signalsToReorder = signalsWithNewPositions
                .OrderByDescending(signalAndLayoutInfo => signalAndLayoutInfo.Value)
                .ToList();
            var draggedSignalInfo = new KeyValuePair<IMsoDigitalSignal, PlotLayoutInformation>(
                signalBeingDragged, signalsWithNewPositions[signalBeingDragged]);
            // KeyValuePair equality compares the key and the same PlotLayoutInformation reference,
            // so this finds the entry taken from the dictionary.
            var indexOfSignalBeingDragged = signalsToReorder.IndexOf(draggedSignalInfo);
            // For example, if A sits at 185.5 and B is dragged to 182, the sort gives [A, B]. B's
            // index is 1 and the two overlap, so the order becomes [B, A].
            if (indexOfSignalBeingDragged > 0)
            {
                var previousSignalInfo = signalsToReorder[indexOfSignalBeingDragged - 1];
                if (DoDigitalSignalsOverlap(
                    draggedSignalInfo.Value.CenterOfHandle, previousSignalInfo.Value.CenterOfHandle))
                {
                    signalsToReorder[indexOfSignalBeingDragged - 1] = draggedSignalInfo;
                    signalsToReorder[indexOfSignalBeingDragged] = previousSignalInfo;
                }
            }
            if (indexOfSignalBeingDragged < signalsToReorder.Count - 1)
            {
                var nextSignalInfo = signalsToReorder[indexOfSignalBeingDragged + 1];
                if (DoDigitalSignalsOverlap(
                    draggedSignalInfo.Value.CenterOfHandle, nextSignalInfo.Value.CenterOfHandle))
                {
                    signalsToReorder[indexOfSignalBeingDragged + 1] = draggedSignalInfo;
                    signalsToReorder[indexOfSignalBeingDragged] = nextSignalInfo;
                }
            }

            var newOrder = signalsToReorder
                .Select(signalAndLayoutInfo => signalAndLayoutInfo.Key)
                .ToList();
            return newOrder;
        }

        /// <summary>
        /// Turns handle positions into plot paddings, walking only the enabled signals in visual
        /// order. Each plot's group padding is chosen so its group centre lines up with its handle,
        /// counting the space already used by the plots above.
        /// </summary>
        private void RefreshPlotPositions()
        {
            var currentHeight = 0.0;
            var allSignals = plotOrderManager.AllEnabledSignalsInGraphVisualOrder;
            foreach (var signal in allSignals)
            {
                var signalMethods = signalMethodsForType[signal.Type.CurrentValue];

                var handle = plotInformationForSignal[signal].Handle;
                var plot = plotInformationForSignal[signal].MixedPlot.DigitalPlot;

                // For example, with top 200 and a handle at 185.5 with nothing above, this is
                // 14.5. Subtracting the half height of 10.5 gives a padding of 4, and the used
                // space becomes 4 + 20 = 24.
                var handleCenter =
                    TopOfGraticuleFromXAxisInPixels
                    - handle.Position
                    - currentHeight;

                // group padding determines the vertical center of the group of bus lines
                var newGroupPadding = handleCenter - HalfDigitalSignalPlotHeight;
                plot.GroupPadding = newGroupPadding;

                var signalDataHeight =
                    signalMethods.PlotOffsetStepForSignal(signal, DigitalSignalHeight, BusLineHeight, BusLinePadding);
                // Adds the padding just set rather than a fixed value. A dragged handle therefore
                // shifts the plots below it by the same amount.
                currentHeight += plot.GroupPadding + signalDataHeight;
            }
        }

        private void UpdateDigitalSignalHeight(IDoubleAttribute updatedSignalHeight)
        {
            DigitalSignalHeight = updatedSignalHeight.CurrentValue;
        }

        private void UpdateDigitalSignalPadding(IDoubleAttribute updatedSignalSpacing)
        {
            DigitalSignalPadding = updatedSignalSpacing.CurrentValue;
        }

        private void UpdateBusLineHeight(IDoubleAttribute updatedBusLineHeight)
        {
            BusLineHeight = updatedBusLineHeight.CurrentValue;
        }

        private void UpdateBusLinePadding(IDoubleAttribute updatedBusLineSpacing)
        {
            BusLinePadding = updatedBusLineSpacing.CurrentValue;
        }

        /// <summary>
        /// Sets the drag field when the handle starts to move.
        /// </summary>
        private void OnHandlePositionChangeStarted(object sender, EventArgs e)
        {
            var handle = (Handle)sender;
            StartHandleInteraction(handle);
        }

        /// <summary>
        /// Position changes reported while no drag is in progress are ignored, so only user drags
        /// re-run the layout.
        /// </summary>
        private void OnHandlePositionChangeContinued(object sender, ValueChangedEventArgs<double> e)
        {
            var handle = (Handle)sender;
            if (HandleInteractionIsInProgress)
            {
                ContinueHandleInteraction(handle);
            }
        }

        private void OnHandlePositionChangeCompleted(object sender, EventArgs e)
        {
            var handle = (Handle)sender;
            CompleteHandleInteraction(handle);
        }

        private void StartHandleInteraction(Handle handleBeingDragged)
        {
            this.handleBeingDragged = handleBeingDragged;
        }

        /// <summary>
        /// Re-lays out and redraws on every move inside the gate, then requests the phosphor mode
        /// for "persistence off" so the moving plot leaves no trail.
        /// </summary>
        private void ContinueHandleInteraction(Handle handleBeingDragged)
        {
            ExclusivelyUpdatePlotLayoutWithAction(() =>
                {
                    ForcePlotLayoutRefresh();
                    ForceGraphRefresh();
                });
            var newPhosphorMode = graphController.GetPhosphorMode(false);
            UpdatePersistenceMode(newPhosphorMode);
        }

        /// <summary>
        /// The drag field is cleared inside the gate before the layout pass, so this pass also
        /// snaps the released handle to its slot and resizes bus handles. Persistence then goes
        /// back to the user's setting.
        /// </summary>
        private void CompleteHandleInteraction(Handle handleBeingDragged)
        {
            ExclusivelyUpdatePlotLayoutWithAction(() =>
                {
                    this.handleBeingDragged = NoHandle;
                    ForcePlotLayoutRefresh();
                    ForceGraphRefresh();
                });
            var persistenceEnabled = Instrument.DisplaySettings.PersistenceEnabled.CurrentValue;
            var newPhosphorMode = graphController.GetPhosphorMode(persistenceEnabled);
            UpdatePersistenceMode(newPhosphorMode);
        }
        
        private void ForceGraphRefresh()
        {
            graphController.ForceGraphRefresh();
        }

        /// <summary>
        /// The gate is built over every handle's position event commands and disposed as soon as
        /// the action returns, even if the action throws.
        /// </summary>
        private void ExclusivelyUpdatePlotLayoutWithAction(Action updatePlotLayout)
        {
            using (var eventRegistrarGate = new EventRegistrarGate(plotHandleEventHandlers))
            {
                updatePlotLayout();
            }
        }

        //Keep track where the handles are supposed to be
        private sealed class PlotLayoutInformation : IComparable
        {
            /// <summary>
            /// Holds a signal's computed handle centre, its offset step (stored as PlotHeight) and
            /// its handle offset (stored as PlotOffset). Only the centre can change later.
            /// </summary>
            internal PlotLayoutInformation(
                double centerOfHandle, double plotHeight, double plotOffset)
            {
                CenterOfHandle = centerOfHandle;
                PlotHeight = plotHeight;
                PlotOffset = plotOffset;
            }

            internal double CenterOfHandle { get; set; }

            internal double PlotHeight { get; private set; }

            internal double PlotOffset { get; private set; }

            /// <summary>
            /// Orders by handle centre alone. The cast throws for any other type, which is what the
            /// descending sort in CalculateNewLayout relies on.
            /// </summary>
            public int CompareTo(object obj)
            {
                var objSignalLayout = (PlotLayoutInformation)obj;
                return CenterOfHandle.CompareTo(objSignalLayout.CenterOfHandle);
            }

            /// <summary>
            /// Used for the dragged signal only, so its layout entry reflects the user's pixel
            /// position before reordering.
            /// </summary>
            internal void PlaceHandleAtPixelLocation(double newCenterOfHandle)
            {
                CenterOfHandle = newCenterOfHandle;
            }
        }
    }
}
