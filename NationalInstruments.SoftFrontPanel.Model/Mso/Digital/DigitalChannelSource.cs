/*
 * Holds which logic analyzer line a bus signal is read from, as a terminal attribute offering
 * every line of the analyzer.
 */
using System;
using System.Linq;

namespace NationalInstruments.SoftFrontPanel.Model
{
    internal sealed class DigitalChannelSource : IDigitalChannelSource
    {
        public DigitalChannelSource(Action<IAttribute> changed, int line)
        {
            Terminal = new EnumAttribute<DigitalChannelName>(changed, DigitalChannelName.Channel0 + line,
                Enumerable.Range(0, LogicAnalyzer.LineCount).Select(n => (DigitalChannelName.Channel0 + n, "DIO" + n)).ToArray());
        }

        public EnumAttribute<DigitalChannelName> Terminal { get; }

        IEnumAttribute<DigitalChannelName> IDigitalChannelSource.Terminal => Terminal;

        /// <summary>Gets the line number of the terminal.</summary>
        public int Line => Terminal.CurrentValue - DigitalChannelName.Channel0;
    }
}
