/*
 * Checks trigger detection on hand-built sample arrays, each sample standing for 1 µs, plus the
 * trigger run state in normal, single-shot mode. Find sets the trigger type, applies it and
 * returns the index where the trigger fires, or −1 if it never does.
 */
using System.Linq;
using NationalInstruments.SoftFrontPanel.Model;
using Xunit;

namespace VirtualBench.Tests
{
    public class TriggerTests
    {
        private readonly Trigger trigger = new Trigger(null, new LogicAnalyzer(null, null));

        /// <summary>
        /// Apply must follow the type change before Find runs; 1e-6 is the time between samples,
        /// which turns pulse-width limits in seconds into sample counts.
        /// </summary>
        private int Find(TriggerType type, double[] analog = null, ulong[] digital = null)
        {
            trigger.Source.DesiredType.CurrentValue = type;
            trigger.Source.Apply();
            return trigger.Source.Find(digital, analog, 1e-6);
        }

        [Fact]
        public void EdgeTriggerWaitsForTheSignalToLeaveTheHysteresis()
        {
            trigger.Source.AnalogTriggerLevel.CurrentValue = 1;
            trigger.Source.EdgeHysteresis.CurrentValue = TriggerHysteresis.Medium;
            var wiggle = new[] { 1.2, 0.95, 1.05, 0.6, 1.5 };
            // Medium hysteresis: the dip to 0.95 does not re-arm the trigger but the dip to 0.6
            // does, so the rise to 1.5 at index 4 fires; high hysteresis does not re-arm at 0.6,
            // so nothing fires.
            Assert.Equal(4, Find(TriggerType.Edge, wiggle));
            trigger.Source.EdgeHysteresis.CurrentValue = TriggerHysteresis.High;
            Assert.Equal(-1, Find(TriggerType.Edge, wiggle));
            trigger.Source.Edge.CurrentValue = TriggerEdge.Falling;
            // For a falling edge the signal has to pass beyond the band on both sides: 1.4 → 0.6
            // is not enough, while 2 → 0.4 fires at index 2.
            Assert.Equal(-1, Find(TriggerType.Edge, new[] { 0.0, 1.4, 0.6 }));
            Assert.Equal(2, Find(TriggerType.Edge, new[] { 0.0, 2, 0.4 }));
        }

        [Fact]
        public void PulseWidthTriggerComparesTheWidthOfCompletePulses()
        {
            // Pulses of 2 µs and 5 µs above 0.5 V.
            var samples = new double[] { 0, 1, 1, 0, 0, 1, 1, 1, 1, 1, 0 };
            trigger.Source.AnalogTriggerLevel.CurrentValue = 0.5;
            trigger.Source.LimitOne.CurrentValue = 3e-6;
            // The trigger fires where a pulse ends: the 5 µs pulse ends at index 10 and passes the
            // default comparison against 3 µs, while LessThan matches the 2 µs pulse ending at
            // index 3.
            Assert.Equal(10, Find(TriggerType.PulseWidth, samples));
            trigger.Source.ComparisonMode.CurrentValue = PulseWidthComparisonMode.LessThan;
            Assert.Equal(3, Find(TriggerType.PulseWidth, samples));
            trigger.Source.Polarity.CurrentValue = PulseWidthPolarity.Negative;
            // The negative pulse covering indices 3–4 is 2 µs and ends at index 5; the low level
            // at index 0 never started with a falling edge, so it does not count as a complete
            // pulse.
            Assert.Equal(5, Find(TriggerType.PulseWidth, samples));
            trigger.Source.ComparisonMode.CurrentValue = PulseWidthComparisonMode.InsideRange;
            trigger.Source.Apply();
            Assert.True(trigger.Source.LimitTwo.Available);
        }

        [Fact]
        public void PatternTriggerMatchesLevelsAndEdges()
        {
            var lines = trigger.Source.DigitalPattern[0].DigitalPatternChannels;
            var samples = new ulong[] { 0b00, 0b10, 0b01, 0b11 };
            Assert.Equal(-1, Find(TriggerType.Pattern, digital: samples));
            lines[0].DigitalPatternState.CurrentValue = DigitalPatternState.ConstantOne;
            lines[1].DigitalPatternState.CurrentValue = DigitalPatternState.Rising;
            Assert.Equal(3, Find(TriggerType.Pattern, digital: samples));
            Assert.True(trigger.Source.DigitalPattern[0].GroupContainsUnignoredChannels);
        }

        [Fact]
        public void NormalModeShowsOnlyTriggeredRecordsAndSingleStops()
        {
            trigger.Run(TriggerState.TriggerOnce, TriggerMode.Normal);
            // −1 means the record holds no trigger, so normal mode does not show it and keeps
            // waiting; after a forced trigger the record is accepted, and single-shot mode stops.
            Assert.False(trigger.OnAcquired(-1));
            Assert.Equal(TriggerReason.Waiting, trigger.TriggerReason.CurrentValue);
            trigger.ForceTrigger();
            Assert.True(trigger.OnAcquired(-1));
            Assert.Equal(TriggerReason.Forced, trigger.TriggerReason.CurrentValue);
            Assert.Equal(TriggerState.Stop, trigger.TriggerState.CurrentValue);
        }
    }
}
