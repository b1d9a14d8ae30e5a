/*
 * A named group of digital lines, each with its own glitch-trigger enable.
 */
using System.Collections.ObjectModel;

namespace NationalInstruments.SoftFrontPanel.Model
{
    public partial interface IDigitalGlitchGroup
    {
        string NameAlias { get; }

        ReadOnlyCollection<IDigitalGlitchChannel> DigitalGlitchChannels { get; }
    }
}
