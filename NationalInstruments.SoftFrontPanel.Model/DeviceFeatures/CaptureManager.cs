/*
 * Watches oscilloscope acquisitions for a signal change that follows a quiet period, then saves a
 * screenshot and a data file and reports to one observer. Acquisition notices can arrive on any
 * thread. Post runs them on the synchronization context captured when Observer was set, if one was
 * captured, so Acquired, SetStatus and the observer callbacks run there. ForceCapture calls
 * Capture directly on the caller's thread. Acquired and UpdateEnabled share the comparison state
 * (reference, stableSince), and UpdateEnabled clears it. The settings are attributes that Capture
 * reads at the moment it runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>
    /// Smart capture of the oscilloscope. The oscilloscope tells each acquisition with <see cref="OnAcquired"/>; a change
    /// of the signals by more than the sensitivity (percent of their span, or of their level when all are DC) after
    /// they stayed within it for the required time is the event. The device saves the screenshot and the data through
    /// <see cref="SaveScreenshot"/> and <see cref="SaveData"/>.
    /// </summary>
    public sealed class CaptureManager : ICaptureManager
    {
        private ICaptureManagerObserver observer;
        /// <summary>
        /// The context that was current when Observer was set; it is null if that thread had none,
        /// and then Post runs work inline.
        /// </summary>
        private SynchronizationContext context;
        /// <summary>
        /// Number of the next capture file. UpdateFileIndex keeps it at zero or above, and
        /// NextOutputDestination formats it into the file name.
        /// </summary>
        private long fileIndex;
        /// <summary>
        /// The waveforms that later acquisitions are compared with. It is null until the first
        /// acquisition after enabling and is replaced only on a shape change or a change beyond the
        /// sensitivity, so slow drift is measured against it rather than against the previous
        /// acquisition.
        /// </summary>
        private IReadOnlyList<double[]> reference;
        /// <summary>
        /// Time of the acquisition that last set reference; the quiet period is measured from it.
        /// </summary>
        private DateTime stableSince;
        /// <summary>
        /// Last status told to the observer, so SetStatus reports only changes.
        /// </summary>
        private MsoCaptureStatus status;

        private CaptureManager()
        {
        }

        public static CaptureManager Instance { get; } = new CaptureManager();

        /// <summary>Gets the observer; it is told on the thread that set it.</summary>
        public ICaptureManagerObserver Observer
        {
            get => observer;
            set
            {
                observer = value;
                context = SynchronizationContext.Current;
            }
        }

        public BooleanAttribute Enabled { get; } = new BooleanAttribute(null, false);

        public EnumAttribute<MsoCaptureAction> CaptureAction { get; } = new EnumAttribute<MsoCaptureAction>(null, MsoCaptureAction.SaveImageAndGenerateReport,
            (MsoCaptureAction.SaveImageAndGenerateReport, "Save screenshot and data"), (MsoCaptureAction.GenerateReportOnly, "Report only"));

        public EnumAttribute<MsoCaptureSignalSensitivity> SignalSensitivity { get; } = new EnumAttribute<MsoCaptureSignalSensitivity>(null, MsoCaptureSignalSensitivity.Medium,
            (MsoCaptureSignalSensitivity.Low, "Low"), (MsoCaptureSignalSensitivity.Medium, "Medium"), (MsoCaptureSignalSensitivity.High, "High"));

        public EnumAttribute<MsoCaptureRequiredStableTime> RequiredStableTime { get; } = new EnumAttribute<MsoCaptureRequiredStableTime>(null, MsoCaptureRequiredStableTime.FiveSeconds,
            (MsoCaptureRequiredStableTime.OneSecond, "1 s"), (MsoCaptureRequiredStableTime.FiveSeconds, "5 s"),
            (MsoCaptureRequiredStableTime.TenSeconds, "10 s"), (MsoCaptureRequiredStableTime.ThirtySeconds, "30 s"));

        public StringAttribute OutputFolder { get; } = new StringAttribute(null,
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "VirtualBench Captures"));

        public StringAttribute FilePrefix { get; } = new StringAttribute(null, "Capture");

        /// <summary>Gets or sets how the device saves a screenshot to a file URI.</summary>
        internal Action<Uri> SaveScreenshot { get; set; }

        /// <summary>Gets or sets how the device saves the data of the visible instruments to a file URI.</summary>
        internal Action<Uri> SaveData { get; set; }

        /// <summary>
        /// The folder text is parsed as a URI and its local path taken, so a relative folder throws
        /// UriFormatException, which Capture catches. The index is padded to four digits: prefix
        /// Capture with index 7 gives Capture0007.png, while 12345 stays five digits.
        /// </summary>
        public string NextOutputDestination =>
            Path.Combine(new Uri(OutputFolder.CurrentValue).LocalPath, $"{FilePrefix.CurrentValue}{fileIndex:D4}.png");

        public void UpdateEnabled(bool enabled)
        {
            Enabled.Update(enabled);
            // Clearing the reference makes the next acquisition start a new comparison, so a
            // change that happened while disabled never triggers a capture.
            reference = null;
            SetStatus(enabled ? MsoCaptureStatus.Searching : MsoCaptureStatus.Off);
            if (!enabled)
            {
                observer?.OnCaptureDisabled(this);
            }
        }

        public void UpdateCaptureAction(MsoCaptureAction action) => CaptureAction.CurrentValue = action;

        public void UpdateSignalSensitivity(MsoCaptureSignalSensitivity sensitivity) => SignalSensitivity.CurrentValue = sensitivity;

        public void UpdateRequiredStableTime(MsoCaptureRequiredStableTime requiredStableTime) => RequiredStableTime.CurrentValue = requiredStableTime;

        public void UpdateOutputFolder(string folder) => OutputFolder.CurrentValue = folder;

        public void UpdateFilePrefix(string prefix) => FilePrefix.CurrentValue = prefix;

        /// <summary>
        /// Negative indexes are clamped to zero.
        /// </summary>
        public void UpdateFileIndex(long index) => fileIndex = Math.Max(0, index);

        /// <summary>
        /// Bypasses change detection and Post, running Capture on the caller's thread.
        /// </summary>
        public void ForceCapture() => Capture();

        /// <summary>Told by the oscilloscope of each acquisition: one waveform (volts) per enabled channel.</summary>
        internal void OnAcquired(IReadOnlyList<double[]> waveforms, DateTime time) => Post(() => Acquired(waveforms, time));

        private void Acquired(IReadOnlyList<double[]> waveforms, DateTime time)
        {
            // Nothing is compared while disabled or when no channel is enabled.
            if (!Enabled.CurrentValue || waveforms.Count == 0)
            {
                return;
            }
            var previous = reference;
            // A waveform counts as DC when its span is at most 1% of its largest absolute sample,
            // and every channel must qualify. For example, samples 4.98 and 5.02 V span 0.04 V
            // against a limit of 0.0502 V.
            bool dc = waveforms.All(waveform => Span(waveform) <= 0.01 * Peak(waveform));
            // A first acquisition, or a change in channel count or record length, cannot be
            // compared sample by sample. It becomes the new reference and restarts the quiet
            // period without capturing.
            if (previous == null || previous.Count != waveforms.Count || previous.Zip(waveforms).Any(pair => pair.First.Length != pair.Second.Length))
            {
                reference = waveforms;
                stableSince = time;
                SetStatus(dc ? MsoCaptureStatus.SignalIsDC : MsoCaptureStatus.Searching);
                return;
            }
            // The change is the largest absolute sample difference over all channels; empty
            // records count as 0 because Max would throw on them.
            double change = previous.Zip(waveforms).Max(pair => pair.First.Length == 0 ? 0 : pair.First.Zip(pair.Second).Max(sample => Math.Abs(sample.First - sample.Second)));
            double scale = dc ? previous.Max(Peak) : previous.Max(Span);
            // The threshold is the sensitivity's numeric enum value taken as a percent of the
            // largest peak (DC) or the largest span among the reference channels. For a value of 5
            // and a 2 V span, differences up to 0.1 V are ignored and the reference is kept.
            if (change <= scale * (int)SignalSensitivity.CurrentValue / 100)
            {
                SetStatus(dc ? MsoCaptureStatus.SignalIsDC : MsoCaptureStatus.Searching);
                return;
            }
            // The quiet period is measured before stableSince is reset, against the numeric value
            // of RequiredStableTime taken as seconds. A change after too short a quiet period only
            // restarts the timer.
            bool wasStable = (time - stableSince).TotalSeconds >= (int)RequiredStableTime.CurrentValue;
            reference = waveforms;
            stableSince = time;
            if (wasStable)
            {
                Capture();
            }
        }

        /// <summary>Told by the oscilloscope while it waits for its trigger.</summary>
        internal void OnWaitingForTrigger() => Post(() => SetStatus(Enabled.CurrentValue ? MsoCaptureStatus.WaitingForTrigger : MsoCaptureStatus.Off));

        /// <summary>Told by the oscilloscope when it stops.</summary>
        internal void OnStopped() => Post(() => SetStatus(MsoCaptureStatus.Off));

        private void Capture()
        {
            var action = CaptureAction.CurrentValue;
            // Stays empty if building the destination throws, so the report after a failure still
            // has a name to use.
            string destination = string.Empty;
            Exception error = null;
            try
            {
                destination = NextOutputDestination;
                bool cancel = false;
                // The observer may cancel; a cancelled capture returns with no completion report
                // and no status change.
                observer?.OnPrepareForCapture(this, action, destination, out cancel);
                if (cancel)
                {
                    return;
                }
                if (action == MsoCaptureAction.SaveImageAndGenerateReport)
                {
                    // The folder is created first because the savers get only the file URI.
                    Directory.CreateDirectory(Path.GetDirectoryName(destination));
                    SaveScreenshot?.Invoke(new Uri(destination));
                    // The data file shares the screenshot's name with a .csv extension.
                    SaveData?.Invoke(new Uri(Path.ChangeExtension(destination, ".csv")));
                }
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException || exception is UriFormatException || exception is ArgumentException)
            {
                // Only file, path, argument and URI errors are caught and handed to the observer;
                // others propagate to the caller.
                error = exception;
            }
            // Report-only captures name no file.
            var information = new Information(action, action == MsoCaptureAction.GenerateReportOnly ? string.Empty : Path.GetFileName(destination));
            observer?.OnCaptureCompleted(this, information, error == null, error);
            if (error == null)
            {
                // Complete is set only on success; after a failure the status stays as it was.
                SetStatus(MsoCaptureStatus.Complete);
            }
        }

        private void Post(Action action)
        {
            // Work is posted asynchronously only when a context was captured and the caller is not
            // on it; otherwise it runs at once, in order with the caller.
            if (context != null && SynchronizationContext.Current != context)
            {
                context.Post(_ => action(), null);
            }
            else
            {
                action();
            }
        }

        private void SetStatus(MsoCaptureStatus value)
        {
            if (status != value)
            {
                status = value;
                observer?.OnCaptureStatusChanged(this, value);
            }
        }

        /// <summary>
        /// Both helpers return 0 for an empty record so the DC test and the scale never throw.
        /// </summary>
        private static double Span(double[] waveform) => waveform.Length == 0 ? 0 : waveform.Max() - waveform.Min();

        private static double Peak(double[] waveform) => waveform.Length == 0 ? 0 : waveform.Max(Math.Abs);

        /// <summary>
        /// Fixed record of one capture, passed to the observer on completion.
        /// </summary>
        private sealed class Information : ICaptureInformation
        {
            public Information(MsoCaptureAction captureAction, string filename)
            {
                CaptureAction = captureAction;
                Filename = filename;
            }

            public MsoCaptureAction CaptureAction { get; }

            public string Filename { get; }
        }
    }
}
