/*
 * Feeds a LogicAnalyzer raw acquisitions through OnAcquired, then reads back per-line data, timing
 * measurements and decoded bus values. Each sample is a 64-bit word whose bit n is the level of
 * digital line n, so several lines can be written side by side. Bus tests add a software bus,
 * acquire, and then call Redecode after changing bus settings, without acquiring again.
 */
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.SoftFrontPanel.Model;
using Xunit;

namespace VirtualBench.Tests
{
    public class DigitalTests
    {
        /// <summary>
        /// xUnit builds a new DigitalTests for each test, so every test starts with its own
        /// analyzer.
        /// </summary>
        private readonly LogicAnalyzer analyzer = new LogicAnalyzer(null, null);

        /// <summary>
        /// Records bus additions as "+name" and removals as "-name", so the order of notifications
        /// can be compared as a list.
        /// </summary>
        private sealed class Observer : ILogicAnalyzerObserver
        {
            public readonly List<string> Events = new List<string>();

            public void OnAddSoftwareBus(ILogicAnalyzer logicAnalyzer, ISoftwareBus bus) => Events.Add("+" + bus.Name.CurrentValue);

            public void OnRemoveSoftwareBus(ILogicAnalyzer logicAnalyzer, ISoftwareBus bus) => Events.Add("-" + bus.Name.CurrentValue);
        }

        /// <summary>Builds samples from (line, levels) pairs; all lists have the same length.</summary>
        private static ulong[] Samples(params (int Line, int[] Levels)[] lines) =>
            Enumerable.Range(0, lines[0].Levels.Length)
                .Select(i => lines.Aggregate(0UL, (sample, line) => sample | (ulong)line.Levels[i] << line.Line)).ToArray();

        /// <summary>
        /// Returns the last bus of type T in SoftwareBuses, which the tests take to be the bus that
        /// was just added.
        /// </summary>
        private T AddBus<T>(BusType type)
        {
            analyzer.AddSoftwareBus(type);
            return analyzer.SoftwareBuses.OfType<T>().Last();
        }

        [Fact]
        public void TurnedOnTheLogicAnalyzerGivesTheDataOfTheEnabledLines()
        {
            analyzer.ToggleAll();
            Assert.True(analyzer.Enabled.CurrentValue);
            analyzer.OnAcquired(Samples((0, new[] { 0, 0, 1, 1, 0 }), (8, new[] { 1, 1, 1, 1, 1 })));
            var line0 = analyzer.Channels[0];
            Assert.Equal(new ulong[] { 0, 1, 0 }, line0.Data.CurrentValue);
            Assert.Equal(new long[] { 0, 2, 4 }, line0.Timestamps.CurrentValue);
            Assert.Empty(analyzer.Channels[8].Data.CurrentValue);

            analyzer.ToggleAll();
            Assert.False(line0.Enabled.CurrentValue);
            Assert.True(line0.EnabledHistory.CurrentValue);
        }

        [Fact]
        public void LoadedLineStatesTurnTheLogicAnalyzerOn()
        {
            analyzer.Channels[9].Enabled.CurrentValue = true;
            analyzer.UpdateEnabled();
            Assert.True(analyzer.Enabled.CurrentValue);
            Assert.True(analyzer.HardwareBuses[1].Enabled.CurrentValue);
        }

        [Fact]
        public void DigitalLineMeasuresItsTiming()
        {
            analyzer.ToggleAll();
            // Rising edges at indices 2 and 7 give a period of 5 samples, with 3 of them high. The
            // expected 20 MHz implies 10 ns per sample, so the positive width is 30 ns and the
            // duty is 3/5 = 60 %.
            analyzer.OnAcquired(Samples((0, new[] { 0, 0, 1, 1, 1, 0, 0, 1, 1, 1, 0, 0, 1 })));
            IMsoDigitalChannel line0 = analyzer.Channels[0];
            var values = line0.Measurements.AllMeasurements.ToDictionary(m => m.ShortName.CurrentValue, m => m.Measurement);
            Assert.Equal(20e6, values["Freq"].CurrentValue, 1e-3);
            Assert.Equal(30e-9, values["+Width"].CurrentValue, 1e-15);
            Assert.Equal(60, values["Duty"].CurrentValue, 1e-9);
            Assert.False(((IMsoDigitalChannel)analyzer.Channels[8]).HasMeasurements.CurrentValue);
            Assert.False(analyzer.Channels[8].Measurements.AllMeasurements[0].Measurement.Available);
        }

