using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.Controls
{
    /// <summary>
    /// Data of a digital line's plot, kept compressed as the model holds it: one state per change and the
    /// sample index at which each state starts. The plot shows it while <see cref="Enabled"/> is on.
    /// </summary>
    public sealed class CompressedDigitalWaveform
    {
        public CompressedDigitalWaveform(IBooleanAttribute enabled, IDigitalSampleArrayAttribute states, IIntegerArrayAttribute timestamps)
        {
            Enabled = enabled;
            States = states;
            Timestamps = timestamps;
        }

        public IBooleanAttribute Enabled { get; }

        public IDigitalSampleArrayAttribute States { get; }

        public IIntegerArrayAttribute Timestamps { get; }
    }

    /// <summary>Data of a software bus's plot: the values the model decoded and where each starts.</summary>
    public sealed class DecodedSoftwareBusData
    {
        public DecodedSoftwareBusData(ISoftwareBus bus)
        {
            Bus = bus;
        }

        public ISoftwareBus Bus { get; }
    }
}
