/*
 * Adapts a software-bus digital signal to the logic analyzer graph by implementing
 * IDigitalSignalGraphMethods. Each interface method casts the incoming signal to ISoftwareBus and
 * reads the bus's current attribute values to build names, label lines, visibility, row height, a
 * handle, a plot or a data descriptor. The attribute actions it collects route later changes of
 * those attributes back to the shared feature controller. Clicks on the bus handle are mapped back
 * to a signal by the controller, which then toggles expansion. The controller passed at
 * construction is the only state, so one instance can serve every software bus.
 */
using System.Linq;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Primitives;
using NationalInstruments.Controls.Rendering;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;
using NationalInstruments.SoftFrontPanel.Resources;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    // NOTE: This class can be used by any instrument inheriting from MsoInstrumentView to handle digital signals
    // whose type is software bus. All methods in this class are defined specifically for software bus handling.
    internal sealed class SoftwareBusGraphMethods : IDigitalSignalGraphMethods
    {
        /// <summary>
        /// The controller is kept for the attribute actions and the click handler, which call back
        /// into it after this object has handed out its results.
        /// </summary>
        internal SoftwareBusGraphMethods(ILogicAnalyzerGraphFeatureController logicAnalyzerGraphController)
        {
            _logicAnalyzerGraphController = logicAnalyzerGraphController;
        }

        string IDigitalSignalGraphMethods.NameForSignal(IMsoDigitalSignal signal)
        {
            // The cast throws InvalidCastException when the signal is not a software bus, so
            // callers must dispatch only software-bus signals here.
            ISoftwareBus softwareBus = SignalAsSoftwareBus(signal);
            return softwareBus.NameAlias.CurrentValue;
        }

        IEnumerable<string> IDigitalSignalGraphMethods.LinesForSignal(IMsoDigitalSignal signal)
        {
            ISoftwareBus softwareBus = SignalAsSoftwareBus(signal);
            // Select is deferred, so the channel names are read each time the sequence is
            // enumerated rather than when this method returns.
            return softwareBus.DigitalChannels.Select(c => c.NameAlias.CurrentValue);
        }

        Visibility IDigitalSignalGraphMethods.VisibilityForSignal(IMsoDigitalSignal signal)
        {
            ISoftwareBus softwareBus = SignalAsSoftwareBus(signal);
            // A disabled bus is collapsed, so it takes no layout space, rather than merely hidden.
            Visibility visibility = softwareBus.Enabled.CurrentValue ? Visibility.Visible : Visibility.Collapsed;
            return visibility;
        }

        bool IDigitalSignalGraphMethods.SignalIsExpanded(IMsoDigitalSignal signal)
        {
            ISoftwareBus softwareBus = SignalAsSoftwareBus(signal);
            return softwareBus.Expanded.CurrentValue;
        }

        string IDigitalSignalGraphMethods.DebugTagForSignal(IMsoDigitalSignal signal)
        {
            ISoftwareBus softwareBus = SignalAsSoftwareBus(signal);
            // Produces the bus name followed by the bus type in parentheses, used as the plot
            // label in CreateMixedPlotForSignal.
            return string.Format("{0} ({1})", softwareBus.NameAlias.CurrentValue, softwareBus.BusType);
        }

        double IDigitalSignalGraphMethods.PlotOffsetStepForSignal(
            IMsoDigitalSignal signal, double digitalSignalHeight, double busLineHeight, double busLinePadding)
        {
            ISoftwareBus softwareBus = SignalAsSoftwareBus(signal);
            double totalHeight = digitalSignalHeight;
            double signalLinesHeight = 0;

            // A collapsed bus uses only the signal row; an expanded one adds one line plus padding
            // per channel.
            if (softwareBus.Expanded.CurrentValue)
            {
                // Example: with a signal height of 20, line height 10, padding 2 and 3 channels,
                // the step is 20 + 3 × 12 = 56 when expanded and 20 when collapsed.
                signalLinesHeight = (softwareBus.DigitalChannels.Count) * (busLineHeight + busLinePadding);
            }

            return totalHeight + signalLinesHeight;
        }

        Handle IDigitalSignalGraphMethods.CreateHandleForSignal(
            IMsoDigitalSignal signal, double digitalSignalHeight, double busLineHeight, double busLinePadding, Brush strokeColor)
        {
            ISoftwareBus softwareBus = SignalAsSoftwareBus(signal);
            // Same channel-name query as LinesForSignal, giving the handle one label per channel.
            IEnumerable<string> labelNames = softwareBus.DigitalChannels.Select(c => c.NameAlias.CurrentValue);
            // The handle gets the same signal height, line height and padding that
            // PlotOffsetStepForSignal uses, so its expanded label lines occupy the height computed
            // there.
            BusHandle busHandle = new BusHandle
            {
                Fill = strokeColor,
                ArrowDirection = ArrowDirection.Right,
                Text = softwareBus.NameAlias.CurrentValue,
                PositionMode = HandlePositionMode.Relative,
                HandleTooltipTitle = Strings.TooltipVerticalPosition,
                LockRangeEnds = true,
                IsExpanded = softwareBus.Expanded.CurrentValue,
                Lines = labelNames,
                SignalHeight = digitalSignalHeight,
                LineHeight = busLineHeight,
                LinePadding = busLinePadding,
            };
            return busHandle;
        }

        MixedPlot IDigitalSignalGraphMethods.CreateMixedPlotForSignal(
            IMsoDigitalSignal signal, DigitalPlotRendererPair rendererPair, double groupPadding, string debugTag)
        {
            ISoftwareBus softwareBus = SignalAsSoftwareBus(signal);
            // The plot's expansion state is copied from the bus once here; later changes reach the
            // graph through the Expanded action in CollectTypeSpecificAttributeActionsForSignal.
            DigitalPlot digitalPlot = new DigitalPlot
            {
                DisplayMode = DigitalPlotDisplayMode.ExpandableCompact,
                GroupRenderer = rendererPair.GroupRenderer,
                GroupPadding = groupPadding,
                SignalRenderer = rendererPair.SignalRenderer,
                IsExpanded = softwareBus.Expanded.CurrentValue
            };

            var mixedPlot = new MixedPlot { DigitalPlot = digitalPlot };
            var plot = (IPlot)mixedPlot;
            // Visibility follows Enabled with the same rule as VisibilityForSignal.
            plot.Visibility = softwareBus.Enabled.CurrentValue ? Visibility.Visible : Visibility.Collapsed;
            plot.Label = debugTag;

            return mixedPlot;
        }

        object IDigitalSignalGraphMethods.CreateDataDescriptorForSignal(IMsoDigitalSignal signal)
        {
            ISoftwareBus softwareBus = SignalAsSoftwareBus(signal);
            return new DecodedSoftwareBusData(softwareBus);
        }

        // clients pass signal for type checking
        AttributeActionList IDigitalSignalGraphMethods.CollectTypeSpecificAttributeActionsForSignal(
            IMsoDigitalSignal signal, Handle handle)
        {
            ISoftwareBus softwareBus = SignalAsSoftwareBus(signal);
            var attributeActions = new AttributeActionList();
            // Each entry binds a model attribute to the controller call that should run when that
            // attribute changes.
            attributeActions.Add(softwareBus.Enabled,
                () => _logicAnalyzerGraphController.UpdateSignalVisibility(softwareBus));
            // An expansion change passes the expansion update as an action to the layout refresh
            // request, then asks for a graph refresh.
            attributeActions.Add(softwareBus.Expanded, () => {
                _logicAnalyzerGraphController.RequestLayoutRefreshWithAction(() =>
                    _logicAnalyzerGraphController.UpdateBusExpansion(softwareBus));
                _logicAnalyzerGraphController.RequestGraphRefresh();
            });
            // Decoded data, timestamp indices and raw samples only affect the drawn trace, so they
            // need just a redraw.
            attributeActions.Add(softwareBus.DecodedData, _logicAnalyzerGraphController.RequestGraphRefresh);
            attributeActions.Add(softwareBus.DecodedTimestampIndices, _logicAnalyzerGraphController.RequestGraphRefresh);
            attributeActions.Add(softwareBus.DigitalSamples, _logicAnalyzerGraphController.RequestGraphRefresh);
            attributeActions.Add(softwareBus.NameAlias,
                () => _logicAnalyzerGraphController.UpdateSignalName(softwareBus));
            return attributeActions;
        }

        // clients pass signal for type checking
        EventCommandList IDigitalSignalGraphMethods.CollectTypeSpecificEventCommandsForSignal(
            IMsoDigitalSignal signal, Handle handle)
        {
            var commandList = new EventCommandList(false);
            // The click handler resolves the signal from the handle at click time, so the lambda
            // does not capture this particular bus.
            commandList.Add(RegisterEventCommand.CreateClickEventCommand(handle, OnBusHandleClicked));
            return commandList;
        }

        #region Utility Methods

        private static ISoftwareBus SignalAsSoftwareBus(IMsoDigitalSignal digitalSignal)
        {
            return (ISoftwareBus) digitalSignal;
        }

        #endregion

        #region Event Handlers

        private void OnBusHandleClicked(object sender, RoutedEventArgs e)
        {
            // The sender is cast to Handle, so this handler must only be registered on handles.
            var handle = (Handle)sender;
            IMsoDigitalSignal signal = _logicAnalyzerGraphController.SignalForHandle(handle);
            _logicAnalyzerGraphController.ToggleBusExpansion(signal);
        }

        #endregion

        private readonly ILogicAnalyzerGraphFeatureController _logicAnalyzerGraphController;
    }
}
