namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The arbitrary waveform of a function generator channel: samples output as sample * gain + offset.</summary>
    public interface IFGenArbitraryWaveform
    {
        double MinimumInstrumentOutputVoltage { get; }

        double MaximumInstrumentOutputVoltage { get; }

        /// <summary>Gets the samples loaded; available once a waveform is loaded.</summary>
        IAttribute Data { get; }

        IStringAttribute WaveformFileName { get; }

        /// <summary>Gets the names of the waveforms loaded, of which <see cref="OutputIndex"/> is output.</summary>
        IStringArrayAttribute AvailableWaveforms { get; }

        IIntegerAttribute OutputIndex { get; }

        /// <summary>Gets whether the device lets the properties below be changed.</summary>
        IBooleanAttribute CanUpdateProperties { get; }

        /// <summary>Gets a flag that, set true, reads the waveform's file again.</summary>
        IBooleanAttribute ReloadWaveform { get; }

        IIntegerAttribute WaveformSize { get; }

        IDoubleAttribute WaveformSourceMinimum { get; }

        IDoubleAttribute WaveformSourceMaximum { get; }

        IDoubleAttribute SampleRate { get; }

        IDoubleAttribute Gain { get; }

        IDoubleAttribute Offset { get; }

        IDoubleAttribute WaveformOutputMinimum { get; }

        IDoubleAttribute WaveformOutputMaximum { get; }

        /// <summary>Sets gain and offset so that the waveform spans from <paramref name="minimum"/> to <paramref name="maximum"/>.</summary>
        void UpdateOutputRange(double minimum, double maximum);

        /// <summary>Outputs the waveform at <paramref name="index"/> of <see cref="AvailableWaveforms"/>.</summary>
        void UpdateOutputWaveform(int index);

        /// <summary>Gets the group a waveform is listed under: the folder of its file.</summary>
        string GetGroupFromWaveformIndex(int index);
    }
}
