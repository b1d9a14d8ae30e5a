using NationalInstruments.Controls;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.Controls
{
    /// <summary>
    /// Data of an analog channel's plot: the channel's waveform with what the plot needs to show it, the time axis,
    /// the timebase that turns the waveform's ticks into time, and the intensity of digital phosphor.
    /// </summary>
    public sealed class AnalogWaveform
    {
        public AnalogWaveform(IAnalogWaveform waveform, IMsoAnalogChannel channel, AxisDouble timeAxis, ITiming timing, IIntegerAttribute digitalPhosphorGamma)
        {
            Waveform = waveform;
            Channel = channel;
            TimeAxis = timeAxis;
            Timing = timing;
            DigitalPhosphorGamma = digitalPhosphorGamma;
        }

        public IAnalogWaveform Waveform { get; }

        public IMsoAnalogChannel Channel { get; }

        public AxisDouble TimeAxis { get; }

        public ITiming Timing { get; }

        public IIntegerAttribute DigitalPhosphorGamma { get; }

        /// <summary>Gets the sample mode the waveform was acquired with.</summary>
        public MsoSampleMode WaveformSampleMode => Waveform.SampleMode.CurrentValue;
    }

    /// <summary>Data of the XY plot: the XY channel whose X and Y sources it shows.</summary>
    public sealed class XYWaveform
    {
        public XYWaveform(IMsoXYChannel channel)
        {
            Channel = channel;
        }

        public IMsoXYChannel Channel { get; }

        public MsoSampleMode WaveformSampleMode => Channel.Data.SampleMode.CurrentValue;
    }
}
