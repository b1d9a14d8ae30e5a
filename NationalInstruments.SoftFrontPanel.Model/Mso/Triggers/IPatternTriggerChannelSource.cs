using System.Collections.ObjectModel;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>Triggers when every digital line meets its pattern state.</summary>
    public partial interface IPatternTriggerChannelSource : ITriggerChannelSource
    {
        ReadOnlyCollection<IDigitalPatternGroup> DigitalPattern { get; }
    }
}
