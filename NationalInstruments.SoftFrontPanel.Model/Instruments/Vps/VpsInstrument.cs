/*
 * Models the power supply as one channel per hardware output, all sharing one tracking flag that
 * is saved as a setting. ApplySettings first copies the master's negated voltage setpoint to its
 * follower when tracking is on, then pushes every channel to the output with the same index. It
 * relies on the channel array keeping the hardware's output order, since Select preserves it.
 * EnableAllChannels and DisableAllChannels only change the channels' Enabled attributes; the
 * device sees the change when ApplySettings next runs.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using NationalInstruments.VirtualBench;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The power supply; with tracking on, the -25V output follows the +25V setpoint.</summary>
    internal sealed partial class VpsInstrument : Instrument, IVpsInstrument
    {
        private readonly VirtualBenchDevice hardware;
        private readonly VpsChannel[] channels;
        private readonly VpsChannel master;

        public VpsInstrument(VirtualBenchDevice hardware)
            : base("Vps")
        {
            this.hardware = hardware;
            // One tracking attribute is created here and handed to every channel, so it holds the
            // same state whichever channel it is read through.
            var tracking = Setting("Vps.Tracking", new BooleanAttribute(OnAttributeChanged, false));
            channels = hardware.PowerSupplyChannels.Select(output => new VpsChannel(OnAttributeChanged, output, tracking)).ToArray();
            // Requires at least three outputs: index 1 is the master and index 2 follows its
            // voltage when tracking is on.
            master = channels[1];
            master.SlaveChannel = channels[2];
            foreach (var channel in channels)
            {
                // Each channel contributes voltage and current setpoints as settings and the two
                // readbacks as readings, keyed by "Vps." plus the channel name.
                Setting("Vps." + channel.Name.CurrentValue + ".Voltage", channel.VoltageSetpoint);
                Setting("Vps." + channel.Name.CurrentValue + ".Current", channel.AmperageSetpoint);
                Reading("Vps." + channel.Name.CurrentValue + ".VoltageReadback", channel.VoltageReadbackValue);
                Reading("Vps." + channel.Name.CurrentValue + ".CurrentReadback", channel.AmperageReadbackValue);
            }
            Channels = Array.AsReadOnly<IVpsChannel>(channels);
        }

        public ReadOnlyCollection<IVpsChannel> Channels { get; }

        public void EnableAllChannels() => SetAllEnabled(true);

        public void DisableAllChannels() => SetAllEnabled(false);

        /// <summary>Writes the settings to the device and tells the configuration read.</summary>
        protected override void ApplySettings()
        {
            var slave = master.SlaveChannel;
            bool tracking = master.Tracking.CurrentValue;
            // The follower's setpoint is locked while tracking and becomes editable again as soon
            // as tracking is turned off.
            slave.VoltageSetpoint.Access = tracking ? AttributeAccess.ReadOnly : AttributeAccess.ReadWrite;
            if (tracking)
            {
                // Negates the master, so a master setpoint of 12.5 gives the follower -12.5. This
                // runs before the loop below so the tracked value reaches the hardware in the same
                // pass.
                slave.VoltageSetpoint.Update(-master.VoltageSetpoint.CurrentValue);
            }
            for (int i = 0; i < channels.Length; i++)
            {
                channels[i].Apply(hardware.PowerSupplyChannels[i]);
            }
        }

        private void SetAllEnabled(bool enabled)
        {
            foreach (var channel in channels)
            {
                channel.Enabled.CurrentValue = enabled;
            }
        }
    }
}
