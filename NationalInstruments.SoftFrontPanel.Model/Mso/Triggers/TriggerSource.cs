/*
 * Holds the settings of every trigger type, shows only those the chosen type uses, and searches an
 * acquired record for the trigger. Apply copies DesiredType into CoercedType and sets which
 * attributes are available. Find switches on CoercedType, so a new DesiredType changes searches
 * only after Apply runs. Edge and PulseWidth search the analog samples against AnalogTriggerLevel.
 * Glitch and Pattern first build a line mask or a list of line states from the digital groups,
 * then search packed digital words in which bit n is line n. The owning Trigger supplies the
 * analog channels and their latest samples.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The one trigger source of the MSO; it holds the settings of every trigger type.</summary>
    internal sealed partial class TriggerSource : IEdgeTriggerChannelSource, IPulseWidthTriggerChannelSource, IGlitchTriggerChannelSource, IPatternTriggerChannelSource
    {
        /// <summary>
        /// Shared by both pulse width limits, so they display from nanoseconds up to plain seconds.
        /// </summary>
        private static readonly AttributeUnits Seconds = new AttributeUnits("s", MetricPrefix.Nano, MetricPrefix.Micro, MetricPrefix.Milli, MetricPrefix.None);
        /// <summary>
        /// Channel and CenterAnalogTriggerLevel read AnalogChannels and AnalogSamples from the
        /// owner at each call, so they follow later changes to those properties.
        /// </summary>
        private readonly Trigger owner;

        public TriggerSource(Action<IAttribute> changed, Trigger owner, LogicAnalyzer logicAnalyzer)
        {
            this.owner = owner;
            // Offers five selectable types with spaced display names; Unknown has no entry here.
            DesiredType = new EnumAttribute<TriggerType>(changed, TriggerType.Edge, (TriggerType.Immediate, "Immediate"), (TriggerType.Edge, "Edge"),
                (TriggerType.PulseWidth, "Pulse Width"), (TriggerType.Glitch, "Glitch"), (TriggerType.Pattern, "Pattern"));
            // Enum.GetValues returns aliased members (ImmediateTrigger, MsoDigitalPattern) as
            // repeated values; Distinct keeps each value once. Display names come from ToString,
            // not the spaced names of DesiredType.
            CoercedType = new EnumAttribute<TriggerType>(changed, TriggerType.Edge,
                Enum.GetValues<TriggerType>().Distinct().Select(type => (type, type.ToString())).ToArray()) { Access = AttributeAccess.ReadOnly };
            // The integer value of the chosen terminal is also the index Channel uses, so Ch1
            // selects AnalogChannels[0].
            Terminal = new EnumAttribute<TriggerTerminalName>(changed, TriggerTerminalName.Ch1,
                Enum.GetValues<TriggerTerminalName>().Select(terminal => (terminal, terminal.ToString())).ToArray());
            AnalogTriggerLevel = new DoubleAttribute(changed, 0, -50, 50, new AttributeUnits("V", MetricPrefix.Milli, MetricPrefix.None));
            Edge = new EnumAttribute<TriggerEdge>(changed, TriggerEdge.Rising, (TriggerEdge.Rising, "Rising"), (TriggerEdge.Falling, "Falling"));
            EdgeHysteresis = new EnumAttribute<TriggerHysteresis>(changed, TriggerHysteresis.Low,
                (TriggerHysteresis.Low, "Low"), (TriggerHysteresis.Medium, "Medium"), (TriggerHysteresis.High, "High"));
            Polarity = new EnumAttribute<PulseWidthPolarity>(changed, PulseWidthPolarity.Positive,
                (PulseWidthPolarity.Positive, "Positive"), (PulseWidthPolarity.Negative, "Negative"));
            ComparisonMode = new EnumAttribute<PulseWidthComparisonMode>(changed, PulseWidthComparisonMode.GreaterThan,
                (PulseWidthComparisonMode.LessThan, "Less than"), (PulseWidthComparisonMode.GreaterThan, "Greater than"),
                (PulseWidthComparisonMode.InsideRange, "Inside range"), (PulseWidthComparisonMode.OutsideRange, "Outside range"));
            // For the range modes, Compare in TriggerMatcher treats LimitOne as the lower bound
            // and LimitTwo as the upper.
            LimitOne = new DoubleAttribute(changed, 1e-6, 1e-9, 10, Seconds);
            LimitTwo = new DoubleAttribute(changed, 2e-6, 1e-9, 10, Seconds);
            // Creates one glitch group and one pattern group per hardware bus, in bus order; Find
            // flattens them again.
            DigitalGlitch = logicAnalyzer.HardwareBuses.Select(port => (IDigitalGlitchGroup)new DigitalGlitchGroup(changed, port)).ToList().AsReadOnly();
            DigitalPattern = logicAnalyzer.HardwareBuses.Select(port => (IDigitalPatternGroup)new DigitalPatternGroup(changed, port)).ToList().AsReadOnly();
            // Runs once here so that CoercedType and the available settings match the default Edge
            // type from the start.
            Apply();
        }

        public EnumAttribute<TriggerType> DesiredType { get; }

        public EnumAttribute<TriggerType> CoercedType { get; }

        public EnumAttribute<TriggerTerminalName> Terminal { get; }

        public DoubleAttribute AnalogTriggerLevel { get; }

        public EnumAttribute<TriggerEdge> Edge { get; }

        public EnumAttribute<TriggerHysteresis> EdgeHysteresis { get; }

        public EnumAttribute<PulseWidthPolarity> Polarity { get; }

        public EnumAttribute<PulseWidthComparisonMode> ComparisonMode { get; }

        public DoubleAttribute LimitOne { get; }

        public DoubleAttribute LimitTwo { get; }

        public ReadOnlyCollection<IDigitalGlitchGroup> DigitalGlitch { get; }

        public ReadOnlyCollection<IDigitalPatternGroup> DigitalPattern { get; }

        /// <summary>
        /// Is null when AnalogChannels has fewer entries than the terminal index, as with the
        /// initial empty array.
        /// </summary>
        public IChannel Channel => owner.AnalogChannels.ElementAtOrDefault((int)Terminal.CurrentValue);

        /// <summary>Gets the hysteresis of <see cref="EdgeHysteresis"/> in volts.</summary>
        public double HysteresisInVolts => EdgeHysteresis.CurrentValue switch
        {
            TriggerHysteresis.High => 0.5,
            TriggerHysteresis.Medium => 0.1,
            _ => 0.02
        };

        /// <summary>
        /// These explicit implementations hand out the same attribute objects under their interface
        /// types.
        /// </summary>
        IEnumAttribute<TriggerType> ITriggerChannelSource.DesiredType => DesiredType;

        IEnumAttribute<TriggerType> ITriggerChannelSource.CoercedType => CoercedType;

        IEnumAttribute<TriggerTerminalName> ISingleChannelTriggerSource.Terminal => Terminal;

        IDoubleAttribute ISingleChannelTriggerSource.AnalogTriggerLevel => AnalogTriggerLevel;

        IEnumAttribute<TriggerEdge> IEdgeTriggerChannelSource.Edge => Edge;

        IEnumAttribute<TriggerHysteresis> IEdgeTriggerChannelSource.EdgeHysteresis => EdgeHysteresis;

        IEnumAttribute<PulseWidthPolarity> IPulseWidthTriggerChannelSource.Polarity => Polarity;

        IEnumAttribute<PulseWidthComparisonMode> IPulseWidthTriggerChannelSource.ComparisonMode => ComparisonMode;

        IDoubleAttribute IPulseWidthTriggerChannelSource.LimitOne => LimitOne;

        IDoubleAttribute IPulseWidthTriggerChannelSource.LimitTwo => LimitTwo;

        /// <summary>
        /// On an MSO channel the level is stored relative to the channel's vertical offset. For
        /// example, if the offset converts to 1 V, a level of 1.5 V is stored as 0.5. A null or
        /// other channel stores the level unchanged.
        /// </summary>
        public void UpdateAnalogTriggerLevel(double level) => AnalogTriggerLevel.CurrentValue =
            Channel is IMsoAnalogChannel channel ? level - channel.ConvertDivisionsToVolts(channel.VerticalDivisionsOffset.CurrentValue) : level;

        /// <summary>
        /// Sets the level halfway between the lowest and highest latest sample. For example,
        /// samples spanning -1 V to 3 V give 1 V. It writes CurrentValue directly, without the
        /// offset adjustment of UpdateAnalogTriggerLevel.
        /// </summary>
        public void CenterAnalogTriggerLevel()
        {
            // Gives null when there is no channel or no sample source; the level is then left
            // unchanged, as it is for an empty list.
            var samples = Channel == null ? null : owner.AnalogSamples?.Invoke(Channel);
            if (samples != null && samples.Count > 0)
            {
                AnalogTriggerLevel.CurrentValue = (samples.Min() + samples.Max()) / 2;
            }
        }

        /// <summary>Puts the chosen type in effect and shows only the settings it uses.</summary>
        public void Apply()
        {
            var type = DesiredType.CurrentValue;
            // Find reads CoercedType, so only at this point does the desired type take effect for
            // searches.
            CoercedType.Update(type);
            // These are the types Find runs on analog samples, so only they need a terminal and a
            // level.
            bool analog = type == TriggerType.Edge || type == TriggerType.PulseWidth;
            Terminal.Available = analog;
            AnalogTriggerLevel.Available = analog;
            Edge.Available = EdgeHysteresis.Available = type == TriggerType.Edge;
            Polarity.Available = ComparisonMode.Available = LimitOne.Available = type == TriggerType.PulseWidth;
            // Depends on ComparisonMode, so Apply must run again after the mode changes for
            // LimitTwo's availability to follow.
            LimitTwo.Available = type == TriggerType.PulseWidth
                && ComparisonMode.CurrentValue is PulseWidthComparisonMode.InsideRange or PulseWidthComparisonMode.OutsideRange;
        }

        /// <summary>Finds the trigger in a record; analog types read the samples of <see cref="Terminal"/>.</summary>
        public int Find(ulong[] digital, IReadOnlyList<double> analog, double samplePeriod)
        {
            // Immediate, Unknown and any other value reach the default and return 0.
            // Trigger.OnAcquired then counts the record as triggered at its first sample.
            switch (CoercedType.CurrentValue)
            {
                case TriggerType.Edge:
                    return TriggerMatcher.FindEdge(analog, AnalogTriggerLevel.CurrentValue, HysteresisInVolts, Edge.CurrentValue);
                case TriggerType.PulseWidth:
                    return TriggerMatcher.FindPulseWidth(analog, AnalogTriggerLevel.CurrentValue, Polarity.CurrentValue,
                        ComparisonMode.CurrentValue, LimitOne.CurrentValue, LimitTwo.CurrentValue, samplePeriod);
                case TriggerType.Glitch:
                    ulong mask = DigitalGlitch.SelectMany(group => group.DigitalGlitchChannels).Where(channel => channel.Enabled.CurrentValue)
                        .Aggregate(0UL, (bits, channel) => bits | 1UL << ((MsoDigitalChannel)channel.SourceChannel).Line);
                    return TriggerMatcher.FindGlitch(digital, mask);
                case TriggerType.Pattern:
                    // Keeps each channel whose state is not DontCare as a (line, state) pair. If
                    // every channel is DontCare the list is empty, and FindPattern returns -1.
                    var pattern = DigitalPattern.SelectMany(group => group.DigitalPatternChannels)
                        .Where(channel => channel.DigitalPatternState.CurrentValue != DigitalPatternState.DontCare)
                        .Select(channel => (((MsoDigitalChannel)channel.SourceChannel).Line, channel.DigitalPatternState.CurrentValue)).ToList();
                    return TriggerMatcher.FindPattern(digital, pattern);
                default:
                    return 0;
            }
        }
    }
}
