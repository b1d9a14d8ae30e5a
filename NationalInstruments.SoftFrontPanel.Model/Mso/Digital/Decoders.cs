using System.Collections.Generic;

namespace NationalInstruments.SoftFrontPanel.SoftwareBuses
{
    /// <summary>Decodes SPI words from digital samples (bit n of a sample = line n).</summary>
    internal sealed class SpiDecoder
    {
        public int ClockLine { get; init; }

        public int DataLine { get; init; }

        /// <summary>Gets the chip select line, or -1 to frame words by clock pauses longer than <see cref="IdleSamples"/>.</summary>
        public int ChipSelectLine { get; init; }

        public bool ChipSelectActiveHigh { get; init; }

        public bool SampleOnRisingEdge { get; init; }

        public bool MostSignificantBitFirst { get; init; }

        public int WordSize { get; init; }

        public double IdleSamples { get; init; }

        /// <summary>Returns each complete word with the sample of its first bit.</summary>
        public IEnumerable<(long Index, ulong Value)> Decode(ulong[] samples)
        {
            ulong word = 0;
            int count = 0;
            long start = 0;
            long lastEdge = long.MinValue / 2;
            for (int i = 1; i < samples.Length; i++)
            {
                bool selected = ChipSelectLine < 0 || Bit(samples[i], ChipSelectLine) == ChipSelectActiveHigh;
                bool idle = ChipSelectLine < 0 && i - lastEdge > IdleSamples;
                if (!selected || idle)
                {
                    word = 0;
                    count = 0;
                }
                bool clock = Bit(samples[i], ClockLine);
                if (selected && clock != Bit(samples[i - 1], ClockLine) && clock == SampleOnRisingEdge)
                {
                    ulong bit = Bit(samples[i], DataLine) ? 1UL : 0UL;
                    start = count == 0 ? i : start;
                    word = MostSignificantBitFirst ? (word << 1) | bit : word | (bit << count);
                    lastEdge = i;
                    if (++count == WordSize)
                    {
                        yield return (start, word);
                        word = 0;
                        count = 0;
                    }
                }
            }
        }

        internal static bool Bit(ulong sample, int line) => ((sample >> line) & 1) != 0;
    }

    internal enum I2cFrameKind
    {
        Start,
        Address,
        Data,
        Stop
    }

    /// <summary>Decodes I2C start and stop conditions, address and data bytes with their acknowledge bits.</summary>
    internal static class I2cDecoder
    {
        /// <summary>Returns the frames in order; an address carries the read/write bit as its lowest bit.</summary>
        public static IEnumerable<(long Index, I2cFrameKind Kind, ulong Value, bool Acknowledged)> Decode(ulong[] samples, int clockLine, int dataLine)
        {
            bool inFrame = false;
            bool addressNext = false;
            int count = 0;
            ulong value = 0;
            long start = 0;
            for (int i = 1; i < samples.Length; i++)
            {
                bool clock = SpiDecoder.Bit(samples[i], clockLine);
                bool wasClock = SpiDecoder.Bit(samples[i - 1], clockLine);
                bool data = SpiDecoder.Bit(samples[i], dataLine);
                bool wasData = SpiDecoder.Bit(samples[i - 1], dataLine);
                if (clock && wasClock && data != wasData)
                {
                    // Data changing while the clock is high: falling is a (repeated) start, rising a stop.
                    yield return (i, data ? I2cFrameKind.Stop : I2cFrameKind.Start, 0, false);
                    inFrame = !data;
                    addressNext = true;
                    count = 0;
                    value = 0;
                }
                else if (inFrame && clock && !wasClock)
                {
                    if (count < 8)
                    {
                        start = count == 0 ? i : start;
                        value = (value << 1) | (data ? 1UL : 0UL);
                        count++;
                    }
                    else
                    {
                        yield return (start, addressNext ? I2cFrameKind.Address : I2cFrameKind.Data, value, !data);
                        addressNext = false;
                        count = 0;
                        value = 0;
                    }
                }
            }
        }
    }
}
