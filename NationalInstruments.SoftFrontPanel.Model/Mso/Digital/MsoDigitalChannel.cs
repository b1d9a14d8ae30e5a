/*
 * Models one digital line as a channel named "DIO" plus its number, with a display position, a
 * read-only type and measurements. SetData takes bit Line of each acquired sample and stores the
 * samples compressed: one state and one start index per change. Data and Timestamps are therefore
 * parallel arrays with one entry per run.
 */
using System;
using System.Collections.Generic;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>A digital line; its data is kept compressed as the states and the samples where they start.</summary>
    internal sealed partial class MsoDigitalChannel : Channel, IMsoDigitalChannel
    {
        public MsoDigitalChannel(Action<IAttribute> changed, int line)
            : base(changed, "DIO" + line, false)
        {
            Line = line;
            EnabledHistory = new BooleanAttribute(changed, false);
            Type = new EnumAttribute<MsoDigitalSignalType>(changed, MsoDigitalSignalType.DigitalChannel,
                (MsoDigitalSignalType.DigitalChannel, "Digital channel")) { Access = AttributeAccess.ReadOnly };
            // The display position starts at the line number, so the lines first appear in line
            // order.
            DisplayPosition = new IntegerAttribute(changed, line, 0, int.MaxValue);
            Data = new DigitalSampleArrayAttribute(changed) { Access = AttributeAccess.ReadOnly };
            Timestamps = new IntegerArrayAttribute(changed) { Access = AttributeAccess.ReadOnly };
            Measurements = new DigitalMeasurements(changed);
        }

        public int Line { get; }

        public DigitalChannelName DigitalChannelName => DigitalChannelName.Channel0 + Line;

        /// <summary>
        /// The line number doubles as the sort index.
        /// </summary>
        public uint SortedListIndex => (uint)Line;

        public EnumAttribute<MsoDigitalSignalType> Type { get; }

        public IntegerAttribute DisplayPosition { get; }

        public BooleanAttribute EnabledHistory { get; }

        public DigitalSampleArrayAttribute Data { get; }

        public IntegerArrayAttribute Timestamps { get; }

        IEnumAttribute<MsoDigitalSignalType> IMsoDigitalSignal.Type => Type;

        IIntegerAttribute IMsoDigitalSignal.DisplayPosition => DisplayPosition;

        IBooleanAttribute IMsoDigitalSignal.EnabledHistory => EnabledHistory;

        IDigitalSampleArrayAttribute IMsoDigitalChannel.Data => Data;

        IIntegerArrayAttribute IMsoDigitalChannel.Timestamps => Timestamps;

        /// <summary>Stores the line's states from <paramref name="samples"/>, empty when the channel is off.</summary>
        public void SetData(ulong[] samples)
        {
            var states = new List<ulong>();
            var starts = new List<long>();
            // A disabled channel stores empty arrays, which also clears any earlier data.
            if (Enabled.CurrentValue)
            {
                for (int i = 0; i < samples.Length; i++)
                {
                    ulong state = (samples[i] >> Line) & 1;
                    if (i == 0 || state != states[^1])
                    {
                        states.Add(state);
                        starts.Add(i);
                    }
                }
            }
            // Both arrays get the same number of entries, so entry k of Data starts at entry k of
            // Timestamps.
            Data.Update(states.ToArray());
            Timestamps.Update(starts.ToArray());
        }
    }
}
