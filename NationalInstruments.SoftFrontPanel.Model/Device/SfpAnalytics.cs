/*
 * Counts usage events in memory and appends them to Analytics.log in the settings folder, one line
 * per distinct event. Each public method records through Record, which takes the caller's method
 * name as the event key, adds any detail in parentheses, and does nothing while reporting is
 * disabled. FinalizeAnalytics takes a snapshot of the counts, clears them and writes the snapshot,
 * so calling it twice writes each event once. ForceReportException is the only call that writes
 * even when reporting is disabled. The consent flag is read from LocalSettings the first time it
 * is needed and stored there again whenever it is set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>Takes reports of errors that the program survived.</summary>
    public interface IErrorReporter
    {
        void ReportWarning(string message, Exception exception);
    }

    /// <summary>
    /// Records how the program is used, when the user allows it, in Analytics.log of the settings folder; nothing is
    /// sent anywhere. Events are counted during a session and written when it ends.
    /// </summary>
    public sealed class SfpAnalytics : IErrorReporter
    {
        /// <summary>
        /// A missing key means the user never answered; "True" or "False" means they did.
        /// </summary>
        private const string ReportingEnabledKey = "AnalyticsReportingEnabled";
        private readonly Dictionary<string, int> counts = new Dictionary<string, int>();
        /// <summary>
        /// Null until first read, then cached so Record does not read Settings.json on every event.
        /// </summary>
        private bool? reportingEnabled;

        private SfpAnalytics()
        {
        }

        public static SfpAnalytics Instance { get; } = new SfpAnalytics();

        /// <summary>Gets whether the user has not yet answered whether usage may be recorded.</summary>
        public bool IsFirstRun => LocalSettings.Get(ReportingEnabledKey) == null;

        public bool ReportingEnabled
        {
            // Any stored text other than "True", including a missing key, counts as disabled.
            get => reportingEnabled ??= LocalSettings.Get(ReportingEnabledKey) == bool.TrueString;
            set
            {
                reportingEnabled = value;
                // Stored as "True" or "False", which also makes IsFirstRun false from then on.
                LocalSettings.Set(ReportingEnabledKey, value.ToString());
            }
        }

        /// <summary>
        /// Records an event named "InitializeAnalytics", so each session that starts with reporting
        /// enabled has a line.
        /// </summary>
        public void InitializeAnalytics() => Record();

        /// <summary>Writes the events of the session.</summary>
        public void FinalizeAnalytics()
        {
            string[] lines;
            // The copy and the clear happen under the same lock, so an event recorded meanwhile is
            // either in these lines or kept for the next write, never lost.
            lock (counts)
            {
                // Each line has a sortable local timestamp, the key, and its count; for example,
                // three UsedDmm calls give "... UsedDmm x3".
                lines = counts.Select(pair => $"{DateTime.Now:s} {pair.Key} x{pair.Value}").ToArray();
                counts.Clear();
            }
            // Avoids creating the folder or touching the file when nothing was recorded.
            if (lines.Length > 0)
            {
                Write(lines);
            }
        }

        /// <summary>
        /// Newlines are replaced so the detail cannot split a log line.
        /// </summary>
        public void UpdateDisplayInformation(string displayInformation) => Record(displayInformation.Replace('\n', ' '));

        /// <summary>Records an exception that ends the program, whether or not reporting is enabled.</summary>
        public void ForceReportException(Exception exception) => Write($"{DateTime.Now:s} Exception {exception}");

        /// <summary>
        /// Trim removes the trailing space left when the exception is null.
        /// </summary>
        void IErrorReporter.ReportWarning(string message, Exception exception) => Record($"{message} {exception?.Message}".Trim());

        public void ChangedMainWindowLocation(object location) => Record();

        public void ChangedMainWindowSize(object size) => Record();

        /// <summary>
        /// Detail is formatted by ToString, so this gives the key "ChangedMainWindowState(True)" or
        /// "ChangedMainWindowState(False)".
        /// </summary>
        public void ChangedMainWindowState(bool maximized) => Record(maximized);

        public void ChangedTimeMode(Enum timeMode) => Record(timeMode);

        public void CreatedReferenceWaveform() => Record();

        public void CreatedSoftwareBus(Enum busType) => Record(busType);

        public void GpioLineStateChanged(int lineCount) => Record(lineCount);

        public void MaximizedScope() => Record();

        /// <summary>
        /// The measured value is ignored; only the number of calls is counted.
        /// </summary>
        public void MonitorDmmMeasurementForUsage(double value) => Record();

        public void SelectedExportConfiguration(bool toDevice) => Record(toDevice);

        public void SelectedExportData(bool fromButton) => Record(fromButton);

        public void SelectedExportScreenshot(bool fromButton) => Record(fromButton);

        public void SelectedHelpItem(string item) => Record(item);

        public void SelectedImportConfiguration(bool fromDevice) => Record(fromDevice);

        public void UpdatedFgenWaveformType(Enum waveformType) => Record(waveformType);

        public void UpdatedLanguageSetting(Language language) => Record(language);

        public void UpdatedMathChannel(Enum mathOperation) => Record(mathOperation);

        public void UpdatedScopeSampleMode(Enum sampleMode) => Record(sampleMode);

        public void UpdatedThemeSetting(UITheme theme) => Record(theme);

        public void UpdatedTriggerType(Enum triggerType) => Record(triggerType);

        public void UsedCursors() => Record();

        public void UsedDebugTools() => Record();

        public void UsedDmm() => Record();

        public void UsedFgen() => Record();

        public void UsedGpio() => Record();

        public void UsedLogicAnalyzer() => Record();

        public void UsedMeasurementIndicators() => Record();

        public void UsedMeasurements() => Record();

        public void UsedMso() => Record();

        public void UsedVps() => Record();

        public void ViewedWindow(string name) => Record(name);

        private void Record(object detail = null, [CallerMemberName] string name = null)
        {
            if (!ReportingEnabled)
            {
                return;
            }
            // With no detail, the key is just the caller name; with detail 3, GpioLineStateChanged
            // gives "GpioLineStateChanged(3)". Different details are counted as separate events.
            string key = detail == null ? name : $"{name}({detail})";
            lock (counts)
            {
                // GetValueOrDefault gives 0 for a new key, so the first event stores 1.
                counts[key] = counts.GetValueOrDefault(key) + 1;
            }
        }

        private static void Write(params string[] lines)
        {
            // The folder may not exist yet if no setting was ever saved.
            Directory.CreateDirectory(LocalSettings.Folder);
            File.AppendAllLines(Path.Combine(LocalSettings.Folder, "Analytics.log"), lines);
        }
    }
}
