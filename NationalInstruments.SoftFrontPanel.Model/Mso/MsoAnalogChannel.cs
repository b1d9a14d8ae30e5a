/*
 * Models one analog channel of the graph. Its vertical scale is a 1-2-5 index that MsoScales.Volts
 * turns into volts per division, its offset is held in divisions, and it owns a full waveform and
 * a thumbnail waveform. The input settings are created for every channel but are marked available
 * only when the input flag is set. The allowed scales and offsets depend on the probe attenuation
 * and the current scale, so UpdateRanges recomputes both, and the constructor and the scale and
 * probe update methods call it after each change.
 */
using System;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>
    /// A channel of the analog graph: scale, offset and waveform. The input settings (coupling, probe, filter,
    /// impedance) are available on analog inputs only.
    /// </summary>
    internal class MsoAnalogChannel : Channel, IMsoAnalogChannel
    {
        /// <summary>The vertical divisions of the screen.</summary>
        internal const double VerticalDivisions = 8;

        /// <summary>The largest offset at the probe tip of a 1x probe, in volts.</summary>
        private const double MaximumOffset = 5;

        /// <summary>
        /// The last argument passed to the base constructor is true only for Channel1.
        /// </summary>
        internal MsoAnalogChannel(Action<IAttribute> changed, string name, AnalogChannelName channelName, bool input)
            : base(changed, name, channelName == AnalogChannelName.Channel1)
        {
            AnalogChannelName = channelName;
            VoltsPerDivision = new EnumAttribute<VoltsPerDivision>(changed, Model.VoltsPerDivision.Volts1);
            // The zero bounds given here are replaced by UpdateRanges at the end of the
            // constructor.
            VerticalDivisionsOffset = new DoubleAttribute(changed, 0, 0, 0, AttributeUnits.Empty);
            Data = new MsoWaveform(changed);
            ThumbnailData = new MsoWaveform(changed);
            Coupling = new EnumAttribute<ChannelCoupling>(changed, ChannelCoupling.DC, (ChannelCoupling.DC, "DC"), (ChannelCoupling.AC, "AC"))
                { Available = input };
            ProbeAttenuation = new EnumAttribute<ChannelProbeAttenuation>(changed, ChannelProbeAttenuation.X1,
                (ChannelProbeAttenuation.X1, "1x"), (ChannelProbeAttenuation.X10, "10x")) { Available = input };
            FilterBandwidth = new EnumAttribute<FilterBandwidth>(changed, Model.FilterBandwidth.Full,
                (Model.FilterBandwidth.Full, "Full"), (Model.FilterBandwidth.TwentyMegahertz, "20 MHz")) { Available = input };
            // Read-only indicators that the model writes itself; UpdateRanges sets the bandwidth
            // one.
            FilterBandwidthIndicator = new StringAttribute(changed, string.Empty) { Access = AttributeAccess.ReadOnly };
            InputImpedance = new EnumAttribute<MsoInputImpedance>(changed, MsoInputImpedance.OneMegaohm,
                (MsoInputImpedance.OneMegaohm, "1 M\u03a9")) { Available = input };
            InputImpedanceIndicator = new StringAttribute(changed, string.Empty) { Access = AttributeAccess.ReadOnly };
            // Makes the scale list and offset range match the initial probe before anything is
            // read; the probe counts as 1x when its setting is unavailable.
            UpdateRanges();
        }

        public AnalogChannelName AnalogChannelName { get; internal set; }

        /// <summary>Gets or sets the measurements of an analog input.</summary>
        internal IAnalogMeasurements InputMeasurements { get; set; }

        public EnumAttribute<VoltsPerDivision> VoltsPerDivision { get; }

        public DoubleAttribute VerticalDivisionsOffset { get; }

        public MsoWaveform Data { get; }

        public MsoWaveform ThumbnailData { get; }

        public EnumAttribute<ChannelCoupling> Coupling { get; }

        public EnumAttribute<ChannelProbeAttenuation> ProbeAttenuation { get; }

        public EnumAttribute<FilterBandwidth> FilterBandwidth { get; }

        public StringAttribute FilterBandwidthIndicator { get; }

        public EnumAttribute<MsoInputImpedance> InputImpedance { get; }

        public StringAttribute InputImpedanceIndicator { get; }

        /// <summary>
        /// Turns the step index into volts: index i gives 1 mV × {1,2,5}[i % 3] × 10^(i / 3), so
        /// index 9 is 1 V and index 10 is 2 V.
        /// </summary>
        public double Volts => MsoScales.Volts(VoltsPerDivision.CurrentValue);

        /// <summary>
        /// Half the screen height in volts, using 8 / 2 divisions: at 1 V per division this is 4 V.
        /// </summary>
        public double VerticalDisplay => Volts * VerticalDivisions / 2;

        public override bool SupportsAveraging => true;

        public override bool SupportsPersistence => true;

        IAnalogMeasurements IMsoAnalogChannel.Measurements => InputMeasurements;

        IEnumAttribute<VoltsPerDivision> IMsoAnalogChannel.VoltsPerDivision => VoltsPerDivision;

        IDoubleAttribute IMsoAnalogChannel.VerticalDivisionsOffset => VerticalDivisionsOffset;

        IAnalogWaveform IMsoAnalogChannel.Data => Data;

        IAnalogWaveform IMsoAnalogChannel.ThumbnailData => ThumbnailData;

        IEnumAttribute<ChannelCoupling> IMsoAnalogChannel.Coupling => Coupling;

        IEnumAttribute<ChannelProbeAttenuation> IMsoAnalogChannel.ProbeAttenuation => ProbeAttenuation;

        IEnumAttribute<FilterBandwidth> IMsoAnalogChannel.FilterBandwidth => FilterBandwidth;

        IStringAttribute IMsoAnalogChannel.FilterBandwidthIndicator => FilterBandwidthIndicator;

        IEnumAttribute<MsoInputImpedance> IMsoAnalogChannel.InputImpedance => InputImpedance;

        IStringAttribute IMsoAnalogChannel.InputImpedanceIndicator => InputImpedanceIndicator;

        /// <summary>
        /// The offset is not included, so these convert a distance in divisions; for example, 3
        /// divisions at 2 V per division is 6 V.
        /// </summary>
        public double ConvertDivisionsToVolts(double divisions) => divisions * Volts;

        public double ConvertVoltsToDivisions(double volts) => volts / Volts;

        /// <summary>
        /// UpdateRanges follows because the offset limit depends on the volts per division.
        /// </summary>
        public void UpdateVoltsPerDivision(VoltsPerDivision value)
        {
            VoltsPerDivision.CurrentValue = value;
            UpdateRanges();
        }

        public void UpdateVerticalDivisionsOffset(double divisions) => VerticalDivisionsOffset.CurrentValue = divisions;

        public void UpdateProbeAttenuation(ChannelProbeAttenuation value)
        {
            var old = ProbeAttenuation.CurrentValue;
            ProbeAttenuation.CurrentValue = value;
            // Keeps the volts per division at the probe tip unchanged by moving the scale index
            // three steps per factor of ten in attenuation. For a ratio of 10, log10 is 1 and
            // index 9 (1 V) becomes 12 (10 V); a ratio of 0.1 moves it back by 3. The ratio uses
            // the attributes' numeric values after the new one is assigned.
            var scaled = VoltsPerDivision.CurrentValue + 3 * (int)Math.Round(Math.Log10((double)ProbeAttenuation.CurrentValue / (double)old));
            // Shifts the supported scale list to the new probe first, so the list already covers
            // the scaled index when it is assigned.
            UpdateRanges();
            VoltsPerDivision.CurrentValue = scaled;
            // Runs again because the offset limit depends on the new volts per division.
            UpdateRanges();
        }

        /// <summary>Brings the scales and offsets the probe allows into the attributes, and the indicators up to date.</summary>
        internal void UpdateRanges()
        {
            // Without available probe settings the attenuation counts as 1.
            double probe = ProbeAttenuation.Available ? (double)ProbeAttenuation.CurrentValue : 1;
            // Each factor of ten in attenuation shifts the list by three 1-2-5 steps; at 1x the
            // list starts at index 0 (1 mV).
            var first = (VoltsPerDivision)(3 * (int)Math.Round(Math.Log10(probe)));
            // Thirteen consecutive indices, first to first + 12; at 1x that is 1 mV to 10 V, named
            // by MsoScales.Format as "1 mV" up to "10 V".
            VoltsPerDivision.SetSupportedValues(MsoScales.Pairs<VoltsPerDivision>(MsoScales.Volts, "V", first, first + 12));
            // The probe-tip offset limit in divisions, never less than half the screen. At 1x and
            // 1 V per division it is 5 / 1 = 5 divisions; at 2 V it would be 2.5, so 4 is used
            // instead.
            double limit = Math.Max(MaximumOffset * probe / Volts, VerticalDivisions / 2);
            VerticalDivisionsOffset.SetRange(-limit, limit);
            // Shows "BW" whenever the bandwidth is limited and nothing at full bandwidth.
            FilterBandwidthIndicator.Update(FilterBandwidth.CurrentValue == Model.FilterBandwidth.Full ? string.Empty : "BW");
        }
    }
}
