/*
 * Adds plots to, or removes them from, graph cursor handling.
 */
namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal interface IGraphCursorFeatureController
    {
        void AddPlot(IPlotInformation plotToAdd);
        void RemovePlot(IPlotInformation plotToRemove);
    }
}
