namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>An output of the power supply.</summary>
    public partial interface IVpsChannel : IChannel
    {
        IDoubleAttribute VoltageSetpoint { get; }

        /// <summary>Gets the current limit; past it the output holds this current (constant current).</summary>
        IDoubleAttribute AmperageSetpoint { get; }

        IDoubleAttribute VoltageReadbackValue { get; }

        IDoubleAttribute AmperageReadbackValue { get; }

        IEnumAttribute<VpsOperatingMode> OperatingMode { get; }

        /// <summary>Gets whether the -25V output follows the +25V setpoint with the opposite sign (shared by all outputs).</summary>
        IBooleanAttribute Tracking { get; }

        /// <summary>Gets the output that tracks this one, or null.</summary>
        IVpsChannel SlaveChannel { get; }
    }
}
