namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The output of the function generator; <see cref="IChannel.Enabled"/> starts and stops it.</summary>
    public partial interface IFGenChannel : IChannel
    {
        IEnumAttribute<FGenWaveformType> WaveformType { get; }

        IDoubleAttribute Frequency { get; }

        /// <summary>Gets the peak-to-peak amplitude.</summary>
        IDoubleAttribute Amplitude { get; }

        IDoubleAttribute DCOffset { get; }

        /// <summary>Gets the percentage of each period a square wave is high.</summary>
        IDoubleAttribute DutyCycle { get; }

        /// <summary>Gets the percentage of each period a triangle wave rises.</summary>
        IDoubleAttribute Symmetry { get; }

        IEnumAttribute<VoltageMode> VoltageMode { get; }

        IBooleanAttribute FilterEnabled { get; }

        /// <summary>Gets whether a self-calibration runs; setting it true starts one.</summary>
        IBooleanAttribute SelfCalibrate { get; }

        IFGenArbitraryWaveform ArbitraryWaveform { get; }
    }
}
