using System.Collections.ObjectModel;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>Triggers on a pulse of one sample on any enabled digital line.</summary>
    public partial interface IGlitchTriggerChannelSource : ITriggerChannelSource
    {
        ReadOnlyCollection<IDigitalGlitchGroup> DigitalGlitch { get; }
    }
}
