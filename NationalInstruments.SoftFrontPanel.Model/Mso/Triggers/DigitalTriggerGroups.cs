/*
 * Wraps each line of a digital bus for the pattern and glitch triggers. A group copies the bus
 * name once at construction and creates one wrapper per bus line, in bus order, each with its own
 * attribute reporting through the shared changed callback. Pattern lines start as don't care,
 * shown as "X", and glitch lines start disabled. A later rename of the bus does not reach a group.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace NationalInstruments.SoftFrontPanel.Model
{
    internal sealed class DigitalPatternChannel : IDigitalPatternChannel
    {
        public DigitalPatternChannel(Action<IAttribute> changed, IMsoDigitalChannel source)
        {
            SourceChannel = source;
            DigitalPatternState = new EnumAttribute<DigitalPatternState>(changed, Model.DigitalPatternState.DontCare,
                (Model.DigitalPatternState.DontCare, "X"), (Model.DigitalPatternState.ConstantZero, "0"), (Model.DigitalPatternState.ConstantOne, "1"),
                (Model.DigitalPatternState.Rising, "Rising"), (Model.DigitalPatternState.Falling, "Falling"), (Model.DigitalPatternState.EitherEdge, "Either edge"));
        }

        public EnumAttribute<DigitalPatternState> DigitalPatternState { get; }

        IEnumAttribute<DigitalPatternState> IDigitalPatternChannel.DigitalPatternState => DigitalPatternState;

        public IMsoDigitalChannel SourceChannel { get; }
    }

    internal sealed class DigitalPatternGroup : IDigitalPatternGroup
    {
        public DigitalPatternGroup(Action<IAttribute> changed, IMsoBus port)
        {
            GroupName = port.Name.CurrentValue;
            // The list is built once here, so lines added to the bus later are not included.
            DigitalPatternChannels = port.DigitalChannels.Select(channel => (IDigitalPatternChannel)new DigitalPatternChannel(changed, channel)).ToList().AsReadOnly();
        }

        public string GroupName { get; }

        /// <summary>Gets the name of the lowest line, e.g. "DIO0".</summary>
        public string ShortGroupName => GroupName.Substring(GroupName.IndexOf('-') + 1);

        public bool GroupContainsUnignoredChannels =>
            DigitalPatternChannels.Any(channel => channel.DigitalPatternState.CurrentValue != DigitalPatternState.DontCare);

        public ReadOnlyCollection<IDigitalPatternChannel> DigitalPatternChannels { get; }
    }

    internal sealed class DigitalGlitchChannel : IDigitalGlitchChannel
    {
        public DigitalGlitchChannel(Action<IAttribute> changed, IMsoDigitalChannel source)
        {
            SourceChannel = source;
            // Each line starts disabled.
            Enabled = new BooleanAttribute(changed, false);
        }

        public IBooleanAttribute Enabled { get; }

        public IMsoDigitalChannel SourceChannel { get; }
    }

    internal sealed class DigitalGlitchGroup : IDigitalGlitchGroup
    {
        public DigitalGlitchGroup(Action<IAttribute> changed, IMsoBus port)
        {
            NameAlias = port.Name.CurrentValue;
            DigitalGlitchChannels = port.DigitalChannels.Select(channel => (IDigitalGlitchChannel)new DigitalGlitchChannel(changed, channel)).ToList().AsReadOnly();
        }

        public string NameAlias { get; }

        public ReadOnlyCollection<IDigitalGlitchChannel> DigitalGlitchChannels { get; }
    }
}
