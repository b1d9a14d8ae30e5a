/*
 * Gives the MSO instrument its logic analyzer and its trigger.
 */
namespace NationalInstruments.SoftFrontPanel.Model
{
    public partial interface IMsoInstrument
    {
        ILogicAnalyzer LogicAnalyzer { get; }

        ITrigger Trigger { get; }
    }
}
