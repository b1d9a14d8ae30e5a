/*
 * Models the device's GPIO lines as one channel whose lines each have a direction and a level.
 * Every line registers its Direction and State under "Gpio.<index>." keys, and the trigger signal
 * source is registered as "Gpio.SignalSource", so configurations save them all. ApplySettings sets
 * the trigger output, configures every line, then reads the level of each input line back into its
 * State within the same batch, so the observer sees the read levels together with the user's
 * change.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using NationalInstruments.VirtualBench;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The eight GPIO lines: outputs drive the level set, inputs read the level on the line.</summary>
    internal sealed partial class GpioInstrument : Instrument, IGpioInstrument
    {
        private readonly VirtualBenchDevice hardware;
        private readonly GpioLine[] lines;
        private readonly EnumAttribute<BncTriggerSignalSource> signalSource;

        public GpioInstrument(VirtualBenchDevice hardware)
            : base("Gpio")
        {
            this.hardware = hardware;
            // One line per index from 0 to GpioLineCount - 1; each line's constructor registers
            // its settings on this instrument.
            lines = Enumerable.Range(0, VirtualBenchDevice.GpioLineCount).Select(line => new GpioLine(this, line)).ToArray();
            signalSource = Setting("Gpio.SignalSource", new EnumAttribute<BncTriggerSignalSource>(OnAttributeChanged, BncTriggerSignalSource.None,
                (BncTriggerSignalSource.None, "None"), (BncTriggerSignalSource.MsoTrigger, "Oscilloscope Trigger"),
                (BncTriggerSignalSource.FGenStart, "Function Generator Start")));
            Channels = Array.AsReadOnly<IGpioChannel>(new[] { new GpioChannel(OnAttributeChanged, Array.AsReadOnly<IGpioLine>(lines)) });
        }

        public ReadOnlyCollection<IGpioChannel> Channels { get; }

        public IEnumAttribute<BncTriggerSignalSource> SignalSource => signalSource;

        /// <summary>Writes the settings to the device and tells the configuration read.</summary>
        protected override void ApplySettings()
        {
            // None becomes null and any other source is passed by its enum name, such as
            // "MsoTrigger".
            hardware.TriggerOutputSource = signalSource.CurrentValue == BncTriggerSignalSource.None ? null : signalSource.CurrentValue.ToString();
            foreach (var line in lines)
            {
                // The state is passed for input lines too; the second argument says whether the
                // line drives it.
                hardware.ConfigureGpioLine(line.Index, line.Direction.CurrentValue == GpioLineDirection.Output, line.State.CurrentValue);
            }
            // Levels are read only after every line is configured, so an input reflects its new
            // direction.
            foreach (var line in lines.Where(line => line.Direction.CurrentValue == GpioLineDirection.Input))
            {
                line.State.Update(hardware.GpioLineLevel(line.Index));
            }
        }

        private sealed class GpioChannel : Channel, IGpioChannel
        {
            public GpioChannel(Action<IAttribute> changed, ReadOnlyCollection<IGpioLine> lines)
                : base(changed, "GPIO")
            {
                Lines = lines;
            }

            public ReadOnlyCollection<IGpioLine> Lines { get; }
        }

        private sealed class GpioLine : IGpioLine
        {
            public GpioLine(GpioInstrument owner, int index)
            {
                Index = index;
                // Keys read like "Gpio.3.Direction"; every line starts as an input.
                Direction = owner.Setting("Gpio." + index + ".Direction", new EnumAttribute<GpioLineDirection>(owner.OnAttributeChanged,
                    GpioLineDirection.Input, (GpioLineDirection.Input, "Input"), (GpioLineDirection.Output, "Output")));
                // A line's level starts false.
                State = owner.Setting("Gpio." + index + ".State", new BooleanAttribute(owner.OnAttributeChanged, false));
            }

            public int Index { get; }

            public EnumAttribute<GpioLineDirection> Direction { get; }

            public BooleanAttribute State { get; }

            IEnumAttribute<GpioLineDirection> IGpioLine.Direction => Direction;

            IBooleanAttribute IGpioLine.State => State;
        }
    }
}
