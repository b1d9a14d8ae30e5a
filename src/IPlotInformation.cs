/*
 * Describes one plot on a mixed graph: its channel, the plot and the active plot, the graph data,
 * its handle, and the attribute actions and event commands tied to it. Settings cover persistence,
 * sample mode, z-order and visibility on the main and thumbnail plots.
 */
using NationalInstruments.Controls;
using NationalInstruments.Controls.Rendering;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal interface IPlotInformation
    {
        IChannel Channel { get; }
        MixedPlot MixedPlot { get; }
        object GraphData { get; }
        Handle Handle { get; }
        AttributeActionList AttributeActions { get; }
        EventCommandList EventCommands { get; }
        bool PersistenceAllowed { get; set; }

        MixedPlot ActivePlot { get; }

        /// <summary>
        /// Receives the graph's current phosphor mode and persistence duration, the same values
        /// that UpdatePersistenceMode and UpdatePersistenceDuration change later.
        /// </summary>
        void OnPlotAddedToGraph(PhosphorMode phosphorMode, int persistenceDuration);
        void UpdateHandleVisibility (bool visible);
        void UpdatePersistenceDuration (int duration);
        void UpdatePersistenceMode (PhosphorMode phosphorMode);

        MsoSampleMode WaveformSampleMode { get; }
        int ZIndex { get; set; }
        void UpdatePlotVisibility(bool mainPlotVisible, bool thumbnailPlotVisible);
        void UpdateRenderer();
    }
}
