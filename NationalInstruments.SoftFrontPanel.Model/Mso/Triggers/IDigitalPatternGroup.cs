using System.Collections.ObjectModel;

namespace NationalInstruments.SoftFrontPanel.Model
{
    public partial interface IDigitalPatternGroup
    {
        string GroupName { get; }

        string ShortGroupName { get; }

        /// <summary>Gets whether any line of the group is not "don't care".</summary>
        bool GroupContainsUnignoredChannels { get; }

        ReadOnlyCollection<IDigitalPatternChannel> DigitalPatternChannels { get; }
    }
}
