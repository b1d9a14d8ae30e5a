// Stand-in for the programmable power supply of an NI VirtualBench and its driver: each output drives a fixed
// load resistor; the readbacks follow from the setpoints and that load.
using System;
using System.Collections.ObjectModel;

namespace NationalInstruments.VirtualBench
{
    /// <summary>One output of the power supply, wired to a load resistor.</summary>
    public sealed class PowerSupplyChannel
    {
        internal PowerSupplyChannel(string name, double minimumVoltage, double maximumVoltage, double maximumCurrent, double loadOhms)
        {
            Name = name;
            MinimumVoltage = minimumVoltage;
            MaximumVoltage = maximumVoltage;
            MaximumCurrent = maximumCurrent;
            LoadOhms = loadOhms;
            CurrentLimit = maximumCurrent;
        }

        public string Name { get; }

        public double MinimumVoltage { get; }

        public double MaximumVoltage { get; }

        public double MaximumCurrent { get; }

        /// <summary>Gets the resistance of the load wired to the output.</summary>
        public double LoadOhms { get; }

        public bool Enabled { get; set; }

        public double VoltageSetpoint { get; set; }

        public double CurrentLimit { get; set; }

        /// <summary>Gets whether the load would draw more than the current limit, so the output holds the current instead.</summary>
        public bool InConstantCurrent => Enabled && Math.Abs(VoltageSetpoint) / LoadOhms > CurrentLimit;

        public double OutputVoltage =>
            !Enabled ? 0 : InConstantCurrent ? Math.Sign(VoltageSetpoint) * CurrentLimit * LoadOhms : VoltageSetpoint;

        /// <summary>Gets the current the output sources into its load (negative for the negative output).</summary>
        public double OutputCurrent => OutputVoltage / LoadOhms;
    }

    public sealed partial class VirtualBenchDevice
    {
        /// <summary>Gets the outputs +6V, +25V and -25V.</summary>
        public ReadOnlyCollection<PowerSupplyChannel> PowerSupplyChannels { get; } = Array.AsReadOnly(new[]
        {
            new PowerSupplyChannel("+6V", 0, 6, 1, 10),
            new PowerSupplyChannel("+25V", 0, 25, 0.5, 100),
            new PowerSupplyChannel("-25V", -25, 0, 0.5, 100)
        });
    }
}
