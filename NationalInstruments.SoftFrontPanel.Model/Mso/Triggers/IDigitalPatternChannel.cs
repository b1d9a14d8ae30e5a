/*
 * One digital line and the state it must meet for a pattern trigger.
 */
namespace NationalInstruments.SoftFrontPanel.Model
{
    public partial interface IDigitalPatternChannel
    {
        IEnumAttribute<DigitalPatternState> DigitalPatternState { get; }

        IMsoDigitalChannel SourceChannel { get; }
    }
}
