/*
 * Runs the mixed-signal oscilloscope on a VirtualBench device. The constructor registers the
 * persisted settings and ties the trigger and the analysis to the analog channels. ApplySettings
 * turns the attributes into device settings (rate, record length, interpolation, decimation, peak
 * detect, trigger). It then starts or stops a timer that calls Acquire every FramePeriod
 * milliseconds. Acquire takes a record under the acquiring lock and hands it to Show through
 * UpdateFromDevice; Show filters it through the trigger and the digital hook, averages it, writes
 * the channel waveforms and inputRecords, then runs the analysis. inputRecords is shared by Show,
 * the trigger, WriteData and the analysis inputs, each indexed like Scope.Channels.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using NationalInstruments.VirtualBench;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>
    /// The mixed-signal oscilloscope. Once the device started and while the trigger runs, a timer acquires records
    /// and pushes them into the channel waveforms; the digital and analysis parts hook into construction, settings
    /// and each acquisition.
    /// </summary>
    internal sealed partial class MsoInstrument : Instrument, IMsoInstrument
    {
        /// <summary>
        /// Samples in one record; SampleRateFor divides it by the duration, and AutoSetupMeasure
        /// uses it as the record length and in its period estimate.
        /// </summary>
        private const int MaximumRecordLength = 10000;
        /// <summary>
        /// Fewest points a record should have: a shorter one is interpolated, e.g. 101 points gives
        /// ceil(500 / 101) = 5.
        /// </summary>
        private const int MinimumRecordLength = 500;
        /// <summary>
        /// Timer period in milliseconds between Acquire calls.
        /// </summary>
        private const int FramePeriod = 50;
        private readonly VirtualBenchDevice hardware;
        /// <summary>
        /// Acquire only tries this lock, so a tick that finds it held (another tick or DoAutoSetup
        /// measuring) is skipped rather than queued.
        /// </summary>
        private readonly object acquiring = new object();
        /// <summary>
        /// Null while not acquiring; ApplySettings creates it and StopAcquisitions swaps it back to
        /// null before disposing.
        /// </summary>
        private Timer timer;
        /// <summary>
        /// Set by device start and cleared by stop and close; ApplySettings only creates the timer
        /// while it is true.
        /// </summary>
        private bool started;
        /// <summary>
        /// True from handing a record to UpdateFromDevice until Show ends, so ticks in between do
        /// not acquire; it is written on the timer thread and inside the delegate.
        /// </summary>
        private volatile bool showing;
        /// <summary>
        /// Time in seconds of the middle of the last shown record (its start plus half its
        /// duration); UpdateWindow centres the window on it.
        /// </summary>
        private double recordCenter;
        /// <summary>
        /// One record per analog input, index i matching Scope.Channels[i]; null before the first
        /// record, after a display clear, or when the input returned no samples.
        /// </summary>
        private AnalysisRecord[] inputRecords;
        /// <summary>
        /// Running average per input for averaging mode; null makes the next Average start over.
        /// </summary>
        private double[][] average;
        /// <summary>
        /// Acquisitions in the average so far, capped at the averaging count.
        /// </summary>
        private int averaged;
        /// <summary>
        /// Start of the interval over which UpdateRates counts frames and records.
        /// </summary>
        private DateTime ratesStart = DateTime.UtcNow;
        private int frames;
        private int records;

        public MsoInstrument(VirtualBenchDevice hardware)
            : base("Mso")
        {
            this.hardware = hardware;
            Scope = new Scope(OnAttributeChanged, hardware.MsoAnalogChannelCount);
            Timing = new Timing(OnAttributeChanged);
            DisplaySettings = new DisplaySettings(OnAttributeChanged);
            AutoSetup = new BooleanAttribute(OnAttributeChanged, false) { Access = AttributeAccess.ReadOnly };
            foreach (var channel in Scope.Channels)
            {
                // Each input's attributes persist under "Mso.<channel name>.<attribute>", so
                // inputs keep separate values.
                string key = "Mso." + channel.AnalogChannelName + ".";
                Setting(key + "Enabled", channel.Enabled);
                Setting(key + "NameAlias", channel.NameAlias);
                Setting(key + "VoltsPerDivision", channel.VoltsPerDivision);
                Setting(key + "VerticalDivisionsOffset", channel.VerticalDivisionsOffset);
                Setting(key + "Coupling", channel.Coupling);
                Setting(key + "ProbeAttenuation", channel.ProbeAttenuation);
                Setting(key + "FilterBandwidth", channel.FilterBandwidth);
            }
            Setting("Mso.TimePerDivision", Timing.TimePerDivision);
            Setting("Mso.WindowOffset", Timing.WindowOffset);
            Setting("Mso.SampleMode", Scope.AcquisitionSettings.SampleMode);
            Setting("Mso.AveragingMode", Scope.AcquisitionSettings.AveragingMode);
            Setting("Mso.DigitalPhosphorGamma", Scope.AcquisitionSettings.DigitalPhosphorGamma);
            Setting("Mso.TimeMode", DisplaySettings.TimeMode);
            Setting("Mso.DisplayMode", DisplaySettings.DisplayMode);
            Setting("Mso.PersistenceEnabled", DisplaySettings.PersistenceEnabled);
            Setting("Mso.PersistenceDuration", DisplaySettings.PersistenceDuration);
            Setting("Mso.FrameRateEnabled", DisplaySettings.FrameRateEnabled);
            // Sized to the analog inputs so index i matches Scope.Channels[i].
            inputRecords = new AnalysisRecord[Scope.Channels.Count];
            // The math, FFT, reference and XY collections read below are created by
            // InitializeAnalysis, so it must run before them.
            InitializeDigital();
            InitializeAnalysis();
            trigger.AnalogChannels = Scope.Channels;
            // Only the first Channels.Count terminal choices stay selectable, so the trigger
            // source can only name an input the device has; DoAutoSetup relies on this by casting
            // the channel index to a terminal.
            trigger.Source.Terminal.SetSupportedValues(trigger.Source.Terminal.SupportedEnumValuePairs.Take(Scope.Channels.Count)
                .Select(pair => (pair.Key, pair.Value)).ToArray());
            // Looked up at call time, giving the trigger the latest record of the channel, or null
            // before one arrived.
            trigger.AnalogSamples = channel => inputRecords[Scope.Channels.IndexOf((MsoAnalogChannel)channel)]?.Samples;
            Scope.AnalogMathChannels = AnalogMathChannels.ToList().AsReadOnly();
            Scope.AnalogFftChannels = AnalogFftChannels.ToList().AsReadOnly();
            Scope.AnalogReferenceChannels = AnalogReferenceChannels.ToList().AsReadOnly();
            Scope.XYChannels = XYChannels.ToList().AsReadOnly();
            ((MsoAnalogChannel)AnalogFftChannels[0]).AnalogChannelName = AnalogChannelName.Fft;
            for (int i = 0; i < AnalogReferenceChannels.Count; i++)
            {
                ((MsoAnalogChannel)AnalogReferenceChannels[i]).AnalogChannelName = AnalogChannelName.Reference1 + i;
            }
            foreach (var channel in Scope.Channels)
            {
                channel.InputMeasurements = MeasurementsOf(channel.AnalogChannelName);
            }
        }

        public Scope Scope { get; }

        public Timing Timing { get; }

        public DisplaySettings DisplaySettings { get; }

        public BooleanAttribute AutoSetup { get; }

        /// <summary>
        /// Delay and duration are in seconds from the record centre, so a delay past half the
        /// record lies before its start: a 1 ms record with a 0.6 ms delay gives true.
        /// </summary>
        public bool IsTriggerBeforeAcquisition => trigger.Delay.CurrentValue > Timing.RecordDuration / 2;

        IScope IMsoInstrument.Scope => Scope;

        ITiming IMsoInstrument.Timing => Timing;

        IDisplaySettings IMsoInstrument.DisplaySettings => DisplaySettings;

        IBooleanAttribute IMsoInstrument.AutoSetup => AutoSetup;

        /// <summary>Goes online and acquires while the trigger runs.</summary>
        internal override void OnDeviceStart()
        {
            // Set before going online; ApplySettings checks it when deciding whether to create the
            // timer.
            started = true;
            InstrumentMode.Update(MonitorMode.Online);
            base.OnDeviceStart();
        }

        internal override void OnDeviceStop()
        {
            started = false;
            // The timer is disposed before the mode switches to Stopped, so no new ticks start.
            StopAcquisitions();
            UpdateHardwareWithAction(() => InstrumentMode.Update(MonitorMode.Stopped), false);
            base.OnDeviceStop();
        }

        /// <summary>
        /// Writes the settings, then each trace shown (analog, math, FFT, reference, digital line and bus): the time of
        /// its first sample (the frequency for the FFT), its sample interval and its samples (separated by ';').
        /// </summary>
        internal override void WriteData(TextWriter writer)
        {
            base.WriteData(writer);
            // Each trace is (name, record, unit); a disabled input gets a null record, XY channels
            // are left out, and the FFT's axis is in hertz.
            var analog = Scope.Channels.Select((channel, i) => (channel.Name.CurrentValue, channel.Enabled.CurrentValue ? inputRecords[i] : null, "s"))
                .Concat(analysisChannels.Where(channel => !(channel is MsoXYChannel))
                    .Select(channel => (channel.Name.CurrentValue, channel.Record, channel is MsoAnalogFftChannel ? "Hz" : "s")));
            // The null-conditional length test is false for null, so disabled and empty traces are
            // skipped.
            foreach (var (name, record, unit) in analog.Where(trace => trace.Item2?.Length > 0))
            {
                WriteTrace(writer, name, unit, record.StartTime, record.SampleInterval, record.Samples.Select(value => value.ToString("R", CultureInfo.InvariantCulture)));
            }
            ulong[] samples = logicAnalyzer.Samples;
            var digital = logicAnalyzer.Channels.Where(line => line.Enabled.CurrentValue)
                .Select(line => (line.Name.CurrentValue, samples.Select(sample => (sample >> line.Line) & 1)))
                .Concat(logicAnalyzer.SoftwareBuses.Cast<SoftwareBus>().Where(bus => bus.Enabled.CurrentValue)
                    .Select(bus => (bus.Name.CurrentValue, bus.DigitalSamples.CurrentValue.AsEnumerable())));
            // With no digital samples every line and bus is skipped.
            foreach (var (name, values) in digital.Where(_ => samples.Length > 0))
            {
                // The interval is the reciprocal of the logic analyzer's actual sample rate.
                WriteTrace(writer, name, "s", logicAnalyzer.FirstSampleTime, 1 / logicAnalyzer.ActualSampleRate.CurrentValue,
                    values.Select(value => value.ToString(CultureInfo.InvariantCulture)));
            }
        }

        private void WriteTrace(TextWriter writer, string name, string unit, double start, double interval, IEnumerable<string> samples)
        {
            // Three rows per trace: start, interval and samples joined by ';'. The "R" round-trip
            // format with the invariant culture gives the same text on any locale.
            var rows = new[] { ($"{name} start ({unit})", start.ToString("R", CultureInfo.InvariantCulture)),
                ($"{name} interval ({unit})", interval.ToString("R", CultureInfo.InvariantCulture)), (name + " samples", string.Join(";", samples)) };
            foreach (var (key, value) in rows)
            {
                // Each row is instrument name, key and value, each passed through CsvField and
                // joined with commas.
                writer.WriteLine(string.Join(",", new[] { Name.CurrentValue, key, value }.Select(CsvField)));
            }
        }

        internal override void OnDeviceClose()
        {
            // Like a stop but without switching the monitor mode.
            started = false;
            StopAcquisitions();
            base.OnDeviceClose();
        }

        public void UpdateHardwareWithAction(Action action, bool clearAveraging, bool clearPersistence, bool skipIfInstrumentMissing = true)
        {
            // The flags are ORed in, so a call passing false keeps a clear that another change
            // already asked for.
            UpdateHardwareWithAction(() =>
            {
                action();
                Scope.AcquisitionSettings.ClearAveraging.CurrentValue |= clearAveraging;
                DisplaySettings.ClearPersistence.CurrentValue |= clearPersistence;
            }, skipIfInstrumentMissing);
        }

        public void UpdateScopeSampleMode(MsoSampleMode sampleMode)
        {
            Scope.AcquisitionSettings.SampleMode.CurrentValue = sampleMode;
            // A new sample mode restarts the average; ApplySettings drops it on seeing the flag.
            Scope.AcquisitionSettings.ClearAveraging.CurrentValue = true;
        }

        /// <summary>Sets the time mode; the XY channel is on exactly in XY mode.</summary>
        public void UpdateTimeMode(MsoTimeMode timeMode)
        {
            // XY is enabled from the attribute's current value, not from the argument.
            DisplaySettings.TimeMode.CurrentValue = timeMode;
            ((AnalysisChannel)XYChannels[0]).Enabled.CurrentValue = DisplaySettings.TimeMode.CurrentValue == MsoTimeMode.XY;
        }

        public void Refresh() => UpdateFromDevice(() =>
        {
            // The window is brought up to date before the analysis recomputes from the waveforms
            // and ShowAnalysis writes its records.
            UpdateWindow();
            OnAnalysisAcquired();
            ShowAnalysis();
        });

        public void WindowIsChanging(bool clearPersistence = false, bool updateTrigger = false)
        {
            // Timing first, so UpdateWindow works from the new offset and window size.
            Timing.Update();
            UpdateWindow();
            DisplaySettings.ClearPersistence.CurrentValue |= clearPersistence;
            if (updateTrigger)
            {
                trigger.UpdateDelayIndicator(trigger.DelayIndicator.CurrentValue);
            }
        }

        public void CalculateGraphAxisRange(double horizontalDivisionsOnScreen, out double thumbnailStart, out double thumbnailEnd,
            out double start, out double end, out double frequencyStart, out double frequencyEnd, out double xyStart, out double xyEnd)
        {
            // The main and XY axes are centred on 0: 10 divisions on screen give -5 to 5.
            start = xyStart = -horizontalDivisionsOnScreen / 2;
            end = xyEnd = horizontalDivisionsOnScreen / 2;
            // The thumbnail spans the whole record, half its duration either side, with the window
            // offset included, so it shifts as the window pans.
            thumbnailStart = Timing.ConvertSecondsToTimeDivisions(-Timing.RecordDuration / 2, false, true);
            thumbnailEnd = Timing.ConvertSecondsToTimeDivisions(Timing.RecordDuration / 2, false, true);
            var fft = (MsoAnalogFftChannel)AnalogFftChannels[0];
            // With 1 MHz per division, 10 divisions and a 5 MHz centre, the FFT axis runs from 0
            // to 10 MHz.
            double span = fft.FrequencyPerDivision.CurrentValue * horizontalDivisionsOnScreen;
            frequencyStart = fft.CenterFrequency.CurrentValue - span / 2;
            frequencyEnd = fft.CenterFrequency.CurrentValue + span / 2;
        }

        protected override void ApplySettings()
        {
            var settings = hardware.Mso;
            for (int i = 0; i < Scope.Channels.Count; i++)
            {
                var channel = Scope.Channels[i];
                // Ranges are updated before the values below are read and sent to the device.
                channel.UpdateRanges();
                var input = settings.Channels[i];
                input.Enabled = channel.Enabled.CurrentValue;
                input.VoltsPerDivision = channel.Volts;
                // The device takes the voltage at the centre of the screen, which is the negated
                // voltage of the offset of the zero level.
                input.CenterVoltage = -channel.ConvertDivisionsToVolts(channel.VerticalDivisionsOffset.CurrentValue);
                input.AcCoupled = channel.Coupling.CurrentValue == ChannelCoupling.AC;
                input.ProbeAttenuation = (double)channel.ProbeAttenuation.CurrentValue;
                // 20e6 hertz for the 20 MHz filter, otherwise 0.
                input.BandwidthLimit = channel.FilterBandwidth.CurrentValue == FilterBandwidth.TwentyMegahertz ? 20e6 : 0;
            }

            // The record spans the time per division times the division count; the length counts
            // both ends. Assuming a device maximum of 1e8 S/s, a 1 µs record gets rate 1e8, length
            // 101, interpolation ceil(500 / 101) = 5, so the device is asked for 5e8 S/s and (101
            // - 1) * 5 + 1 = 501 samples.
            double duration = Timing.Seconds * Timing.DivisionCount.CurrentValue;
            double rate = SampleRateFor(duration);
            int length = (int)Math.Round(duration * rate) + 1;
            int interpolation = (int)Math.Ceiling((double)MinimumRecordLength / length);
            // Ratio of the device maximum to the rate, at least 1: with a 1e8 S/s maximum and a 1
            // s record, 10000 / 1 = 1e4 S/s gives decimation 1e4.
            long decimation = Math.Max(1, (long)Math.Round(hardware.MsoMaximumSampleRate / rate));
            Scope.SampleRate.Update(rate);
            Scope.DecimationFactor.Update(decimation);
            Scope.InterpolationScale.Update(interpolation);
            Scope.InterpolationMode.Update(interpolation > 1 ? MsoInterpolationMode.Sinc : MsoInterpolationMode.None);
            settings.SampleRate = rate * interpolation;
            settings.RecordLength = (length - 1) * interpolation + 1;
            var acquisition = Scope.AcquisitionSettings;
            // Peak detect groups the decimated samples, 2 to 8 per point; above 1, Show reads the
            // samples with the PeakDetect stride.
            settings.PeakDetectSpan = acquisition.SampleMode.CurrentValue == MsoSampleMode.PeakDetect ? (int)Math.Clamp(decimation, 2, 8) : 1;
            // From 0.1 s per division up the display follows the acquisition continuously.
            DisplaySettings.MonitorMode = Timing.Seconds >= 0.1 ? MonitorMode.Continuous : MonitorMode.Normal;

            // Outside averaging, or when a clear was asked, the average is dropped and the flag
            // reset.
            if (acquisition.ClearAveraging.CurrentValue || acquisition.SampleMode.CurrentValue != MsoSampleMode.Averaging)
            {
                average = null;
                acquisition.ClearAveraging.Update(false);
            }
            // A display clear empties both waveforms of each input, the average and the input
            // records, then resets the flag.
            if (DisplaySettings.ClearDisplay.CurrentValue)
            {
                foreach (var channel in Scope.Channels)
                {
                    channel.Data.Samples.Update(Array.Empty<double>());
                    channel.ThumbnailData.Samples.Update(Array.Empty<double>());
                }
                average = null;
                Array.Clear(inputRecords);
                DisplaySettings.ClearDisplay.Update(false);
            }
            // Timing, window, digital and analysis settings are applied before the trigger
            // settings are written to the device.
            Timing.Update();
            UpdateWindow();
            ApplyDigitalSettings();
            ApplyAnalysisSettings();
            ShowAnalysis();
            var source = trigger.Source;
            // Only an edge trigger names an input to the device; other types pass -1, and Show
            // finds a pulse-width trigger in software.
            settings.TriggerChannel = source.CoercedType.CurrentValue == TriggerType.Edge ? (int)source.Terminal.CurrentValue : -1;
            settings.TriggerLevel = source.AnalogTriggerLevel.CurrentValue;
            settings.TriggerRisingEdge = source.Edge.CurrentValue == TriggerEdge.Rising;
            settings.TriggerHysteresis = source.HysteresisInVolts;
            settings.TriggerDelay = trigger.Delay.CurrentValue;

            // A timer starts only when started, with the trigger running and none yet; its first
            // tick is immediate (due time 0). An existing timer is left as it is while the
            // conditions hold.
            if (started && trigger.TriggerState.CurrentValue != TriggerState.Stop && timer == null)
            {
                timer = new Timer(_ => Acquire(), null, 0, FramePeriod);
            }
            else if (!started || trigger.TriggerState.CurrentValue == TriggerState.Stop)
            {
                StopAcquisitions();
            }
        }

        /// <summary>
        /// Takes one acquisition while the trigger runs and shows it (none while the last one is still being shown);
        /// stops the timer once the trigger stopped.
        /// </summary>
        private void Acquire()
        {
            // Skips this tick instead of waiting while another tick or the auto setup holds the
            // lock.
            if (!Monitor.TryEnter(acquiring))
            {
                return;
            }
            try
            {
                // A stopped trigger is checked every tick, so the timer ends itself even when
                // nothing else calls ApplySettings.
                if (trigger.TriggerState.CurrentValue == TriggerState.Stop)
                {
                    StopAcquisitions();
                    return;
                }
                // The previous record is still queued or being shown; acquiring now would pile up
                // records.
                if (showing)
                {
                    return;
                }
                var acquisition = hardware.AcquireMso();
                showing = true;
                UpdateFromDevice(() =>
                {
                    try
                    {
                        Show(acquisition);
                    }
                    finally
                    {
                        // Cleared even when Show throws, otherwise no later tick would acquire
                        // again.
                        showing = false;
                    }
                });
            }
            finally
            {
                Monitor.Exit(acquiring);
            }
        }

        /// <summary>Scales the channels to their signals and sets the timebase to show a few periods.</summary>
        public void DoAutoSetup()
        {
            // Shows that an auto setup is running until the last step below clears it.
            AutoSetup.Update(true);
            var settings = hardware.Mso;
            (double Min, double Max, double Mean, double Period)[] found;
            // Holding the lock makes any timer tick skip while the measurement drives the device.
            lock (acquiring)
            {
                found = AutoSetupMeasure(settings);
            }
            MsoAnalogChannel triggerChannel = null;
            double triggerLevel = 0, period = 0;
            for (int i = 0; i < Scope.Channels.Count; i++)
            {
                var channel = Scope.Channels[i];
                var (min, max, mean, channelPeriod) = found[i];
                // A signal is a swing or mean above 0.01; input 0 also stays on when no input has
                // a signal.
                bool signal = max - min > 0.01 || Math.Abs(mean) > 0.01;
                channel.Enabled.CurrentValue = signal || (i == 0 && !found.Any(f => f.Max - f.Min > 0.01 || Math.Abs(f.Mean) > 0.01));
                if (!signal)
                {
                    continue;
                }
                channel.Coupling.CurrentValue = ChannelCoupling.DC;
                // The first supported scale, in supported order, whose six divisions cover the
                // swing; a 1.5 swing needs at least 0.25 per division. With none, the last
                // supported scale is used.
                var fitting = channel.VoltsPerDivision.SupportedEnumValuePairs.Select(pair => pair.Key)
                    .Where(v => MsoScales.Volts(v) * 6 >= max - min).DefaultIfEmpty(channel.VoltsPerDivision.SupportedEnumValuePairs.Last().Key).First();
                channel.UpdateVoltsPerDivision(fitting);
                // Moves the zero level so the midpoint of the signal sits at the centre of the
                // screen.
                channel.UpdateVerticalDivisionsOffset(-channel.ConvertVoltsToDivisions((max + min) / 2));
                // The first input with a signal becomes the trigger source, at the midpoint of its
                // swing.
                if (triggerChannel == null)
                {
                    (triggerChannel, triggerLevel, period) = (channel, (max + min) / 2, channelPeriod);
                }
            }
            if (period > 0)
            {
                var scales = Timing.TimePerDivision.SupportedEnumValuePairs.Select(pair => pair.Key);
                // The first time scale whose record covers 2.5 periods: a 1 ms period over 10
                // divisions needs at least 0.25 ms per division. With none, the last scale is
                // used.
                Timing.TimePerDivision.CurrentValue = scales.Where(v => MsoScales.Seconds(v) * Timing.DivisionCount.CurrentValue >= 2.5 * period)
                    .DefaultIfEmpty(scales.Last()).First();
            }
            // The window goes back to the record centre before the trigger is set.
            Timing.UpdateWindowOffset(0);
            Timing.Update();
            if (triggerChannel != null)
            {
                var source = trigger.Source;
                source.DesiredType.CurrentValue = TriggerType.Edge;
                source.Terminal.CurrentValue = (TriggerTerminalName)Scope.Channels.IndexOf(triggerChannel);
                source.Edge.CurrentValue = TriggerEdge.Rising;
                source.AnalogTriggerLevel.CurrentValue = triggerLevel;
                trigger.UpdateDelay(0);
                trigger.Run(TriggerState.Run, TriggerMode.Auto);
            }
            AutoSetup.Update(false);
        }

        /// <summary>Acquires each input untriggered over shorter and shorter spans until the period is resolved.</summary>
        private (double Min, double Max, double Mean, double Period)[] AutoSetupMeasure(MsoSettings settings)
        {
            // Untriggered, without delay or peak detect, at the longest record length.
            settings.TriggerChannel = -1;
            settings.TriggerDelay = 0;
            settings.PeakDetectSpan = 1;
            settings.RecordLength = MaximumRecordLength;
            var inputs = settings.Channels;
            foreach (var input in inputs)
            {
                (input.Enabled, input.AcCoupled, input.BandwidthLimit, input.CenterVoltage) = (true, false, 0, 0);
                input.VoltsPerDivision = 20 * input.ProbeAttenuation;
            }
            var result = new (double, double, double, double)[inputs.Length];
            // Spans shrink by ten each pass, from 1 s down to about 1e-7 s, until every input has
            // a period.
            for (double span = 1; span >= 1e-7 && result.Any(r => r.Item4 == 0); span /= 10)
            {
                settings.SampleRate = SampleRateFor(span);
                var acquisition = hardware.AcquireMso();
                for (int i = 0; i < inputs.Length; i++)
                {
                    var samples = acquisition.Samples[i];
                    // The midpoint of min and max is only the crossing threshold; the mean stored
                    // below is the true average of the samples.
                    double min = samples.Min(), max = samples.Max(), mean = (min + max) / 2;
                    // Counts neighbours on opposite sides of the threshold.
                    int crossings = Enumerable.Range(1, samples.Length - 1).Count(k => samples[k - 1] < mean != samples[k] < mean);
                    // Needs at least 4 crossings, 10 samples per crossing and a swing over 0.01.
                    bool resolved = crossings >= 4 && samples.Length / crossings >= 10 && max - min > 0.01;
                    if (result[i].Item4 == 0)
                    {
                        // An input is overwritten each pass until resolved, then kept. Two
                        // crossings per period: 10000 samples at 1e5 S/s last 0.1 s, so 20
                        // crossings give a period of 0.01 s.
                        result[i] = (min, max, samples.Average(), resolved ? 2 * (MaximumRecordLength / settings.SampleRate) / crossings : 0);
                    }
                }
            }
            return result;
        }

        /// <summary>The rate that takes a whole record over <paramref name="duration"/> seconds, at most the device's.</summary>
        private double SampleRateFor(double duration) => Math.Min(hardware.MsoMaximumSampleRate, MaximumRecordLength / duration);

        private void StopAcquisitions()
        {
            // The exchange hands the timer to one caller only, and leaves the field null so
            // ApplySettings can create a new one.
            Interlocked.Exchange(ref timer, null)?.Dispose();
            CaptureManager.Instance.OnStopped();
        }

        /// <summary>
        /// Writes an acquisition into the waveforms (averaged if asked) unless the trigger refuses it (normal mode
        /// without trigger), placing a digital trigger at time 0, then runs the acquisition hooks.
        /// </summary>
        private void Show(MsoAcquisition acquisition)
        {
            var acquisitionSettings = Scope.AcquisitionSettings;
            var mode = acquisitionSettings.SampleMode.CurrentValue;
            // A peak-detect span above 1 means each point is a group of values.
            var stride = hardware.Mso.PeakDetectSpan > 1 ? SampleStride.PeakDetect : SampleStride.Decimation;
            double interval = acquisition.SampleInterval, startTime = acquisition.StartTime;
            var type = trigger.Source.CoercedType.CurrentValue;
            if (type == TriggerType.Edge || type == TriggerType.PulseWidth)
            {
                // The trigger sample lies at -startTime / interval, at least 0: a start of -2 µs
                // at 10 ns gives index 200; -1 means untriggered.
                int index = acquisition.Triggered ? Math.Max(0, (int)Math.Round(-startTime / interval)) : -1;
                var watched = acquisition.Samples.ElementAtOrDefault((int)trigger.Source.Terminal.CurrentValue);
                if (type == TriggerType.PulseWidth)
                {
                    // A pulse-width trigger is searched in the values of the watched input; when
                    // found, the record is taken again around it.
                    index = watched == null ? -1 : trigger.Source.Find(null, Values(watched, stride), interval);
                    acquisition = index >= 0 ? hardware.RetakeMso(startTime + index * interval) : acquisition;
                }
                // When the trigger refuses the record, nothing is shown.
                if (!trigger.OnAcquired(index))
                {
                    CaptureManager.Instance.OnWaitingForTrigger();
                    return;
                }
            }
            acquisition = OnDigitalAcquired(acquisition);
            if (acquisition == null)
            {
                CaptureManager.Instance.OnWaitingForTrigger();
                return;
            }
            // Read again because the pulse-width or digital step may have replaced the
            // acquisition.
            startTime = acquisition.StartTime;

            var samples = mode == MsoSampleMode.Averaging ? Average(acquisition.Samples, (int)acquisitionSettings.AveragingMode.CurrentValue) : acquisition.Samples;
            // Points are the length of the first non-null input divided by the stride; 1001 points
            // 1 ns apart give a 1 µs record, and at least one interval.
            int points = samples.Where(s => s != null).Select(s => s.Length / (int)stride).FirstOrDefault();
            Timing.RecordDuration = Math.Max(points - 1, 1) * interval;
            recordCenter = startTime + Timing.RecordDuration / 2;
            Timing.Update();
            // Waveform positions are in common timebase ticks from the trigger.
            double start = Timing.ConvertSecondsToCommonTBTicks(startTime), delta = Timing.ConvertSecondsToCommonTBTicks(interval);
            for (int i = 0; i < Scope.Channels.Count; i++)
            {
                var channel = Scope.Channels[i];
                var data = samples[i] ?? Array.Empty<double>();
                // The main waveform's window is set by UpdateWindow below; the thumbnail keeps the
                // whole record.
                channel.Data.Update(data, stride, mode, start, delta, 0, 0);
                channel.ThumbnailData.Update(data, stride, mode, start, delta, double.MinValue, double.MaxValue);
                // The analysis sees values only, without the peak-detect minimum and maximum.
                inputRecords[i] = samples[i] == null ? null : new AnalysisRecord(Values(data, stride), interval, startTime);
            }
            UpdateWindow();
            // Persistence clears end with the first acquisition written after them.
            DisplaySettings.ClearPersistence.Update(false);
            // Every shown record counts as a frame; only triggered ones count as records.
            UpdateRates(acquisition.Triggered);
            OnAnalysisAcquired();
            ShowAnalysis();
            CaptureManager.Instance.OnAcquired(samples.Where(s => s != null).Select(s => Values(s, stride)).ToList(), DateTime.Now);
        }

        /// <summary>Averages the acquisitions since the average was cleared, the last <paramref name="count"/> weighing most.</summary>
        private double[][] Average(double[][] samples, int count)
        {
            // Restarts when there is no average, when the input count changed, or when any input's
            // length changed (null against an array counts as changed); inputs are copied.
            if (average == null || average.Length != samples.Length || average.Zip(samples).Any(p => p.First?.Length != p.Second?.Length))
            {
                average = samples.Select(s => s?.ToArray()).ToArray();
                averaged = 1;
            }
            else
            {
                // Running mean sum += (next - sum) / n with n capped at count, so past the cap
                // each new acquisition weighs 1 / count: with 4, the fifth weighs a quarter.
                averaged = Math.Min(averaged + 1, count);
                foreach (var (sum, next) in average.Zip(samples).Where(p => p.First != null))
                {
                    for (int i = 0; i < sum.Length; i++)
                    {
                        sum[i] += (next[i] - sum[i]) / averaged;
                    }
                }
            }
            // Copies go out so the waveforms never share arrays with the running average.
            return average.Select(s => s?.ToArray()).ToArray();
        }

        /// <summary>The first value of each sample (the value without the peak-detect minimum and maximum).</summary>
        private static double[] Values(double[] samples, SampleStride stride) =>
            stride == SampleStride.Decimation ? samples : samples.Where((_, i) => i % (int)stride == 0).ToArray();

        /// <summary>Writes the records the analysis computed into the waveforms of the math, FFT, reference and XY channels.</summary>
        private void ShowAnalysis()
        {
            foreach (var channel in analysisChannels)
            {
                // A channel without a record is shown empty.
                var record = channel.Record ?? AnalysisRecord.Empty;
                bool spectrum = channel is MsoAnalogFftChannel;
                // The FFT's start and step stay in hertz; time records are converted to ticks.
                double start = spectrum ? record.StartTime : Timing.ConvertSecondsToCommonTBTicks(record.StartTime);
                double delta = spectrum ? record.SampleInterval : Timing.ConvertSecondsToCommonTBTicks(record.SampleInterval);
                var mode = Scope.AcquisitionSettings.SampleMode.CurrentValue;
                channel.Data.Update(record.Samples, SampleStride.Decimation, mode, start, delta, double.MinValue, double.MaxValue);
                channel.ThumbnailData.Update(record.Samples, SampleStride.Decimation, mode, start, delta, double.MinValue, double.MaxValue);
            }
            UpdateWindow();
        }

        /// <summary>Updates the visible samples of the time waveforms to the displayed window.</summary>
        private void UpdateWindow()
        {
            // The window is the record centre minus the pan, half the window size either side:
            // centre 0, offset 1 µs and a 10 µs window show -6 µs to 4 µs.
            double center = recordCenter - Timing.OffsetSeconds, half = Timing.WindowSize.CurrentValue / 2;
            trigger.WindowCenter = -Timing.OffsetSeconds;
            // The FFT's axis is frequency, so it takes no time window.
            var channels = Scope.Channels.Concat<MsoAnalogChannel>(analysisChannels.Where(channel => !(channel is MsoAnalogFftChannel)));
            foreach (var channel in channels)
            {
                channel.Data.UpdateWindow(Timing.ConvertSecondsToCommonTBTicks(center - half), Timing.ConvertSecondsToCommonTBTicks(center + half));
            }
        }

        /// <summary>
        /// The delegates read enabled state and inputRecords[i] when called, so the analysis sees
        /// the latest record.
        /// </summary>
        private partial IReadOnlyList<AnalysisInput> AnalysisInputs() => Scope.Channels
            .Select((channel, i) => new AnalysisInput(channel.AnalogChannelName, channel.Name.CurrentValue, channel,
                () => channel.Enabled.CurrentValue, () => inputRecords[i])).ToList();

        private void UpdateRates(bool triggered)
        {
            frames++;
            records += triggered ? 1 : 0;
            double seconds = (DateTime.UtcNow - ratesStart).TotalSeconds;
            // Rates are taken once a second or more has passed: 25 frames in 1.25 s give 20 per
            // second; the counters then start over.
            if (seconds >= 1)
            {
                DisplaySettings.FrameRate.Update(frames / seconds);
                DisplaySettings.RecordRate.Update(records / seconds);
                (frames, records, ratesStart) = (0, 0, DateTime.UtcNow);
            }
        }

        /// <summary>Creates the digital channels, buses and triggers.</summary>
        partial void InitializeDigital();

        /// <summary>Creates the math, FFT, reference and XY channels, cursors and measurements.</summary>
        partial void InitializeAnalysis();

        /// <summary>Writes the digital settings to the device and puts the trigger settings in effect.</summary>
        partial void ApplyDigitalSettings();

        /// <summary>
        /// Applies the analysis settings; ApplySettings calls it after the digital settings and
        /// before ShowAnalysis.
        /// </summary>
        partial void ApplyAnalysisSettings();

        /// <summary>
        /// Reads the digital data of a new acquisition; digital triggers decide there. Returns the acquisition to show
        /// (taken again around a digital trigger found in it), or null when the record is not shown.
        /// </summary>
        private partial MsoAcquisition OnDigitalAcquired(MsoAcquisition acquisition);

        /// <summary>Computes math, FFT, XY, cursors and measurements from the waveforms just shown.</summary>
        partial void OnAnalysisAcquired();
    }
}
