/*
 * Drives the function generator through one FGenChannel whose attributes report to the base
 * Instrument's batching callback. The constructor registers the channel's settings and the
 * arbitrary waveform's sample rate, gain and offset under "FGen." keys so configurations save and
 * load them. ApplySettings, run inside a batch, first reloads the arbitrary waveform file when
 * asked, then refreshes ranges, writes everything to the device and starts at most one
 * self-calibration at a time.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using NationalInstruments.VirtualBench;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The function generator: writes its settings to the device, runs self-calibrations, loads arbitrary waveforms.</summary>
    internal sealed partial class FGenInstrument : Instrument, IFGenInstrument
    {
        private readonly VirtualBenchDevice hardware;
        private readonly FGenChannel channel;
        /// <summary>
        /// Non-null while a self-calibration runs, so a second one is not started.
        /// </summary>
        private Task calibration;

        public FGenInstrument(VirtualBenchDevice hardware)
            : base("FGen")
        {
            this.hardware = hardware;
            // Passing OnAttributeChanged makes the channel's changes part of this instrument's
            // batches.
            channel = new FGenChannel(OnAttributeChanged);
            Channels = Array.AsReadOnly(new IFGenChannel[] { channel });
            ArbitraryWaveformDataFormats = Array.AsReadOnly(new[] { DataFormat.CDecimalText, DataFormat.CSignedInt16, DataFormat.Csv });
            Setting("FGen.WaveformType", channel.WaveformType);
            Setting("FGen.Frequency", channel.Frequency);
            Setting("FGen.Amplitude", channel.Amplitude);
            Setting("FGen.DCOffset", channel.DCOffset);
            Setting("FGen.DutyCycle", channel.DutyCycle);
            Setting("FGen.Symmetry", channel.Symmetry);
            Setting("FGen.VoltageMode", channel.VoltageMode);
            Setting("FGen.FilterEnabled", channel.FilterEnabled);
            Setting("FGen.SampleRate", channel.ArbitraryWaveform.SampleRate);
            Setting("FGen.Gain", channel.ArbitraryWaveform.Gain);
            Setting("FGen.Offset", channel.ArbitraryWaveform.Offset);
        }

        public ReadOnlyCollection<IFGenChannel> Channels { get; }

        public ReadOnlyCollection<DataFormat> ArbitraryWaveformDataFormats { get; }

        public void LoadArbitraryWaveform(int channelIndex, string filePath) => channel.ArbitraryWaveform.Load(filePath);

        public void Refresh() => channel.Refresh();

        /// <summary>Writes the settings to the device and tells the configuration read.</summary>
        internal override void OnDeviceStart()
        {
            // The mode is set before the base start runs.
            InstrumentMode.Update(MonitorMode.Interactive);
            base.OnDeviceStart();
        }

        protected override void ApplySettings()
        {
            var arbitrary = channel.ArbitraryWaveform;
            // The flag is cleared before loading so each request reloads once; the file is read
            // again only if a waveform has already been loaded.
            if (arbitrary.ReloadWaveform.CurrentValue)
            {
                arbitrary.ReloadWaveform.Update(false);
                if (arbitrary.Data.Available)
                {
                    arbitrary.Load(arbitrary.FilePath);
                }
            }
            // Refresh runs first so availability and ranges match the current type and offset
            // before values go to the device.
            channel.Refresh();
            channel.Apply(hardware.FGen);
            if (channel.SelfCalibrate.CurrentValue && calibration == null)
            {
                // The continuation runs however the calibration ends; UpdateFromDevice moves it to
                // the observer's thread, where clearing the task and the flag in one batch lets a
                // later request start again.
                calibration = hardware.SelfCalibrateFGenAsync().ContinueWith(_ => UpdateFromDevice(() =>
                {
                    calibration = null;
                    channel.SelfCalibrate.Update(false);
                }));
            }
        }
    }
}
