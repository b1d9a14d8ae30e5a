/*
 * Supplies plot information for a digital channel on a mixed graph, whose drawing comes from a
 * digital renderer pair with separate group and signal strokes. When the plot is added to the
 * graph, OnPlotAddedToGraph captures those two stroke brushes, sets the handle's Z index to 0, and
 * applies the phosphor mode and persistence duration to them. Later mode and duration updates go
 * to the same brushes. The group brush is changed only when the constructor's groupCanPersist flag
 * is true. Reading the Z index returns the digital plot's value, setting it throws, and
 * PersistenceAllowed always reads false.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using NationalInstruments.Controls;
using NationalInstruments.Controls.Primitives;
using NationalInstruments.Controls.Rendering;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal sealed class DigitalSignalPlotInformation : PlotInformation
    {
        public DigitalSignalPlotInformation(
            IChannel channel,
            MixedGraph mixedGraph,
            MixedPlot mixedPlot,
            object channelData,
            Handle handle,
            AttributeActionList attributeActions,
            EventCommandList eventCommands,
            bool groupCanPersist)
            : base(
                channel,
                mixedGraph,
                mixedPlot,
                channelData,
                handle,
                attributeActions,
                eventCommands)
        {
            this.groupCanPersist = groupCanPersist;
        }

        public override MixedPlot ActivePlot
        {
            get
            {
                return ((IPlotInformation) this).MixedPlot;
            }
        }

        public override MsoSampleMode WaveformSampleMode
        {
            get { return MsoSampleMode.SignalSample; }
        }

        public override int ZIndex
        {
            get { return AsPlotInformation.MixedPlot.DigitalPlot.ZIndex; }
            // Any assignment throws NotSupportedException, so callers must not try to reorder
            // digital plots.
            set { throw new NotSupportedException(
                          "Digital channels cannot change their Z Index"); }
        }

        public override bool PersistenceAllowed
        {
            get { return false; }
            // Assignments are ignored, and the getter keeps returning false.
            set {  }
        }

        public override void OnPlotAddedToGraph(PhosphorMode phosphorMode, int persistenceDuration)
        {
            // The cast requires the mixed plot's actual renderer to be a DigitalPlotRendererPair.
            // The brushes must be captured before the persistence calls below, because those calls
            // read groupBrush and signalBrush.
            DigitalPlotRendererPair renderer = (DigitalPlotRendererPair) ((IRenderablePlot) AsPlotInformation.MixedPlot).ActualRenderer;
            UpdateBrushesFromRenderer(renderer);
            UpdateHandleZIndex(0);
            UpdatePersistenceMode(phosphorMode);
            UpdatePersistenceDuration(persistenceDuration);
        }

        public override void UpdatePlotVisibility(bool mainPlotVisible, bool thumbnailPlotVisible)
        {
            Visibility visibility = GetVisibility(mainPlotVisible);

            ((IPlot) AsPlotInformation.MixedPlot).Visibility = visibility;
        }

        public override void UpdateHandleVisibility(bool visible)
        {
            Visibility visibility = GetVisibility(visible);

            AsPlotInformation.Handle.Visibility = visibility;
        }

        public override void UpdateRenderer()
        { }

        public override void UpdatePersistenceDuration(int duration)
        {
            // The group brush is skipped unless the group can persist, but the signal brush is
            // always updated.
            if (groupCanPersist)
            {
                UpdatePersistenceDuration(groupBrush, duration);
            }

            UpdatePersistenceDuration(signalBrush, duration);
        }

        public override void UpdatePersistenceMode(PhosphorMode phosphorMode)
        {
            if (groupCanPersist)
            {
                Phosphor.SetMode(groupBrush, phosphorMode);
            }

            Phosphor.SetMode(signalBrush, phosphorMode);
        }

        private static void UpdatePersistenceDuration(
            SolidColorBrush brush,
            int duration)
        {
            // Set Duration
            ColorRamp ramp = Phosphor.GetColorRamp(brush);
            // Duration is written onto the ramp that Phosphor returns for this brush, so the brush
            // must already carry a color ramp.
            ramp.Duration = duration;
        }

        private void UpdateBrushesFromRenderer(DigitalPlotRendererPair renderer)
        {
            // Both casts require each renderer to be a DigitalPlotRenderer whose Stroke is a
            // SolidColorBrush.
            groupBrush = (SolidColorBrush) ((DigitalPlotRenderer) renderer.GroupRenderer).Stroke;
            signalBrush = (SolidColorBrush) ((DigitalPlotRenderer) renderer.SignalRenderer).Stroke;
        }

        private void UpdateHandleZIndex(int newZIndex)
        {
            Panel.SetZIndex(AsPlotInformation.Handle, newZIndex);
        }

        private readonly bool groupCanPersist;

        /// <summary>
        /// These stay null until OnPlotAddedToGraph runs, so persistence updates made before then
        /// have no brush to act on.
        /// </summary>
        private SolidColorBrush groupBrush;
        private SolidColorBrush signalBrush;
    }
}
