/*
 * Exposes a mixed graph, its default renderer pairs for digital and bus plots, and its digital
 * plot order manager. Operations add or remove plots, refresh the graph on request or by force,
 * and pick a phosphor mode based on whether persistence is enabled.
 */
using NationalInstruments.Controls;
using NationalInstruments.Controls.Rendering;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal interface IMsoGraphController
    {
        DigitalPlotRendererPair DefaultDigitalPlotRendererPair { get; }
        DigitalPlotRendererPair DefaultBusPlotRendererPair { get; }
        MixedGraph MixedGraph { get; }
        IDigitalPlotOrderManager DigitalPlotOrderManager { get; }
        PhosphorMode GetPhosphorMode(bool persistenceIsEnabled);
        void RequestGraphRefresh();
        void ForceGraphRefresh();
        void UpdateDigitalOffscreenIndicatorVisibility(bool handleIsOffScreen);
        void AddPlot(IPlotInformation plotInformation);
        void RemovePlot(IPlotInformation plotInformation);
    }
}
