namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>
    /// A channel drawn on the analog graph: an analog input, and the base of the math, FFT, reference and XY channels.
    /// The vertical position is an offset in divisions; the screen shows <see cref="VerticalDisplay"/> volts either side.
    /// </summary>
    public partial interface IMsoAnalogChannel : IChannel
    {
        AnalogChannelName AnalogChannelName { get; }

        IEnumAttribute<VoltsPerDivision> VoltsPerDivision { get; }

        /// <summary>Gets the position of the zero volt level, in divisions from the centre of the screen.</summary>
        IDoubleAttribute VerticalDivisionsOffset { get; }

        /// <summary>Gets half the height of the screen in volts.</summary>
        double VerticalDisplay { get; }

        /// <summary>Gets the acquired waveform, positioned in the displayed window.</summary>
        IAnalogWaveform Data { get; }

        /// <summary>Gets the acquired waveform, all of it visible (the thumbnail graph).</summary>
        IAnalogWaveform ThumbnailData { get; }

        IEnumAttribute<ChannelCoupling> Coupling { get; }

        IEnumAttribute<ChannelProbeAttenuation> ProbeAttenuation { get; }

        IEnumAttribute<FilterBandwidth> FilterBandwidth { get; }

        /// <summary>Gets the short text shown on the channel when a bandwidth limit is on (else empty).</summary>
        IStringAttribute FilterBandwidthIndicator { get; }

        IEnumAttribute<MsoInputImpedance> InputImpedance { get; }

        /// <summary>Gets the short text shown on the channel for a non-default input impedance (else empty).</summary>
        IStringAttribute InputImpedanceIndicator { get; }

        double ConvertDivisionsToVolts(double divisions);

        double ConvertVoltsToDivisions(double volts);

        /// <summary>Changes the scale; the offset in divisions stays, coerced into its new range.</summary>
        void UpdateVoltsPerDivision(VoltsPerDivision value);

        /// <summary>Moves the zero volt level, coerced into the offsets the scale allows.</summary>
        void UpdateVerticalDivisionsOffset(double divisions);

        /// <summary>Changes the probe, scaling the volts per division with it.</summary>
        void UpdateProbeAttenuation(ChannelProbeAttenuation value);
    }
}