        [Fact]
        public void BusesAreAddedOnTopAndRemovedUntilExhausted()
        {
            var observer = new Observer();
            analyzer.Observer = observer;
            analyzer.AddSoftwareBus(BusType.Spi);
            var bus = analyzer.SoftwareBuses.Single();
            Assert.Same(bus, analyzer.DigitalSignals[0]);
            Assert.True(analyzer.Enabled.CurrentValue);
            analyzer.RemoveSoftwareBus(bus);
            Assert.Empty(analyzer.SoftwareBuses);
            Assert.Equal(new[] { "+SPI 1", "-SPI 1" }, observer.Events);
            for (int i = 0; i < 8; i++)
            {
                analyzer.AddSoftwareBus(BusType.I2c);
            }
            Assert.True(analyzer.AreBusesExhausted.CurrentValue);
        }

        [Fact]
        public void SpiDecodesAByteInMode0()
        {
            var spi = AddBus<ISpiBus>(BusType.Spi);
            // 0xB2, MSB first: data changes while the clock is low, read on the rising edge; chip select low.
            var bits = new[] { 1, 0, 1, 1, 0, 0, 1, 0 };
            // After one idle sample, each bit adds a low and then a high clock sample, with the
            // data held for both. The first rising edge, where the byte's timestamp is taken, is
            // therefore index 2.
            var clock = new List<int> { 0 };
            var data = new List<int> { 0 };
            foreach (int bit in bits)
            {
                clock.AddRange(new[] { 0, 1 });
                data.AddRange(new[] { bit, bit });
            }
            clock.Add(0);
            data.Add(0);
            analyzer.OnAcquired(Samples((0, clock.ToArray()), (1, data.ToArray()), (2, new int[clock.Count])));
            Assert.Equal(new[] { "0xB2" }, spi.DecodedData.CurrentValue);
            Assert.Equal(new long[] { 2 }, spi.DecodedTimestampIndices.CurrentValue);

            // With chip select active high, the line held low selects nothing and no byte decodes.
            // With polarity None, the same bits read least significant bit first give 01001101,
            // which is 0x4D.
            spi.BitOrder.CurrentValue = BitOrder.LeastSignificantBitFirst;
            spi.ChipSelectPolarity.CurrentValue = ChipSelectPolarity.ActiveHigh;
            analyzer.Redecode();
            Assert.Empty(spi.DecodedData.CurrentValue);
            spi.ChipSelectPolarity.CurrentValue = ChipSelectPolarity.None;
            spi.OnUpdateChipSelectPolarity();
            analyzer.Redecode();
            Assert.Equal(new[] { "0x4D" }, spi.DecodedData.CurrentValue);
        }

        [Fact]
        public void I2cDecodesAddressAndDataWithAcknowledge()
        {
            var i2c = AddBus<II2cBus>(BusType.I2c);
            // The leading samples drop SDA while SCL is high, a Start. Each Bit pulses SCL low,
            // high, low with SDA held. The closing samples raise SDA while SCL is high, a Stop.
            var scl = new List<int> { 1, 1 };
            var sda = new List<int> { 1, 0 };
            void Bit(int level)
            {
                scl.AddRange(new[] { 0, 1, 0 });
                sda.AddRange(new[] { level, level, level });
            }
            // Seven address bits 1010000 (0x50), a 0 for write, a 0 acknowledge, eight data bits
            // 10100101 (0xA5) and a final 0 acknowledge.
            foreach (int level in new[] { 1, 0, 1, 0, 0, 0, 0, 0, 0, 1, 0, 1, 0, 0, 1, 0, 1, 0 })
            {
                Bit(level);
            }
            scl.AddRange(new[] { 1, 1 });
            sda.AddRange(new[] { 0, 1 });
            analyzer.OnAcquired(Samples((0, scl.ToArray()), (1, sda.ToArray())));
            Assert.Equal(new[] { "Start", "0x50 W ACK", "0xA5 ACK", "Stop" }, i2c.DecodedData.CurrentValue);
        }

        [Fact]
        public void ParallelBusShowsEachNewValueOfItsLines()
        {
            var parallel = AddBus<IParallelBus>(BusType.Parallel);
            var samples = new ulong[] { 0x3, 0x3, 0xA };
            analyzer.OnAcquired(samples);
            Assert.Equal(new[] { "0x3", "0xA" }, parallel.DecodedData.CurrentValue);
            Assert.Equal(new long[] { 0, 2 }, parallel.DecodedTimestampIndices.CurrentValue);
            parallel.ReverseDataChannels();
            parallel.RemoveDataChannel(analyzer.Channels[0]);
            analyzer.Redecode();
            Assert.Equal(new[] { "0x4", "0x5" }, parallel.DecodedData.CurrentValue);
        }
    }
}
