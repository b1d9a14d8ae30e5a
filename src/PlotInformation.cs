/*
 * Holds the parts shared by one channel's plot on a mixed graph: the channel, graph, plot, graph
 * data, handle, attribute actions and event commands, all fixed at construction. The interface
 * members expose these through explicit implementations, so they are reachable only through
 * IPlotInformation. Plot selection, z-order, sample mode, persistence, visibility and renderer
 * updates are left abstract for subclasses. Subclasses get the graph through a protected property
 * and reach the interface members via AsPlotInformation.
 */
using System.Windows;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Rendering;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal abstract class PlotInformation : IPlotInformation
    {
        private readonly IChannel channel;
        private readonly MixedGraph mixedGraph;
        private readonly MixedPlot mixedPlot;
        private readonly object graphData;
        private readonly Handle handle;
        private readonly AttributeActionList attributeActions;
        private readonly EventCommandList eventCommands;

        /// <summary>
        /// Abstract, and separate from the stored mixedPlot, so a subclass may report a different
        /// plot as active.
        /// </summary>
        public abstract MixedPlot ActivePlot { get; }
        public abstract int ZIndex { get; set; }
        public abstract MsoSampleMode WaveformSampleMode { get; }
        public abstract bool PersistenceAllowed { get; set; }

        public abstract void OnPlotAddedToGraph(PhosphorMode phosphorMode, int persistenceDuration);
        public abstract void UpdatePlotVisibility(bool mainPlotVisible, bool thumbnailPlotVisible);
        public abstract void UpdateHandleVisibility(bool visible);
        public abstract void UpdateRenderer();
        public abstract void UpdatePersistenceDuration(int duration);
        public abstract void UpdatePersistenceMode(PhosphorMode phosphorMode);

        /// <summary>
        /// Every value is stored as given and never replaced, so each reference is fixed for the
        /// object's lifetime.
        /// </summary>
        internal PlotInformation(IChannel channel, MixedGraph mixedGraph, MixedPlot mixedPlot, object graphData, Handle handle,
            AttributeActionList attributeActions, EventCommandList eventCommands)
        {
            this.channel = channel;
            this.mixedGraph = mixedGraph;
            this.mixedPlot = mixedPlot;
            this.graphData = graphData;
            this.handle = handle;
            this.attributeActions = attributeActions;
            this.eventCommands = eventCommands;
        }

        IChannel IPlotInformation.Channel
        {
            get { return channel; }
        }

        MixedPlot IPlotInformation.MixedPlot 
        {
            get { return mixedPlot; }
        }

        object IPlotInformation.GraphData
        {
            get { return graphData; }
        }

        Handle IPlotInformation.Handle
        {
            get { return handle; }
        }

        AttributeActionList IPlotInformation.AttributeActions
        {
            get { return attributeActions; }
        }

        EventCommandList IPlotInformation.EventCommands
        {
            get { return eventCommands; }
        }

        protected MixedGraph MixedGraph
        {
            get { return mixedGraph; }
        }

        /// <summary>
        /// Needed because the interface members are implemented explicitly and cannot be called on
        /// this directly from a subclass.
        /// </summary>
        protected IPlotInformation AsPlotInformation
        {
            get { return this; }
        }

        protected Visibility GetVisibility(bool visible)
        {
            // Collapsed rather than Hidden, so a hidden plot or handle also frees its layout
            // space.
            Visibility visibility = (visible) ? Visibility.Visible : Visibility.Collapsed;
            return visibility;
        }
    }
}
