/*
 * Works on the device's stored files by name: every Uri argument is reduced to its file name, and
 * UriOf turns a name back into a Uri from the device's storage path. A rename first passes
 * NameError, which returns the first problem found or null; a delete goes straight to the device.
 * Observer is told the outcome of each call. ConfigurationStorageInformation builds a fresh
 * snapshot of capacity and file names on every read.
 */
using System;
using System.IO;
using System.Linq;
using NationalInstruments.VirtualBench;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The configurations stored on the device; each is a file of the device's storage, named by a file URI.</summary>
    internal sealed class ConfigurationStorage : IConfigurationStorage
    {
        private readonly VirtualBenchDevice hardware;

        public ConfigurationStorage(VirtualBenchDevice hardware)
        {
            this.hardware = hardware;
        }

        public IConfigurationStorageObserver Observer { get; set; }

        public ConfigurationStorageInformation ConfigurationStorageInformation =>
            new ConfigurationStorageInformation(hardware.StorageCapacity, hardware.StoredFiles().AsReadOnly());

        /// <summary>Gets the URI of the stored file <paramref name="name"/>.</summary>
        public Uri UriOf(string name) => new Uri(hardware.StoragePath(name));

        public void DeleteConfiguration(Uri configuration)
        {
            // Unlike a rename, a delete checks nothing first; the observer is told after the
            // device call returns.
            hardware.DeleteStoredFile(Path.GetFileName(configuration.LocalPath));
            Observer?.OnDeleteConfiguration(this);
        }

        public void RenameConfiguration(Uri configuration, Uri newConfiguration)
        {
            string name = Path.GetFileName(configuration.LocalPath);
            string newName = Path.GetFileName(newConfiguration.LocalPath);
            string error = NameError(name, newName);
            if (error != null)
            {
                Observer?.OnError(this, error);
                return;
            }
            hardware.RenameStoredFile(name, newName);
            Observer?.OnRenameConfiguration(this);
        }

        private string NameError(string name, string newName)
        {
            // The list is read once, so the existence and duplicate checks use the same snapshot.
            var stored = hardware.StoredFiles();
            if (!stored.Contains(name))
            {
                return $"The configuration \"{name}\" does not exist.";
            }
            // The title is the name without its extension; it must not be blank or have outer
            // spaces, so " a.cfg" fails on its leading space.
            string title = Path.GetFileNameWithoutExtension(newName);
            if (string.IsNullOrWhiteSpace(title) || title != title.Trim() || newName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0
                || newName.IndexOfAny(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }) >= 0)
            {
                return $"\"{title}\" is not a valid configuration name.";
            }
            // Matching ignores case but skips the file being renamed, so renaming "a.cfg" to
            // "A.cfg" is accepted as a change of case, while "b.cfg" to "A.cfg" is refused if
            // "a.cfg" exists.
            if (stored.Any(file => file != name && string.Equals(file, newName, StringComparison.OrdinalIgnoreCase)))
            {
                return $"A configuration named \"{title}\" already exists.";
            }
            return null;
        }
    }
}
