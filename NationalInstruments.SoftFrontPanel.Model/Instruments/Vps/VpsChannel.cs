/*
 * Holds one power-supply output's settings and readings as attributes and moves them between those
 * attributes and the hardware output. The constructor sizes each attribute from the output's own
 * voltage and current limits. Apply then writes the voltage setpoint, current limit and enable
 * state, and reads back voltage, current and regulation mode. The tracking flag is a single
 * attribute passed in and shared with the other outputs, and the explicit interface members expose
 * the same attributes under their interface types.
 */
using System;
using NationalInstruments.VirtualBench;

namespace NationalInstruments.SoftFrontPanel.Model
{
    internal sealed class VpsChannel : Channel, IVpsChannel
    {
        public VpsChannel(Action<IAttribute> changed, PowerSupplyChannel output, BooleanAttribute tracking)
            : base(changed, output.Name, false)
        {
            var volts = new AttributeUnits("V", MetricPrefix.Milli, MetricPrefix.None);
            var amperes = new AttributeUnits("A", MetricPrefix.Milli, MetricPrefix.None);
            VoltageSetpoint = new DoubleAttribute(changed, 0, output.MinimumVoltage, output.MaximumVoltage, volts, "0.000");
            // The current limit starts at the output's maximum current and may range from 0 up to
            // that maximum, while the voltage setpoint starts at 0.
            AmperageSetpoint = new DoubleAttribute(changed, output.MaximumCurrent, 0, output.MaximumCurrent, amperes, "0.000");
            VoltageReadbackValue = new DoubleAttribute(changed, 0, output.MinimumVoltage, output.MaximumVoltage, volts, "0.000")
                { Access = AttributeAccess.ReadOnly };
            // The current readback range starts at 0, which is why Apply stores the absolute value
            // of the measured current.
            AmperageReadbackValue = new DoubleAttribute(changed, 0, 0, output.MaximumCurrent, amperes, "0.000")
                { Access = AttributeAccess.ReadOnly };
            // Read-only, because it only reports what Apply reads from the device: Off, CV or CC.
            OperatingMode = new EnumAttribute<VpsOperatingMode>(changed, VpsOperatingMode.DisabledNoCompliance,
                (VpsOperatingMode.DisabledNoCompliance, "Off"), (VpsOperatingMode.ConstantVoltage, "CV"), (VpsOperatingMode.ConstantCurrent, "CC"))
                { Access = AttributeAccess.ReadOnly };
            Tracking = tracking;
        }

        public DoubleAttribute VoltageSetpoint { get; }

        public DoubleAttribute AmperageSetpoint { get; }

        public DoubleAttribute VoltageReadbackValue { get; }

        public DoubleAttribute AmperageReadbackValue { get; }

        public EnumAttribute<VpsOperatingMode> OperatingMode { get; }

        public BooleanAttribute Tracking { get; }

        /// <summary>
        /// Null unless the owning instrument links a follower here; only the channel that is set up
        /// as master has one.
        /// </summary>
        public VpsChannel SlaveChannel { get; set; }

        IDoubleAttribute IVpsChannel.VoltageSetpoint => VoltageSetpoint;

        IDoubleAttribute IVpsChannel.AmperageSetpoint => AmperageSetpoint;

        IDoubleAttribute IVpsChannel.VoltageReadbackValue => VoltageReadbackValue;

        IDoubleAttribute IVpsChannel.AmperageReadbackValue => AmperageReadbackValue;

        IEnumAttribute<VpsOperatingMode> IVpsChannel.OperatingMode => OperatingMode;

        IBooleanAttribute IVpsChannel.Tracking => Tracking;

        IVpsChannel IVpsChannel.SlaveChannel => SlaveChannel;

        /// <summary>Writes the settings to the output and reads its voltage, current and regulation back.</summary>
        internal void Apply(PowerSupplyChannel output)
        {
            // Setpoints are written before the enable state, so an output being switched on
            // already has its new voltage and current limit.
            output.VoltageSetpoint = VoltageSetpoint.CurrentValue;
            output.CurrentLimit = AmperageSetpoint.CurrentValue;
            output.Enabled = Enabled.CurrentValue;
            VoltageReadbackValue.Update(output.OutputVoltage);
            AmperageReadbackValue.Update(Math.Abs(output.OutputCurrent));
            // Uses the enable state read back from the output after the write, so a disabled
            // output reports Off whatever its regulation flag says; otherwise constant-current is
            // chosen when the output reports it, and constant voltage in every other case.
            OperatingMode.Update(!output.Enabled ? VpsOperatingMode.DisabledNoCompliance
                : output.InConstantCurrent ? VpsOperatingMode.ConstantCurrent : VpsOperatingMode.ConstantVoltage);
        }
    }
}
