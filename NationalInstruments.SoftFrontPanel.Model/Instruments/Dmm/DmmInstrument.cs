using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Threading;
using NationalInstruments.VirtualBench;

[assembly: InternalsVisibleTo("VirtualBench.Tests")]

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The DMM: writes its settings to the device and, while started, reads a measurement four times a second.</summary>
    internal sealed partial class DmmInstrument : Instrument, IDmmInstrument
    {
        private static readonly TimeSpan MeasurementInterval = TimeSpan.FromMilliseconds(250);
        private readonly VirtualBenchDevice hardware;
        private readonly DmmChannel channel;
        private Timer timer;

        public DmmInstrument(VirtualBenchDevice hardware)
            : base("Dmm")
        {
            this.hardware = hardware;
            channel = new DmmChannel(OnAttributeChanged);
            Channels = Array.AsReadOnly(new IDmmChannel[] { channel });
            Setting("Dmm.MeasurementType", channel.MeasurementType);
            Setting("Dmm.InputImpedance", channel.InputImpedance);
            foreach (var type in new[] { DmmMeasurementType.DCVoltage, DmmMeasurementType.ACVoltage, DmmMeasurementType.DCCurrent,
                DmmMeasurementType.ACCurrent, DmmMeasurementType.Resistance })
            {
                Setting("Dmm.Range." + type, channel.Requested(type));
            }
            Reading("Dmm.Reading", channel.MeasurementValue);
        }

        public ReadOnlyCollection<IDmmChannel> Channels { get; }

        /// <summary>Writes the settings to the device, tells the configuration read, and starts measuring.</summary>
        /// <summary>Starts measuring four times a second.</summary>
        internal override void OnDeviceStart()
        {
            InstrumentMode.Update(MonitorMode.VirtualInstrument);
            base.OnDeviceStart();
            timer ??= new Timer(_ => UpdateFromDevice(Measure), null, TimeSpan.Zero, MeasurementInterval);
        }

        internal override void OnDeviceStop()
        {
            timer?.Dispose();
            timer = null;
            base.OnDeviceStop();
        }

        internal override void OnDeviceClose()
        {
            OnDeviceStop();
            base.OnDeviceClose();
        }

        /// <summary>Reads one measurement from the device.</summary>
        internal void Measure() => channel.ShowReading(hardware.DmmRead());

        /// <summary>Writes the settings to the device; while measuring, the measurement restarts with them.</summary>
        protected override void ApplySettings()
        {
            channel.Configure(hardware);
            if (timer != null)
            {
                StateObserver?.OnStart(this);
            }
        }
    }
}
