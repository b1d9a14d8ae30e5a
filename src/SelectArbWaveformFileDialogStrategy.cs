/*
 * Owns a single reusable OpenFileDialog for picking arbitrary waveform files in a given window.
 * UpdateSupportedDataFormats rebuilds the dialog's filter from a list of data formats, grouping
 * formats that share a description into one filter entry through the nested
 * DataFormatExtensionFilterInformation. ShowDialog opens the dialog, remembers the chosen file's
 * folder for the next call, and raises ArbitraryWaveformFileChanged with the old and new paths.
 * Until UpdateSupportedDataFormats has run, the dialog has no filter set.
 */
namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Reflection;
    using System.Windows;
    using Microsoft.Win32;
    using NationalInstruments.Controls;
    using NationalInstruments.SoftFrontPanel.Model;
    using Strings = NationalInstruments.SoftFrontPanel.Resources.Strings;
    using DataFormat = NationalInstruments.SoftFrontPanel.Model.DataFormat;

    internal sealed class SelectArbWaveformFileDialogStrategy
    {
        private const string FilterStringSeparator = "|";
        private const string FilterExtensionSeparator = ";";
        private const string ArbWaveformExamplesDirectoryRelativeToExecutable = "ArbitraryWaveformExamples";

        /// <summary>
        /// Both C formats share one description, so they end up in a single filter entry; a format
        /// missing from this map throws KeyNotFoundException in UpdateSupportedDataFormats.
        /// </summary>
        private readonly IDictionary<DataFormat, string> descriptionForDataFormat;
        private readonly OpenFileDialog openFileDialog;
        private readonly Window window;
        private string filePath;
        /// <summary>
        /// Null until a file is picked, and reset to null by ShowDialog when the folder no longer
        /// exists.
        /// </summary>
        private string mostRecentLocalDirectory;

        internal SelectArbWaveformFileDialogStrategy(Window window)
        {
            Verifier.VerifyArgumentIsNotNull(window, "window");

            this.window = window;
            this.filePath = string.Empty;
            this.descriptionForDataFormat = new Dictionary<DataFormat, string>()
                {
                    { DataFormat.CDecimalText, Strings.DataFileDescription },
                    { DataFormat.CSignedInt16, Strings.DataFileDescription },
                    { DataFormat.Csv, Strings.ReferenceFileDescription },
                };

            // mostRecentLocalDirectory is still null at this point; CheckFileExists makes the
            // dialog accept only files that exist.
            this.openFileDialog = new OpenFileDialog()
                                      {
                                          AddExtension = true,
                                          CheckFileExists = true,
                                          DereferenceLinks = true,
                                          FileName = string.Empty,
                                          Title = Strings.SelectWaveformFileTitle,
                                          InitialDirectory = this.mostRecentLocalDirectory,
                                      };
        }

        internal event EventHandler<ValueChangedEventArgs<string>> ArbitraryWaveformFileChanged;

        internal void ShowDialog()
        {
            // Directory.Exists returns false for null, so the first call also takes this branch; a
            // null InitialDirectory lets the dialog pick its own start folder.
            if (!Directory.Exists(this.mostRecentLocalDirectory))
            {
                this.mostRecentLocalDirectory = null;
            }

            this.openFileDialog.FileName = string.Empty;
            this.openFileDialog.InitialDirectory = this.mostRecentLocalDirectory;

            // Set custom places for file dialog.
            string executableDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // The examples folder is resolved beside the running assembly, and clearing first
            // keeps repeated calls from stacking duplicate shortcuts.
            string arbWaveformExamplesDirectory = Path.Combine(executableDirectory, ArbWaveformExamplesDirectoryRelativeToExecutable);
            this.openFileDialog.CustomPlaces.Clear();
            this.openFileDialog.CustomPlaces.Add(new FileDialogCustomPlace(arbWaveformExamplesDirectory));

            // Open dialog.
            bool? result = this.openFileDialog.ShowDialog(this.window);
            // Cancelling or closing the dialog leaves the path and directory unchanged and raises
            // no event.
            if (result == false || result == null)
            {
                return;
            }

            string oldFilePath = this.filePath;
            string newFilePath = this.openFileDialog.FileName;
            this.mostRecentLocalDirectory = Path.GetDirectoryName(newFilePath);

            // The event fires even when the same file is picked again; the old path is empty on
            // the first pick.
            if (this.ArbitraryWaveformFileChanged != null)
            {
                this.ArbitraryWaveformFileChanged(this, new ValueChangedEventArgs<string>(oldFilePath, newFilePath, PropertyChangeSource.User));
            }

            this.filePath = newFilePath;
        }

        internal void UpdateSupportedDataFormats(ReadOnlyCollection<DataFormat> arbitraryWaveformDataFormats)
        {
            Verifier.VerifyArgumentIsNotNull(arbitraryWaveformDataFormats, "arbitraryWaveformDataFormats");

            // For the input [CDecimalText, CSignedInt16, Csv] this yields two groups: the data
            // description with both C formats, and the reference description with Csv alone; a
            // format listed twice is added twice to its group.
            Dictionary<string, IList<DataFormat>> descriptionToDataFormats = new Dictionary<string, IList<DataFormat>>();
            foreach (DataFormat dataFormat in arbitraryWaveformDataFormats)
            {
                string filterDescription = this.descriptionForDataFormat[dataFormat];
                if (!descriptionToDataFormats.ContainsKey(filterDescription))
                {
                    descriptionToDataFormats.Add(filterDescription, new List<DataFormat>());
                }

                IList<DataFormat> dataFormats = descriptionToDataFormats[filterDescription];
                dataFormats.Add(dataFormat);
            }

            // Each entry already has the form "description (patterns)|patterns", so joining
            // entries with "|" keeps the description and pattern pairs alternating as
            // OpenFileDialog.Filter expects; empty input gives an empty filter.
            string filterString = string.Empty;
            bool isFirst = true;
            foreach (KeyValuePair<string, IList<DataFormat>> kvp in descriptionToDataFormats)
            {
                if (!isFirst)
                {
                    filterString += FilterStringSeparator;
                }

                DataFormatExtensionFilterInformation filterInformation = new DataFormatExtensionFilterInformation(kvp.Key, kvp.Value);
                filterString += filterInformation.Filter;

                isFirst = false;
            }

            this.openFileDialog.Filter = filterString;
        }

        private sealed class DataFormatExtensionFilterInformation
        {
            private const string ExtensionWildcardFormat = "*{0}";
            private const string FilterFormatString = "{0} ({1})|{1}";

            private readonly string description;
            private readonly IList<DataFormat> dataFormats = new List<DataFormat>();

            internal DataFormatExtensionFilterInformation(string description, IList<DataFormat> dataFormats)
            {
                // An empty description would throw here, so every value in
                // descriptionForDataFormat must be non-empty.
                Verifier.VerifyArgumentIsNotNullOrEmpty(description, "description");
                Verifier.VerifyArgumentIsNotNull(dataFormats, "dataFormats");

                this.dataFormats.AddRange(dataFormats);
                this.description = description;
            }

            internal string Filter
            {
                // For a description D and formats whose extensions are ".a" and ".b", the patterns
                // become "*.a;*.b" and the result is "D (*.a;*.b)|*.a;*.b".
                get
                {
                    string extensions = string.Empty;
                    bool isFirst = true;
                    foreach (DataFormat dataFormat in this.dataFormats)
                    {
                        if (!isFirst)
                        {
                            extensions += FilterExtensionSeparator;
                        }

                        // The "*" wildcard is prefixed to the extension looked up for each format,
                        // so those extensions are expected to include their leading dot.
                        extensions += string.Format(ExtensionWildcardFormat, FileUtility.ExtensionForDataFormat[dataFormat]);
                        isFirst = false;
                    }

                    string filter = string.Format(FilterFormatString, this.description, extensions);
                    return filter;
                }
            }
        }
    }
}
