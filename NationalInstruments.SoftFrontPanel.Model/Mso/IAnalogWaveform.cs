namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>
    /// The waveform of an analog channel: samples spaced by <see cref="Delta"/> from <see cref="Start"/>, in common
    /// timebase ticks from the trigger (<see cref="ITiming.ConvertSecondsToCommonTBTicks"/>).
    /// </summary>
    public partial interface IAnalogWaveform
    {
        /// <summary>Gets the samples; with a stride above 1 each sample is a group of that many values.</summary>
        IDoubleArrayAttribute Samples { get; }

        IEnumAttribute<SampleStride> SampleStride { get; }

        /// <summary>Gets the sample mode the waveform was acquired with.</summary>
        IEnumAttribute<MsoSampleMode> SampleMode { get; }

        IDoubleAttribute Start { get; }

        IDoubleAttribute Delta { get; }

        /// <summary>Gets the index (in samples, not values) of the first sample in the displayed window.</summary>
        IIntegerAttribute VisibleSamplesStartIndex { get; }

        IIntegerAttribute VisibleSamplesEndIndex { get; }

        byte[] Intensity { get; }
    }
}
