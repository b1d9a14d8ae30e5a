using System;
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>A channel source choosing among the analog channels; <see cref="Record"/> is the chosen channel's last record.</summary>
    internal sealed class AnalogChannelSource : IAnalogChannelSource
    {
        private readonly IReadOnlyList<AnalysisInput> inputs;
        private readonly EnumAttribute<AnalogChannelName> terminal;

        public AnalogChannelSource(Action<IAttribute> changed, IReadOnlyList<AnalysisInput> inputs, int initial)
        {
            this.inputs = inputs;
            terminal = new EnumAttribute<AnalogChannelName>(changed, inputs[Math.Min(initial, inputs.Count - 1)].Name,
                inputs.Select(input => (input.Name, input.DisplayName)).ToArray());
        }

        public EnumAttribute<AnalogChannelName> Terminal => terminal;

        IEnumAttribute<AnalogChannelName> IAnalogChannelSource.Terminal => terminal;

        public IMsoAnalogChannel Channel => Input.Channel;

        public AnalysisRecord Record => Input.Record();

        private AnalysisInput Input => inputs.First(input => input.Name.Equals(terminal.CurrentValue));
    }

    /// <summary>An analog channel as the analysis sees it: its name, the channel, whether it is on, and its last record (null: none).</summary>
    internal sealed record AnalysisInput(AnalogChannelName Name, string DisplayName, IMsoAnalogChannel Channel, Func<bool> IsEnabled, Func<AnalysisRecord> Record);
}
