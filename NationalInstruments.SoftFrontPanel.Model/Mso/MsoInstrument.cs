using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using NationalInstruments.VirtualBench;

[assembly: InternalsVisibleTo("VirtualBench.Tests")]

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>
    /// The mixed-signal oscilloscope. While the device runs, a timer acquires records and pushes them into the
    /// channel waveforms; the digital and analysis parts hook into construction, settings and each acquisition.
    /// </summary>
    internal sealed partial class MsoInstrument : Instrument, IMsoInstrument
    {
        private const int MaximumRecordLength = 10000;
        private const int MinimumRecordLength = 500;
        private const int FramePeriod = 50;
        private readonly VirtualBenchDevice hardware;
        private readonly object acquiring = new object();
        private Timer timer;
        private double recordCenter;
        private double[][] average;
        private int averaged;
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
            InitializeDigital();
            InitializeAnalysis();
        }

        public Scope Scope { get; }

        public Timing Timing { get; }

        public DisplaySettings DisplaySettings { get; }

        public BooleanAttribute AutoSetup { get; }

        public bool IsTriggerBeforeAcquisition => hardware.Mso.TriggerDelay > Timing.RecordDuration / 2;

        IScope IMsoInstrument.Scope => Scope;

        ITiming IMsoInstrument.Timing => Timing;

        IDisplaySettings IMsoInstrument.DisplaySettings => DisplaySettings;

        IBooleanAttribute IMsoInstrument.AutoSetup => AutoSetup;

        /// <summary>Writes the settings to the device, tells the configuration read and acquires if the device runs.</summary>
        public void Start()
        {
            UpdateHardwareWithAction(() => { }, false);
            StateObserver?.OnQueryConfiguration(this);
            StateObserver?.OnStart(this);
        }

        public void Stop()
        {
            StopAcquisitions();
            StateObserver?.OnStop(this);
        }

        public void UpdateHardwareWithAction(Action action, bool clearAveraging, bool clearPersistence, bool skipIfInstrumentMissing = true)
        {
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
            Scope.AcquisitionSettings.ClearAveraging.CurrentValue = true;
        }

        public void UpdateTimeMode(MsoTimeMode timeMode) => DisplaySettings.TimeMode.CurrentValue = timeMode;

        public void Refresh() => UpdateFromDevice(() =>
        {
            UpdateWindow();
            OnDigitalAcquired();
            OnAnalysisAcquired();
        });

        public void WindowIsChanging(bool clearPersistence = false, bool updateTrigger = false)
        {
            Timing.Update();
            UpdateWindow();
            DisplaySettings.ClearPersistence.CurrentValue |= clearPersistence;
            if (updateTrigger)
            {
                OnTriggerWindowChanged();
            }
        }

        public void CalculateGraphAxisRange(double horizontalDivisionsOnScreen, out double thumbnailStart, out double thumbnailEnd,
            out double start, out double end, out double frequencyStart, out double frequencyEnd, out double xyStart, out double xyEnd)
        {
            start = xyStart = -horizontalDivisionsOnScreen / 2;
            end = xyEnd = horizontalDivisionsOnScreen / 2;
            thumbnailStart = Timing.ConvertSecondsToTimeDivisions(-Timing.RecordDuration / 2, false, true);
            thumbnailEnd = Timing.ConvertSecondsToTimeDivisions(Timing.RecordDuration / 2, false, true);
            frequencyStart = 0;
            frequencyEnd = Scope.SampleRate.CurrentValue / 2;
            CalculateFrequencyAxisRange(horizontalDivisionsOnScreen, ref frequencyStart, ref frequencyEnd);
        }

        protected override void ApplySettings()
        {
            var settings = hardware.Mso;
            for (int i = 0; i < Scope.Channels.Count; i++)
            {
                var channel = Scope.Channels[i];
                channel.UpdateRanges();
                var input = settings.Channels[i];
                input.Enabled = channel.Enabled.CurrentValue;
                input.VoltsPerDivision = channel.Volts;
                input.CenterVoltage = -channel.ConvertDivisionsToVolts(channel.VerticalDivisionsOffset.CurrentValue);
                input.AcCoupled = channel.Coupling.CurrentValue == ChannelCoupling.AC;
                input.ProbeAttenuation = (double)channel.ProbeAttenuation.CurrentValue;
                input.BandwidthLimit = channel.FilterBandwidth.CurrentValue == FilterBandwidth.TwentyMegahertz ? 20e6 : 0;
            }

            double duration = Timing.Seconds * Timing.DivisionCount.CurrentValue;
            double rate = Math.Min(hardware.MsoMaximumSampleRate, MaximumRecordLength / duration);
            int length = (int)Math.Round(duration * rate) + 1;
            int interpolation = (int)Math.Ceiling((double)MinimumRecordLength / length);
            long decimation = Math.Max(1, (long)Math.Round(hardware.MsoMaximumSampleRate / rate));
            Scope.SampleRate.Update(rate);
            Scope.DecimationFactor.Update(decimation);
            Scope.InterpolationScale.Update(interpolation);
            Scope.InterpolationMode.Update(interpolation > 1 ? MsoInterpolationMode.Sinc : MsoInterpolationMode.None);
            settings.SampleRate = rate * interpolation;
            settings.RecordLength = (length - 1) * interpolation + 1;
            var acquisition = Scope.AcquisitionSettings;
            settings.PeakDetectSpan = acquisition.SampleMode.CurrentValue == MsoSampleMode.PeakDetect ? (int)Math.Clamp(decimation, 2, 8) : 1;
            DisplaySettings.MonitorMode = Timing.Seconds >= 0.1 ? MonitorMode.Continuous : MonitorMode.Normal;

            if (acquisition.ClearAveraging.CurrentValue || acquisition.SampleMode.CurrentValue != MsoSampleMode.Averaging)
            {
                average = null;
                acquisition.ClearAveraging.Update(false);
            }
            if (DisplaySettings.ClearDisplay.CurrentValue)
            {
                foreach (var channel in Scope.Channels)
                {
                    channel.Data.Samples.Update(Array.Empty<double>());
                    channel.ThumbnailData.Samples.Update(Array.Empty<double>());
                }
                average = null;
                DisplaySettings.ClearDisplay.Update(false);
            }
            Timing.Update();
            UpdateWindow();
            ApplyDigitalSettings();
            ApplyAnalysisSettings();

            if (settings.Running && timer == null)
            {
                timer = new Timer(_ => Acquire(), null, 0, FramePeriod);
            }
            else if (!settings.Running)
            {
                StopAcquisitions();
            }
        }

        /// <summary>Takes one acquisition if the device runs and shows it; stops the timer once the device stopped.</summary>
        internal void Acquire()
        {
            if (!Monitor.TryEnter(acquiring))
            {
                return;
            }
            try
            {
                var acquisition = hardware.Mso.Running ? hardware.AcquireMso() : null;
                if (!hardware.Mso.Running)
                {
                    StopAcquisitions();
                }
                if (acquisition != null)
                {
                    UpdateFromDevice(() => Show(acquisition));
                }
            }
            finally
            {
                Monitor.Exit(acquiring);
            }
        }

        /// <summary>Scales the channels to their signals and sets the timebase to show a few periods.</summary>
        public void DoAutoSetup()
        {
            AutoSetup.Update(true);
            var settings = hardware.Mso;
            var found = AutoSetupMeasure(settings);
            MsoAnalogChannel triggerChannel = null;
            double triggerLevel = 0, period = 0;
            for (int i = 0; i < Scope.Channels.Count; i++)
            {
                var channel = Scope.Channels[i];
                var (min, max, mean, channelPeriod) = found[i];
                bool signal = max - min > 0.01 || Math.Abs(mean) > 0.01;
                channel.Enabled.CurrentValue = signal || (i == 0 && !found.Any(f => f.Max - f.Min > 0.01 || Math.Abs(f.Mean) > 0.01));
                if (!signal)
                {
                    continue;
                }
                channel.Coupling.CurrentValue = ChannelCoupling.DC;
                var fitting = channel.VoltsPerDivision.SupportedEnumValuePairs.Select(pair => pair.Key)
                    .Where(v => MsoScales.Volts(v) * 6 >= max - min).DefaultIfEmpty(channel.VoltsPerDivision.SupportedEnumValuePairs.Last().Key).First();
                channel.UpdateVoltsPerDivision(fitting);
                channel.UpdateVerticalDivisionsOffset(-channel.ConvertVoltsToDivisions((max + min) / 2));
                if (triggerChannel == null)
                {
                    (triggerChannel, triggerLevel, period) = (channel, (max + min) / 2, channelPeriod);
                }
            }
            if (period > 0)
            {
                var scales = Timing.TimePerDivision.SupportedEnumValuePairs.Select(pair => pair.Key);
                Timing.TimePerDivision.CurrentValue = scales.Where(v => MsoScales.Seconds(v) * Timing.DivisionCount.CurrentValue >= 2.5 * period)
                    .DefaultIfEmpty(scales.Last()).First();
            }
            Timing.UpdateWindowOffset(0);
            Timing.Update();
            if (triggerChannel != null)
            {
                OnAutoSetup(triggerChannel, triggerLevel);
            }
            AutoSetup.Update(false);
        }

        /// <summary>Acquires each input untriggered over shorter and shorter spans until the period is resolved.</summary>
        private (double Min, double Max, double Mean, double Period)[] AutoSetupMeasure(MsoSettings settings)
        {
            Monitor.Enter(acquiring);
            var saved = (settings.TriggerChannel, settings.TriggerDelay, settings.Running, settings.Single, settings.PeakDetectSpan);
            settings.TriggerChannel = -1;
            settings.TriggerDelay = 0;
            (settings.Running, settings.Single, settings.PeakDetectSpan) = (true, false, 1);
            settings.RecordLength = MaximumRecordLength;
            var inputs = settings.Channels;
            foreach (var input in inputs)
            {
                (input.Enabled, input.AcCoupled, input.BandwidthLimit, input.CenterVoltage) = (true, false, 0, 0);
                input.VoltsPerDivision = 20 * input.ProbeAttenuation;
            }
            var result = new (double, double, double, double)[inputs.Length];
            for (double span = 1; span >= 1e-7 && result.Any(r => r.Item4 == 0); span /= 10)
            {
                settings.SampleRate = MaximumRecordLength / span;
                var acquisition = hardware.AcquireMso();
                for (int i = 0; i < inputs.Length; i++)
                {
                    var samples = acquisition.Samples[i];
                    double min = samples.Min(), max = samples.Max(), mean = (min + max) / 2;
                    int crossings = Enumerable.Range(1, samples.Length - 1).Count(k => samples[k - 1] < mean != samples[k] < mean);
                    bool resolved = crossings >= 4 && samples.Length / crossings >= 10 && max - min > 0.01;
                    if (result[i].Item4 == 0)
                    {
                        result[i] = (min, max, samples.Average(), resolved ? 2 * span / crossings : 0);
                    }
                }
            }
            (settings.TriggerChannel, settings.TriggerDelay, settings.Running, settings.Single, settings.PeakDetectSpan) = saved;
            Monitor.Exit(acquiring);
            return result;
        }

        private void StopAcquisitions()
        {
            Interlocked.Exchange(ref timer, null)?.Dispose();
        }

        /// <summary>Writes an acquisition into the waveforms (averaged if asked) and runs the acquisition hooks.</summary>
        private void Show(MsoAcquisition acquisition)
        {
            var acquisitionSettings = Scope.AcquisitionSettings;
            var mode = acquisitionSettings.SampleMode.CurrentValue;
            var samples = acquisition.Samples;
            if (mode == MsoSampleMode.Averaging)
            {
                if (average == null || average.Length != samples.Length || average.Zip(samples).Any(p => p.First?.Length != p.Second?.Length))
                {
                    average = samples.Select(s => s?.ToArray()).ToArray();
                    averaged = 1;
                }
                else
                {
                    averaged = Math.Min(averaged + 1, (int)acquisitionSettings.AveragingMode.CurrentValue);
                    foreach (var (sum, next) in average.Zip(samples).Where(p => p.First != null))
                    {
                        for (int i = 0; i < sum.Length; i++)
                        {
                            sum[i] += (next[i] - sum[i]) / averaged;
                        }
                    }
                }
                samples = average.Select(s => s?.ToArray()).ToArray();
            }

            int count = samples.Where(s => s != null).Select(s => s.Length).FirstOrDefault();
            var stride = hardware.Mso.PeakDetectSpan > 1 ? SampleStride.PeakDetect : SampleStride.Decimation;
            int points = count / (int)stride;
            Timing.RecordDuration = Math.Max(points - 1, 1) * acquisition.SampleInterval;
            recordCenter = acquisition.StartTime + Timing.RecordDuration / 2;
            Timing.Update();
            double start = Timing.ConvertSecondsToCommonTBTicks(acquisition.StartTime);
            double delta = Timing.ConvertSecondsToCommonTBTicks(acquisition.SampleInterval);
            for (int i = 0; i < Scope.Channels.Count; i++)
            {
                var channel = Scope.Channels[i];
                var data = samples[i] ?? Array.Empty<double>();
                channel.Data.Update(data, stride, mode, start, delta, 0, 0);
                channel.ThumbnailData.Update(data, stride, mode, start, delta, double.MinValue, double.MaxValue);
            }
            UpdateWindow();
            DisplaySettings.ClearPersistence.Update(false);
            UpdateRates(acquisition.Triggered);
            OnDigitalAcquired();
            OnAnalysisAcquired();
        }

        /// <summary>Updates the visible samples of the waveforms to the displayed window.</summary>
        private void UpdateWindow()
        {
            double center = recordCenter - Timing.OffsetSeconds, half = Timing.WindowSize.CurrentValue / 2;
            foreach (var channel in Scope.Channels)
            {
                channel.Data.UpdateWindow(Timing.ConvertSecondsToCommonTBTicks(center - half), Timing.ConvertSecondsToCommonTBTicks(center + half));
            }
        }

        private void UpdateRates(bool triggered)
        {
            frames++;
            records += triggered ? 1 : 0;
            double seconds = (DateTime.UtcNow - ratesStart).TotalSeconds;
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

        /// <summary>Writes the digital and trigger settings (run state included) to the device.</summary>
        partial void ApplyDigitalSettings();

        partial void ApplyAnalysisSettings();

        /// <summary>Reads the digital data and trigger state of the acquisition just shown.</summary>
        partial void OnDigitalAcquired();

        /// <summary>Computes math, FFT, XY, cursors and measurements from the waveforms just shown.</summary>
        partial void OnAnalysisAcquired();

        /// <summary>Moves the trigger delay indicator with the window.</summary>
        partial void OnTriggerWindowChanged();

        /// <summary>Sets an edge trigger on <paramref name="channel"/> at <paramref name="level"/> volts and runs in auto mode.</summary>
        partial void OnAutoSetup(MsoAnalogChannel channel, double level);

        /// <summary>Gets the FFT axis range in hertz.</summary>
        partial void CalculateFrequencyAxisRange(double horizontalDivisionsOnScreen, ref double start, ref double end);
    }
}
