/*
 * Adapts single digital channels to the digital-signal graph interface. Each method casts the
 * incoming signal to a digital channel and reads its name alias, name, enabled flag, data and
 * timestamps. From these it builds the pieces the graph needs for one signal: a handle, a mixed
 * plot, a data descriptor and a list of reactions to attribute changes. The controller passed to
 * the constructor is used only inside those reactions, which call back into it when the channel's
 * enabled state, data or alias changes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Rendering;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;
using NationalInstruments.SoftFrontPanel.Resources;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal sealed class DigitalChannelGraphMethods : IDigitalSignalGraphMethods
    {
        /// <summary>
        /// Target of the attribute-change callbacks built in
        /// CollectTypeSpecificAttributeActionsForSignal; not otherwise read.
        /// </summary>
        private readonly ILogicAnalyzerGraphFeatureController logicAnalyzerGraphController;

        internal DigitalChannelGraphMethods(ILogicAnalyzerGraphFeatureController logicAnalyzerGraphController)
        {
            this.logicAnalyzerGraphController = logicAnalyzerGraphController;
        }

        /// <summary>
        /// The user-visible label is the alias, not the hardware name; DebugTagForSignal returns
        /// the hardware name instead.
        /// </summary>
        string IDigitalSignalGraphMethods.NameForSignal(IMsoDigitalSignal signal)
        {
            IMsoDigitalChannel msoDigitalChannel = SignalAsMsoDigitalChannel(signal);
            return msoDigitalChannel.NameAlias.CurrentValue;
        }

        IEnumerable<string> IDigitalSignalGraphMethods.LinesForSignal(IMsoDigitalSignal signal)
        {
            // Throws for any signal, so this implementation cannot be asked for lines.
            throw new NotSupportedException();
        }

        Visibility IDigitalSignalGraphMethods.VisibilityForSignal(IMsoDigitalSignal signal)
        {
            IMsoDigitalChannel msoDigitalChannel = SignalAsMsoDigitalChannel(signal);
            // Collapsed rather than Hidden, so a disabled channel also gives up its layout space.
            Visibility visibility = (msoDigitalChannel.Enabled.CurrentValue) ? Visibility.Visible : Visibility.Collapsed;
            return visibility;
        }

        bool IDigitalSignalGraphMethods.SignalIsExpanded(IMsoDigitalSignal signal)
        {
            // Throws for any signal, so callers must not query expansion through this
            // implementation.
            throw new NotSupportedException();
        }

        string IDigitalSignalGraphMethods.DebugTagForSignal(IMsoDigitalSignal signal)
        {
            IMsoDigitalChannel msoDigitalChannel = SignalAsMsoDigitalChannel(signal);
            return msoDigitalChannel.Name.CurrentValue;
        }

        double IDigitalSignalGraphMethods.PlotOffsetStepForSignal(IMsoDigitalSignal signal, double digitalSignalHeight,
            double busLineHeight, double busLinePadding)
        {
            // The bus line height and padding are ignored: each channel advances the plot offset
            // by exactly one signal height, e.g. a height of 20 puts successive channels 20 apart.
            return digitalSignalHeight;
        }

        Handle IDigitalSignalGraphMethods.CreateHandleForSignal(IMsoDigitalSignal signal, double digitalSignalHeight,
            double busLineHeight, double busLinePadding, Brush strokeColor)
        {
            // Viewing this as the interface is needed to call NameForSignal, which is implemented
            // explicitly.
            IDigitalSignalGraphMethods self = this;
            var handle = new Handle
                         {
                             Fill = strokeColor,
                             ArrowDirection = ArrowDirection.Left,
                             Text = self.NameForSignal(signal),
                             PositionMode = HandlePositionMode.Free,
                             HandleTooltipTitle = Strings.TooltipVerticalPosition,
                             LockRangeEnds = true
                         };
            return handle;
        }

        MixedPlot IDigitalSignalGraphMethods.CreateMixedPlotForSignal(IMsoDigitalSignal signal, DigitalPlotRendererPair rendererPair, double groupPadding, string debugTag)
        {
            // One plot per channel: Independent mode with a single DigitalSignalPlot added below,
            // using the renderer pair supplied by the caller.
            var digitalPlot = new DigitalPlot
                              {
                                  DisplayMode = DigitalPlotDisplayMode.Independent,
                                  GroupRenderer = rendererPair.GroupRenderer,
                                  GroupPadding = groupPadding,
                                  SignalRenderer = rendererPair.SignalRenderer
                              };
            digitalPlot.SignalPlots.Add(new DigitalSignalPlot());

            var mixedPlot = new MixedPlot
            {
                DigitalPlot = digitalPlot
            };
            // Visibility and Label are set through IPlot; the plot starts collapsed and is
            // labelled with the caller's debug tag.
            IPlot plot = mixedPlot;
            plot.Visibility = Visibility.Collapsed;
            plot.Label = debugTag;

            return mixedPlot;
        }

        object IDigitalSignalGraphMethods.CreateDataDescriptorForSignal(IMsoDigitalSignal signal)
        {
            IMsoDigitalChannel digitalChannel = SignalAsMsoDigitalChannel(signal);
            // The waveform is built from the channel's Enabled, Data and Timestamps attributes, so
            // it carries the channel state the graph draws from.
            var newData = new CompressedDigitalWaveform(digitalChannel.Enabled, digitalChannel.Data, digitalChannel.Timestamps);

            return newData;
        }

        AttributeActionList IDigitalSignalGraphMethods.CollectTypeSpecificAttributeActionsForSignal(IMsoDigitalSignal signal,
            Handle handle)
        {
            IMsoDigitalChannel digitalChannel = SignalAsMsoDigitalChannel(signal);
            var attributeActions = new AttributeActionList();
            // Each entry pairs a channel attribute with the controller call to run when it
            // changes: Enabled updates visibility, Data requests a redraw, NameAlias updates the
            // label.
            attributeActions.Add(digitalChannel.Enabled, () => { logicAnalyzerGraphController.UpdateSignalVisibility(digitalChannel); });
            attributeActions.Add(digitalChannel.Data, () => { logicAnalyzerGraphController.RequestGraphRefresh(); });
            attributeActions.Add(digitalChannel.NameAlias, () => { logicAnalyzerGraphController.UpdateSignalName(digitalChannel); });

            return attributeActions;
        }

        EventCommandList IDigitalSignalGraphMethods.CollectTypeSpecificEventCommandsForSignal(IMsoDigitalSignal signal,
            Handle handle)
        {
            return new EventCommandList(false);
        }

        private static IMsoDigitalChannel SignalAsMsoDigitalChannel(IMsoDigitalSignal digitalSignal)
        {
            // A direct cast, so any signal that is not an IMsoDigitalChannel throws
            // InvalidCastException in every method that uses this.
            return (IMsoDigitalChannel) digitalSignal;
        }
    }
}
