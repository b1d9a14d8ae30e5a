/*
 * Runs a full MsoInstrument against a VirtualBenchDevice whose function generator supplies the
 * measured signal: a 1 kHz wave whose peaks the tests expect at ±1 V. Each test configures the
 * instrument through UpdateHardwareWithAction and starts an acquisition as the run buttons do. It
 * then blocks until the observer sees CH 1's samples in a change batch, and checks samples,
 * timing, trigger results, export and cursors. Start and Delta are in picoseconds, as the 1e12
 * factors show. The default record holds 10001 samples at 10 MS/s.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using NationalInstruments.SoftFrontPanel.Model;
using NationalInstruments.VirtualBench;
using Xunit;

// The model's singletons (smart capture, notifications, settings folder, device factory) are shared: run the tests one class at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VirtualBench.Tests
{
    public sealed class MsoTests : IDisposable, IInstrumentAttributeObserver
    {
        private readonly AutoResetEvent shown = new AutoResetEvent(false);
        /// <summary>
        /// xUnit builds the class for each test and Dispose closes the device afterwards, so every
        /// test gets a new device and instrument.
        /// </summary>
        private readonly VirtualBenchDevice hardware = new VirtualBenchDevice("VB", "1", "VB-8034", true);
        private readonly MsoInstrument mso;
        private readonly MsoAnalogChannel channel;

        public MsoTests()
        {
            hardware.FGen.Enabled = true;
            hardware.FGen.Amplitude = 2;
            hardware.FGen.Frequency = 1000;
            mso = new MsoInstrument(hardware);
            mso.Trigger.Run(TriggerState.Stop, TriggerMode.Auto);
            mso.OnDeviceStart();
            channel = mso.Scope.Channels[0];
            // The observer is attached only after start-up, so batches raised during setup cannot
            // set shown.
            mso.AttributeObserver = this;
        }

        /// <summary>Told once an acquisition is written whole (the batch ends), not while its attributes change.</summary>
        void IInstrumentAttributeObserver.OnChangeAttributes(IInstrument instrument, System.Collections.ObjectModel.ReadOnlyCollection<IAttribute> attributes)
        {
            // Only batches that hold CH 1's samples count. Other changes leave the event unset.
            if (attributes.Contains(channel.Data.Samples))
            {
                shown.Set();
            }
        }

        public void Dispose() => mso.OnDeviceClose();

        /// <summary>Runs as the run buttons do until a new waveform is shown.</summary>
        private double[] Acquire(bool single = true)
        {
            // Resetting first means a waveform shown before this run cannot satisfy the wait. The
            // test fails if no waveform arrives within five seconds.
            shown.Reset();
            mso.UpdateHardwareWithAction(() => mso.Trigger.Run(single ? TriggerState.TriggerOnce : TriggerState.Run, TriggerMode.Auto), true, true, false);
            Assert.True(shown.WaitOne(5000));
            return channel.Data.Samples.CurrentValue;
        }

        /// <summary>CH 1's sample at the trigger, or <paramref name="offset"/> samples from it.</summary>
        private double ValueAtTrigger(int offset = 0)
        {
            var data = channel.Data;
            // The trigger lies at t = 0, so its index is -Start / Delta. With Start at -0.5 ms
            // (-5e8 ps) and Delta 1e5 ps, that is sample 5000.
            return data.Samples.CurrentValue[(int)Math.Round(-data.Start.CurrentValue / data.Delta.CurrentValue) + offset];
        }

        [Fact]
        public void RunShowsTheGeneratorSineAlignedOnTheTriggerUntilStopped()
        {
            for (int i = 0; i < 3; i++)
            {
                var samples = Acquire(false);
                Assert.Equal(1, samples.Max(), 2);
                Assert.Equal(-1, samples.Min(), 2);
                Assert.Equal(0, ValueAtTrigger(), 2);
            }
            // After the stop, the same sample array object is still held 200 ms later, so no
            // further acquisition replaced it.
            mso.UpdateHardwareWithAction(() => mso.Trigger.Run(TriggerState.Stop, TriggerMode.Normal), false);
            Thread.Sleep(100);
            var last = channel.Data.Samples.CurrentValue;
            Thread.Sleep(200);
            Assert.Same(last, channel.Data.Samples.CurrentValue);
        }

        [Fact]
        public void SingleAcquiresOnceAndStops()
        {
            Acquire();
            Assert.Equal(TriggerState.Stop, mso.Trigger.TriggerState.CurrentValue);
            // 10000 intervals of 100 ns span 1 ms, from -0.5 ms to +0.5 ms around the trigger.
            Assert.Equal(10001, channel.Data.Samples.Length);
            Assert.Equal(1e7, mso.Scope.SampleRate.CurrentValue);
        }

        [Fact]
        public void ExportWritesEachShownTraceWithTheTimeOfItsFirstSampleAndItsInterval()
        {
            var fft = (MsoAnalogFftChannel)mso.Scope.AnalogFftChannels[0];
            var line = mso.LogicAnalyzer.DigitalSignals[8];
            mso.UpdateHardwareWithAction(() => { fft.Enabled.CurrentValue = true; mso.LogicAnalyzer.SetSignalEnabled(line, true); });
            Acquire();
            var writer = new StringWriter();
            mso.WriteData(writer);
            string[] lines = writer.ToString().Split(Environment.NewLine);
            // Each row reads "Mso,<name>,<value>". Skipping the name's length plus 5 characters
            // drops "Mso," and the comma after the name.
            string Row(string name) => lines.Single(row => row.StartsWith($"Mso,{name},")).Substring(name.Length + 5);
            // Start is in picoseconds, so dividing by 1e12 gives the seconds written to the file.
            Assert.Equal(channel.Data.Start.CurrentValue / 1e12, double.Parse(Row("CH 1 start (s)"), CultureInfo.InvariantCulture), 12);
            Assert.Equal(10001, Row("CH 1 samples").Split(';').Length);
            Assert.Equal(("0", fft.Record.SampleInterval), (Row("FFT start (Hz)"), double.Parse(Row("FFT interval (Hz)"), CultureInfo.InvariantCulture)));
            // The digital record has 10000 samples, 10 ns apart, one fewer than the analog record.
            // CH 2 and Math are off, so they write no sample rows.
            Assert.Equal("1E-08", Row("DIO8 interval (s)"));
            Assert.Equal(10000, Row("DIO8 samples").Split(';').Length);
            Assert.DoesNotContain(lines, row => row.StartsWith("Mso,CH 2 s") || row.StartsWith("Mso,Math s"));
        }

        [Fact]
        public void TimePerDivisionSetsTheRecordDuration()
        {
            mso.UpdateHardwareWithAction(() => mso.Timing.ZoomAroundTimeDivision(0, 3), true, true);
            Assert.Equal(TimePerDivision.Milliseconds1, mso.Timing.TimePerDivision.CurrentValue);
            var samples = Acquire();
            // At 1 ms per division the record spans 10 ms, so the 10000 intervals of Delta add up
            // to 1e10 ps.
            Assert.Equal(10e-3 * 1e12, (samples.Length - 1) * channel.Data.Delta.CurrentValue, 0);
            Assert.Equal(0, ValueAtTrigger(), 2);
        }

        [Fact]
        public void TriggerLevelFromGraphLosesChannelOffset()
        {
            var source = (IEdgeTriggerChannelSource)mso.Trigger.Triggers[0];
            mso.UpdateHardwareWithAction(() =>
            {
                // The level is placed 3 divisions up on the graph and the offset of 2 divisions is
                // taken off it, leaving 1 division's worth of volts.
                channel.UpdateVerticalDivisionsOffset(2);
                source.UpdateAnalogTriggerLevel(channel.ConvertDivisionsToVolts(3));
            });
            Assert.Equal(channel.ConvertDivisionsToVolts(1), source.AnalogTriggerLevel.CurrentValue, 9);
        }

        [Fact]
        public void NormalModeShowsNothingWithoutTrigger()
        {
            // A 1.5 V level lies above the ±1 V sine, so normal mode never triggers and stays
            // waiting with an empty record.
            mso.UpdateHardwareWithAction(() => ((IEdgeTriggerChannelSource)mso.Trigger.Triggers[0]).UpdateAnalogTriggerLevel(1.5));
            mso.UpdateHardwareWithAction(() => mso.Trigger.Run(TriggerState.Run, TriggerMode.Normal), true, true, false);
            Thread.Sleep(300);
            Assert.Equal(0, channel.Data.Samples.Length);
            Assert.Equal(TriggerReason.Waiting, mso.Trigger.TriggerReason.CurrentValue);
        }

        [Fact]
        public void EdgeTriggerUsesTheHysteresisChosen()
        {
            // The sine goes 100 mV below a level of -0.9 V: beyond the low hysteresis, not the high one.
            var source = (IEdgeTriggerChannelSource)mso.Trigger.Triggers[0];
            mso.UpdateHardwareWithAction(() => (source.AnalogTriggerLevel.CurrentValue, source.EdgeHysteresis.CurrentValue) = (-0.9, TriggerHysteresis.High));
            Acquire();
            Assert.Equal(TriggerReason.AutoTriggered, mso.Trigger.TriggerReason.CurrentValue);
            mso.UpdateHardwareWithAction(() => source.EdgeHysteresis.CurrentValue = TriggerHysteresis.Low);
            Acquire();
            Assert.Equal(TriggerReason.Triggered, mso.Trigger.TriggerReason.CurrentValue);
        }

        [Fact]
        public void PatternTriggerShowsOnlyMatchingRecordsOnTheDigitalTimeAxis()
        {
            (hardware.FGen.Function, hardware.FGen.Frequency, hardware.FGen.Offset) = (FGenFunction.Square, 50e3, 1);
            var source = (IPatternTriggerChannelSource)mso.Trigger.Triggers[0];
            var lines = source.DigitalPattern[1].DigitalPatternChannels; // DIO8 and DIO9 read the 0-2 V square
            // DIO8 and DIO9 read the same square wave, so one line high and the other low never
            // hold at once, and normal mode keeps waiting.
            mso.UpdateHardwareWithAction(() => (source.DesiredType.CurrentValue, lines[0].DigitalPatternState.CurrentValue, lines[1].DigitalPatternState.CurrentValue)
                = (TriggerType.Pattern, DigitalPatternState.ConstantOne, DigitalPatternState.ConstantZero), true, true, false);
            mso.UpdateHardwareWithAction(() => mso.Trigger.Run(TriggerState.Run, TriggerMode.Normal), true, true, false);
            Thread.Sleep(300);
            Assert.Equal((0, TriggerReason.Waiting), (channel.Data.Samples.Length, mso.Trigger.TriggerReason.CurrentValue));

            // A rising DIO8 with DIO9 ignored matches each rising edge. That gives 0 V two samples
            // before the trigger and 2 V one sample after it.
            mso.UpdateHardwareWithAction(() => (lines[0].DigitalPatternState.CurrentValue, lines[1].DigitalPatternState.CurrentValue)
                = (DigitalPatternState.Rising, DigitalPatternState.DontCare), true, true, false);
            mso.UpdateHardwareWithAction(() => mso.Trigger.Run(TriggerState.Stop, TriggerMode.Auto), false);
            Thread.Sleep(100);
            AssertEachDelayTakesTheRecordAroundTheTrigger(0, 2);
        }

        [Fact]
        public void PulseWidthTriggerTakesTheRecordAroundTheEndOfThePulse()
        {
            (hardware.FGen.Function, hardware.FGen.Frequency, hardware.FGen.Offset) = (FGenFunction.Square, 10e3, 1);
            var source = (IPulseWidthTriggerChannelSource)mso.Trigger.Triggers[0];
            // With a 10 kHz square, each pulse lasts 50 µs, which is past the 40 µs limit. The
            // expected 2 V before and 0 V after place the trigger at the falling edge that ends
            // the pulse.
            mso.UpdateHardwareWithAction(() =>
            {
                (source.DesiredType.CurrentValue, source.AnalogTriggerLevel.CurrentValue, source.LimitOne.CurrentValue) = (TriggerType.PulseWidth, 1, 40e-6);
                mso.LogicAnalyzer.SetSignalEnabled(mso.LogicAnalyzer.DigitalSignals[8], true);
            }, true, true, false);
            AssertEachDelayTakesTheRecordAroundTheTrigger(2, 0);
        }

        /// <summary>
        /// With no delay and with a typed one, a triggered record spans delay - T/2 ... delay + T/2 (T = 1 ms) with CH 1
        /// at <paramref name="before"/> two samples before the trigger and <paramref name="after"/> one sample after it
        /// (the trigger lies within one sample of t = 0), and the logic analyzer on the same time axis.
        /// </summary>
        private void AssertEachDelayTakesTheRecordAroundTheTrigger(double before, double after)
        {
            foreach (double delay in new[] { 250e-6, 0 })
            {
                mso.UpdateHardwareWithAction(() => mso.Trigger.UpdateDelay(delay), true, true);
                Acquire();
                Assert.Equal(TriggerReason.Triggered, mso.Trigger.TriggerReason.CurrentValue);
                // A delay of 250 µs moves Start to -250 µs. The tolerance of 1e5 ps is one sample
                // at 10 MS/s.
                Assert.Equal((delay - 0.5e-3) * 1e12, channel.Data.Start.CurrentValue, 1e5);
                // FirstSampleTime is in seconds; scaled to picoseconds, it must match CH 1's Start
                // within 1 ps.
                Assert.Equal(channel.Data.Start.CurrentValue, ((LogicAnalyzer)mso.LogicAnalyzer).FirstSampleTime * 1e12, 1);
                Assert.Equal((before, after), (Math.Round(ValueAtTrigger(-2), 2), Math.Round(ValueAtTrigger(1), 2)));
            }
        }

        [Fact]
        public void PanningMovesTheVisibleSamplesAndTheDelayMovesTheRecord()
        {
            Acquire();
            Assert.Equal((0, 10000), (channel.Data.VisibleSamplesStartIndex.CurrentValue, channel.Data.VisibleSamplesEndIndex.CurrentValue));
            // The expected 2000 implies 1000 samples per division, so panning by -2 divisions
            // hides the first 2000 samples.
            Assert.True(mso.Timing.TryPan(-2, out double remainder));
            mso.WindowIsChanging();
            Assert.Equal((2000, 10000), (channel.Data.VisibleSamplesStartIndex.CurrentValue, channel.Data.VisibleSamplesEndIndex.CurrentValue));
            // A 0.4 ms delay makes the record span -0.1 ms to 0.9 ms, so the trigger falls 1000
            // samples of 100 ns into it.
            mso.UpdateHardwareWithAction(() => mso.Trigger.UpdateDelay(0.4e-3), true, true);
            Acquire();
            Assert.Equal(0, channel.Data.Samples.CurrentValue[1000], 2);
        }

        [Fact]
        public void TriggerDelayTypedIsTheTriggerPositionFromTheWindowCentre()
        {
            mso.UpdateHardwareWithAction(() => mso.Trigger.UpdateDelay(200e-6), true, true);
            Acquire();
            for (int i = 0; i < 2; i++)
            {
                // Repeating the same relative request must leave Delay at 100 µs rather than
                // adding to it.
                mso.UpdateHardwareWithAction(() => mso.Trigger.UpdateDelayIndicatorRelativeToWindowCenter(100e-6), false, false);
                Acquire();
                Assert.Equal(100e-6, mso.Trigger.Delay.CurrentValue, 12);
                Assert.Equal(100e-6, mso.Trigger.DelayIndicatorRelativeToWindowCenter.CurrentValue, 12);
            }
        }

        [Fact]
        public void ScaleAndOffsetAreCoercedToWhatTheProbeAllows()
        {
            // Before the X10 probe is chosen, 100 V per division is coerced to 1 V and an offset
            // of 100 divisions to 5 V. With X10, the scale becomes 10 V, 100 V is then allowed,
            // and the ±1 V sine reads as ±10 V.
            channel.UpdateVoltsPerDivision(VoltsPerDivision.Volts100);
            Assert.Equal(VoltsPerDivision.Volts1, channel.VoltsPerDivision.CurrentValue);
            channel.UpdateVerticalDivisionsOffset(100);
            Assert.Equal(5, channel.ConvertDivisionsToVolts(channel.VerticalDivisionsOffset.CurrentValue));
            channel.UpdateProbeAttenuation(ChannelProbeAttenuation.X10);
            Assert.Equal(VoltsPerDivision.Volts10, channel.VoltsPerDivision.CurrentValue);
            channel.UpdateVoltsPerDivision(VoltsPerDivision.Volts100);
            Assert.Equal(VoltsPerDivision.Volts100, channel.VoltsPerDivision.CurrentValue);
            Assert.Equal(10, Acquire().Max(), 1);
        }

        [Fact]
        public void AcCouplingRemovesTheDcLevel()
        {
            hardware.FGen.Offset = 2;
            Assert.Equal(2, Acquire().Average(), 1);
            // AC coupling removes the 2 V offset, so the average falls to about 0.
            mso.UpdateHardwareWithAction(() => channel.Coupling.CurrentValue = ChannelCoupling.AC);
            Assert.Equal(0, Acquire().Average(), 1);
        }

        [Fact]
        public void AutoSetupFitsTheSignalAndAFewPeriods()
        {
            hardware.FGen.Offset = 1;
            // For the 0 to 2 V sine, auto setup is expected to pick 500 mV per division, an offset
            // of -1 V and 500 µs per division. That puts five 1 ms periods in the window. Auto
            // setup is also expected to clear AutoSetup afterwards.
            mso.UpdateHardwareWithAction(mso.DoAutoSetup, false);
            Assert.All(mso.Scope.Channels, c => Assert.True(c.Enabled.CurrentValue));
            Assert.Equal(VoltsPerDivision.Millivolts500, channel.VoltsPerDivision.CurrentValue);
            Assert.Equal(-1, channel.ConvertDivisionsToVolts(channel.VerticalDivisionsOffset.CurrentValue), 2);
            Assert.Equal(TimePerDivision.Microseconds500, mso.Timing.TimePerDivision.CurrentValue);
            Assert.False(mso.AutoSetup.CurrentValue);
        }

        [Fact]
        public void TriggerSourcesFollowTheProductAndTheMathChannelCanBeStoredAsReference()
        {
            // The VB-8012 is expected to offer only CH 1 and CH 2 as edge trigger terminals.
            var small = new MsoInstrument(new VirtualBenchDevice("VB", "2", "VB-8012", true));
            Assert.Equal(new[] { TriggerTerminalName.Ch1, TriggerTerminalName.Ch2 },
                ((TriggerSource)small.Trigger.Triggers[0]).Terminal.SupportedEnumValuePairs.Select(pair => pair.Key));
            Acquire();
            var math = (MsoAnalogMathChannel)mso.Scope.AnalogMathChannels[0];
            mso.UpdateHardwareWithAction(() => (math.Enabled.CurrentValue, math.SecondSource.Terminal.CurrentValue) = (true, AnalogChannelName.Channel1));
            var reference = mso.Scope.AnalogReferenceChannels[0];
            // Storing the math channel records Math as both the reference's source and its display
            // name.
            reference.StoreFromChannel(math.AnalogChannelName, mso);
            Assert.Equal(AnalogChannelName.Math, reference.SourceChannel.CurrentValue);
            Assert.Equal("Math", reference.SourceChannelDisplayName.CurrentValue);
        }

        [Fact]
        public void XYModeOffersTheManualCursorsOnTheXYChannel()
        {
            mso.UpdateHardwareWithAction(() =>
            {
                mso.Scope.Channels[1].Enabled.CurrentValue = true;
                // In XY mode, the time cursors are expected to be unavailable and the manual
                // cursors to use volts on the XY channel. Reset puts the first manual cursor at
                // -0.5 on both axes.
                mso.UpdateTimeMode(MsoTimeMode.XY);
            }, false);
            Acquire();
            var cursors = mso.CursorCollection;
            Assert.Equal((CursorType.Manual, false), (cursors.ActiveCursorType.CurrentValue, cursors.TimeCursorGroup.Available.CurrentValue));
            var cursor = cursors.ManualCursorGroup.ManualCursor1;
            Assert.Equal((CursorTerminalName.XYChannel1, "V"), (cursor.Terminal.CurrentValue, cursor.Time.Units.Units));
            cursor.Reset();
            Assert.Equal(-0.5, cursor.Time.CurrentValue, 2);
            Assert.Equal(-0.5, cursor.Voltage.CurrentValue, 2);
        }
    }
}
