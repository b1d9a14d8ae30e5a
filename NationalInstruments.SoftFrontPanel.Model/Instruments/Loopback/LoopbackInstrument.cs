/*
 * Test instrument that writes one double to the device and reads back what the device holds.
 * OnDeviceStart starts the attribute from the device's value; ApplySettings writes the attribute
 * and then replaces it with the value read back, so the observer sees what the device echoed. No
 * attribute is registered as a setting, so configurations save nothing for it.
 */
using System;
using System.Collections.ObjectModel;
using NationalInstruments.VirtualBench;

namespace NationalInstruments.SoftFrontPanel.Model
{
    internal sealed partial class LoopbackInstrument : Instrument, ILoopbackInstrument
    {
        private readonly VirtualBenchDevice hardware;
        private readonly LoopbackChannel channel;

        public LoopbackInstrument(VirtualBenchDevice hardware)
            : base("Loopback")
        {
            this.hardware = hardware;
            channel = new LoopbackChannel(OnAttributeChanged);
            Channels = Array.AsReadOnly<ILoopbackChannel>(new[] { channel });
        }

        public ReadOnlyCollection<ILoopbackChannel> Channels { get; }

        /// <summary>Reads the device's value and tells the configuration read.</summary>
        /// <summary>Starts from the value the device holds.</summary>
        internal override void OnDeviceStart()
        {
            // Runs as a batch, posted to the observer's thread when needed, before the base start.
            UpdateFromDevice(() => channel.Data.Update(hardware.ReadLoopback()));
            base.OnDeviceStart();
        }

        protected override void ApplySettings()
        {
            hardware.WriteLoopback(channel.Data.CurrentValue);
            // Reading back in the same batch tells the observer the device's value rather than the
            // one written.
            channel.Data.Update(hardware.ReadLoopback());
        }

        private sealed class LoopbackChannel : Channel, ILoopbackChannel
        {
            public LoopbackChannel(Action<IAttribute> changed)
                : base(changed, "Loopback")
            {
                // The range spans every finite double.
                Data = new DoubleAttribute(changed, 0, double.MinValue, double.MaxValue);
            }

            public DoubleAttribute Data { get; }

            IDoubleAttribute ILoopbackChannel.Data => Data;
        }
    }
}
