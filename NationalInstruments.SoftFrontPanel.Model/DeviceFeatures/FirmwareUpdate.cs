/*
 * Scans the update folder for firmware files newer than the device's firmware that also fit its
 * product, and tells the observer about the newest one. The user later installs it after a
 * credentials check. SearchForUpdate fills an Information object, and InstallUpdate casts it back,
 * so it expects one made by this class. Install writes the firmware on a worker task and reports
 * progress, errors and completion to the observer on the caller's synchronization context when
 * there is one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using NationalInstruments.VirtualBench;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>
    /// Finds firmware updates in <see cref="UpdateFolder"/>: files "*_&lt;version&gt;.vbfw" whose leading "Key=Value" lines
    /// may give Priority (Normal, Critical), MinimumSoftwareVersion and Products (product types it fits); a file of the
    /// same name with the extension ".rtf" holds the release notes.
    /// </summary>
    internal sealed class FirmwareUpdate : IFirmwareUpdate
    {
        public const string Extension = ".vbfw";
        /// <summary>
        /// Matches two or more dot-joined digit groups, such as "2.1.3"; a bare "3" does not match.
        /// </summary>
        private static readonly Regex VersionPattern = new Regex(@"\d+(\.\d+)+");
        private readonly VirtualBenchDevice hardware;
        private readonly Authentication authentication;

        public FirmwareUpdate(VirtualBenchDevice hardware)
        {
            this.hardware = hardware;
            authentication = new Authentication(hardware, this, "Installing a firmware update needs the device's credentials.");
        }

        /// <summary>Gets or sets the folder searched for updates.</summary>
        public string UpdateFolder { get; set; } = Path.Combine(LocalSettings.Folder, "Firmware");

        public IFirmwareUpdateObserver Observer { get; set; }

        public IAuthenticationObserver AuthenticationObserver
        {
            get => authentication.Observer;
            set => authentication.Observer = value;
        }

        public NotificationMode NotificationMode { get; set; }

        public void RetryAuthentication() => authentication.Retry();

        public void SearchForUpdate(bool force)
        {
            // Without force, only Notify mode searches; RemindMeLater and Disable return without
            // telling the observer.
            if (!force && NotificationMode != NotificationMode.Notify)
            {
                return;
            }
            var current = ParseVersion(hardware.FirmwareVersion);
            // The version is the text after the last underscore, so "vb_1.2.3.vbfw" gives 1.2.3.
            // An unparsable version becomes 0.0 and never passes the newer-than check. With no
            // folder or no match, File stays null. Keys are read from every matching file before
            // filtering.
            var newest = Directory.Exists(UpdateFolder)
                ? Directory.GetFiles(UpdateFolder, "*" + Extension)
                    .Select(file => (File: file, Version: ParseVersion(Path.GetFileNameWithoutExtension(file).Split('_').Last())))
                    .Select(update => (update.File, update.Version, Keys: ReadKeys(update.File)))
                    .Where(update => update.Version > current && FitsProduct(update.Keys))
                    .OrderByDescending(update => update.Version)
                    .FirstOrDefault()
                : default;
            // Version starts empty so that a result with nothing found reports an empty version.
            var information = new Information { Force = force, CurrentVersion = hardware.FirmwareVersion, Version = string.Empty };
            if (newest.File != null)
            {
                string notes = Path.ChangeExtension(newest.File, ".rtf");
                information.Found = true;
                information.File = newest.File;
                information.Version = newest.Version.ToString();
                // The Priority value is parsed ignoring case; a missing or unknown value falls
                // back to Normal.
                information.Priority = newest.Keys.TryGetValue("Priority", out var priority) && Enum.TryParse<FirmwareUpdatePriority>(priority, true, out var parsed)
                    ? parsed : FirmwareUpdatePriority.Normal;
                information.MinimumSupportedOS = newest.Keys.GetValueOrDefault("MinimumSoftwareVersion", string.Empty);
                // If no notes file sits beside the update, the default empty RTF is kept.
                information.DescriptionAsBytes = File.Exists(notes) ? File.ReadAllBytes(notes) : information.DescriptionAsBytes;
            }
            Observer?.OnSearchForUpdate(this, information);
        }

        public void InstallUpdate(IFirmwareUpdateInformation information)
        {
            var update = (Information)information;
            var softwareVersion = typeof(FirmwareUpdate).Assembly.GetName().Version;
            // An empty or missing minimum parses to 0.0, which never exceeds the program version.
            // With no observer, `null != true` holds, so an incompatible update is not installed.
            if (ParseVersion(update.MinimumSupportedOS) > softwareVersion && Observer?.OnIncompatibleFirmware(this, update) != true)
            {
                return;
            }
            authentication.Run(() => Install(update));
        }

        private void Install(Information update)
        {
            // Captured on the calling thread before Task.Run, so that callbacks from the worker
            // are posted back to that thread.
            var context = SynchronizationContext.Current;
            void Tell(Action<IFirmwareUpdateObserver> call)
            {
                if (Observer == null) { return; }
                if (context == null) { call(Observer); } else { context.Post(_ => call(Observer), null); }
            }
            Observer?.OnBeginUpdate(this);
            Task.Run(() =>
            {
                var clock = Stopwatch.StartNew();
                try
                {
                    hardware.InstallFirmware(update.Version, File.ReadAllBytes(update.File), percent =>
                    {
                        // Remaining time is elapsed × (100 − percent) / percent. For example, 30 s
                        // at 25% gives 30 × 75 / 25 = 90 s, shown as "1:30". Math.Max avoids
                        // dividing by zero at 0%.
                        var remaining = TimeSpan.FromTicks((long)(clock.Elapsed.Ticks * (100 - percent) / Math.Max(percent, 1)));
                        Tell(observer => observer.OnUpdateProgress(this, percent, percent < 100 ? remaining.ToString(@"m\:ss") : string.Empty));
                    });
                }
                catch (Exception exception)
                {
                    // Returning here keeps OnInstallUpdate from following an error.
                    Tell(observer => observer.OnUpdateError(this, exception.Message));
                    return;
                }
                Tell(observer => observer.OnInstallUpdate(this));
            });
        }

        /// <summary>
        /// A file with no Products key fits any device. Otherwise the trimmed comma-separated names
        /// must exactly match ProductType, case included.
        /// </summary>
        private bool FitsProduct(Dictionary<string, string> keys) =>
            !keys.TryGetValue("Products", out var products) || products.Split(',').Any(product => product.Trim() == hardware.ProductType);

        /// <summary>
        /// The header ends at the first line without '='. Splitting at the first '=' lets values
        /// contain '=', and for a repeated key the first value wins.
        /// </summary>
        private static Dictionary<string, string> ReadKeys(string file) =>
            File.ReadLines(file).TakeWhile(line => line.Contains('='))
                .Select(line => line.Split('=', 2)).GroupBy(pair => pair[0].Trim()).ToDictionary(group => group.Key, group => group.First()[1].Trim());

        private static Version ParseVersion(string text)
        {
            var match = VersionPattern.Match(text ?? string.Empty);
            // Null, empty or unparsable text gives 0.0.
            return match.Success && Version.TryParse(match.Value, out var version) ? version : new Version(0, 0);
        }

        private sealed class Information : IFirmwareUpdateInformation
        {
            public string File { get; set; }

            public bool Found { get; set; }

            public bool Force { get; set; }

            public FirmwareUpdatePriority Priority { get; set; }

            public string CurrentVersion { get; set; }

            public string Version { get; set; }

            public string MinimumSupportedOS { get; set; } = string.Empty;

            /// <summary>
            /// The default release notes are an empty RTF document.
            /// </summary>
            public byte[] DescriptionAsBytes { get; set; } = Encoding.ASCII.GetBytes(@"{\rtf1 }");
        }
    }
}
