/*
 * Receives notice of each software bus added to or removed from a logic analyzer.
 */
namespace NationalInstruments.SoftFrontPanel.Model
{
    public partial interface ILogicAnalyzerObserver
    {
        void OnAddSoftwareBus(ILogicAnalyzer logicAnalyzer, ISoftwareBus bus);

        void OnRemoveSoftwareBus(ILogicAnalyzer logicAnalyzer, ISoftwareBus bus);
    }
}
