/*
 * Provides the window-level command helpers for opening, saving and importing files, copying a
 * window image and starting processes or devices. A private table maps each model DataFormat to a
 * description, a save handler and a default-name formatter. Dialog builders read that table to
 * build file filters and default names. The save dialog keeps its DataFormat in Tag so that its
 * FileOk handler can reject a filename whose extension does not fit. HandleSaveCommand looks up
 * the table row from the chosen file's extension and runs that row's save handler.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using NationalInstruments.SoftFrontPanel.Model;
using NationalInstruments.SoftFrontPanel.Resources;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows.Interop;
using DataFormat = NationalInstruments.SoftFrontPanel.Model.DataFormat;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal static class CommandUtility
    {
        public static void StartProcess(string fileName)
        {
            // UseShellExecute lets the operating system open fileName with its associated program,
            // so the value can be a document path as well as an executable. The start itself is
            // passed to the model's command utility as an action.
            NationalInstruments.SoftFrontPanel.Model.CommandUtility.Instance.BeginAction(() => Process.Start(new ProcessStartInfo(fileName) { UseShellExecute = true }));
        }

        /// <summary>
        /// A null path returns without doing anything. The configuration is loaded from a URI that
        /// the controller builds from the path and the storage location.
        /// </summary>
        public static void HandleImportCommand(WindowController controller, Window windowToLoad, string filePath, StorageLocation storageLocation)
        {
            if (filePath == null)
            {
                return;
            }
            Uri fileUri = controller.UriFromPathAndLocation(filePath, storageLocation);
            LoadConfiguration(controller, fileUri);
        }

        /// <summary>
        /// A null path returns without doing anything. Otherwise the save target is chosen by the
        /// file's extension, not by a format the caller supplies.
        /// </summary>
        public static void HandleSaveCommand(WindowController controller, Window windowToSave, string filePath, StorageLocation storageLocation)
        {
            if (filePath == null)
            {
                return;
            }

            // The extension includes the dot and starts at the last '.' in the path. For example,
            // "run.1\trace.txt" gives ".txt".
            string extension = GetExtension(filePath);

            // Single throws unless exactly one table entry has this extension, so the extension
            // must be one of the registered ones.
            SupportedExtensionInformation info = GetExtensionInfoForExtension(extension);

            Uri fileUri = controller.UriFromPathAndLocation(filePath, storageLocation);
            // The handler receives the DataFormat of the entry that matched, so the format and the
            // handler always come from the same row.
            info.HandleSave(controller, windowToSave, fileUri, info.DataFormat);
        }

        public static void HandleStopInstruments(IWindowController controller)
        {
            controller.StopDevice();
        }

        public static void HandleStartInstruments(IWindowController controller)
        {
            controller.StartDevice();
        }

        /// <summary>
        /// The window's Content must be a FrameworkElement, or the cast throws. The bitmap is
        /// stored with autoConvert enabled, and copy=true keeps it on the clipboard after the
        /// application exits.
        /// </summary>
        public static void CopyWindowImageToClipboard(Window windowToCopy)
        {
            DataObject imageSource = new DataObject();
            RenderTargetBitmap renderTarget = RenderFrameworkElement((FrameworkElement) windowToCopy.Content);
            imageSource.SetData(DataFormats.Bitmap, renderTarget, true);
            Clipboard.SetDataObject(imageSource, true);
        }

        /// <summary>
        /// The size comes from the current layout, so the element must already have been arranged.
        /// Fractional sizes are cut off: an ActualWidth of 640.7 gives 640 pixels. At 96 dpi one
        /// pixel equals one device-independent unit, so the image matches the element's on-screen
        /// size in WPF units.
        /// </summary>
        public static RenderTargetBitmap RenderFrameworkElement(FrameworkElement elementToRender)
        {
            int width = (int)elementToRender.ActualWidth;
            int height = (int)elementToRender.ActualHeight;
            int dpi = 96;

            RenderTargetBitmap renderTarget = new RenderTargetBitmap(width, height, dpi, dpi, PixelFormats.Default);
            renderTarget.Render(elementToRender);
            return renderTarget;
        }

        /// <summary>
        /// Encodes the bitmap as a one-frame PNG and writes it at the stream's current position.
        /// The stream is left open for the caller.
        /// </summary>
        public static void SaveRenderTargetToStream(RenderTargetBitmap renderer, MemoryStream stream)
        {
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            BitmapFrame frame = BitmapFrame.Create(renderer);
            encoder.Frames.Add(frame);

            encoder.Save(stream);
            stream.Flush();
        }

        public static SaveFileDialog CreateSaveFileDialog(string initialDirectory, string fileName, DataFormat dataFormat, DateTime timestamp = default(DateTime))
        {
            // The default DateTime acts as the "not supplied" marker, so callers that pass no
            // timestamp get the current local time.
            if (timestamp == default(DateTime))
            {
                timestamp = DateTime.Now;
            }

            IEnumerable<SupportedExtensionInformation> infoItems = GetExtensionInfoItemsForDataFormat(dataFormat);
            // Each entry gives the filter "description (*ext)|*ext", and the entries are joined
            // with '|'. With the table shown, each DataFormat has exactly one entry, so the filter
            // has one pair.
            string saveFilter = string.Join("|", infoItems.Select(info => info.Filter));

            // First throws if the format has no entry in the table. The first entry supplies both
            // the default extension and the suggested filename.
            SupportedExtensionInformation firstExtensionInformation = infoItems.First();

            string firstExtension = firstExtensionInformation.Extension;
            string defaultName = firstExtensionInformation.FormatName(fileName, timestamp);

            var dialog = new SaveFileDialog
                         {
                             AddExtension = true,
                             CheckPathExists = true,
                             CreatePrompt = false,
                             DefaultExt = firstExtension,
                             DereferenceLinks = true,
                             FileName = defaultName,
                             Filter = saveFilter,
                             InitialDirectory = initialDirectory,
                             OverwritePrompt = true,
                             ValidateNames = true,
                             Tag = dataFormat
                         };
            // This validation runs when the user confirms. The open dialog below has no such
            // check.
            dialog.FileOk += OnSaveFile;

            return dialog;
        }

        public static OpenFileDialog CreateOpenFileDialog(string initialDirectory, string fileName, DataFormat dataFormat)
        {
            // Filter and default extension are built the same way as for the save dialog, and the
            // same First precondition applies. The filename is used as given, with no formatter.
            IEnumerable<SupportedExtensionInformation> infoItems = GetExtensionInfoItemsForDataFormat(dataFormat);

            SupportedExtensionInformation firstFormat = infoItems.First();
            string firstExtension = firstFormat.Extension;
            string loadFilter = string.Join("|", infoItems.Select(info => info.Filter));

            var dialog = new OpenFileDialog
                         {
                             AddExtension = true,
                             CheckFileExists = true,
                             DefaultExt = firstExtension,
                             DereferenceLinks = true,
                             FileName = fileName,
                             Filter = loadFilter,
                             InitialDirectory = initialDirectory,
                             Tag = dataFormat
                         };
            return dialog;
        }

        private static string GetExtension(string path)
        {
            int extensionIndex = path.LastIndexOf(".");
            string extension = path.Substring(extensionIndex);
            return extension;
        }

        /// <summary>
        /// Signature for a dialog factory taking a directory, a filename and a format name.
        /// </summary>
        private delegate FileDialog CreateFileDialog(string initialDirectory, string fileName, string formatName);

        /// <summary>
        /// One row of the format table. It ties a model DataFormat to a clipboard format, a
        /// human-readable description, a save routine and a default-name rule. Extension is not
        /// stored in the row; it is looked up from the DataFormat each time it is read.
        /// </summary>
        private sealed class SupportedExtensionInformation
        {
            public static ReadOnlyCollection<SupportedExtensionInformation> SupportedExtensionInformationList
            {
                get
                {
                    // Wraps the shared list in a read-only view on each read, so callers cannot
                    // add or remove entries.
                    return new ReadOnlyCollection<SupportedExtensionInformation>(supportedExtensionInformationList);
                }
            }

            public string Extension
            {
                get
                {
                    // Because the extension comes from the DataFormat, rows with the same
                    // DataFormat would share an extension. Extension lookups elsewhere assume the
                    // value includes the leading dot, since they compare it with Path.GetExtension
                    // results.
                    return FileUtility.ExtensionForDataFormat[DataFormat];
                }
            }

            public DataFormat DataFormat
            {
                get { return dataFormat; }
            }

            public System.Windows.DataFormat NativeFormat
            {
                get { return nativeFormat; }
            }

            public string Filter
            {
                get
                {
                    // With description D and extension E this gives "D (*E)|*E". The text before
                    // the bar is what the dialog shows, and the part after it is the match
                    // pattern.
                    return String.Format(filterFormatString, description, Extension);
                }
            }

            public SaveHandler HandleSave
            {
                get { return saveHandler; }
            }

            public NameFormatter FormatName
            {
                get { return nameFormatter; }
            }

            public delegate void SaveHandler(WindowController controller, Window window, Uri fileUri, DataFormat dataFormat);
            public delegate string NameFormatter(string fileName, DateTime timestamp);

            private readonly DataFormat dataFormat;
            private readonly System.Windows.DataFormat nativeFormat;
            private readonly string description;
            private readonly SaveHandler saveHandler;
            private readonly NameFormatter nameFormatter;

            private SupportedExtensionInformation(DataFormat dataFormat,
                System.Windows.DataFormat nativeFormat,
                string description,
                SaveHandler saveHandler,
                NameFormatter nameFormatter)
            {
                this.dataFormat = dataFormat;
                this.nativeFormat = nativeFormat;
                this.description = description;
                this.saveHandler = saveHandler;
                this.nameFormatter = nameFormatter;
            }

            /// <summary>
            /// Fits FileUtility.SameName to the NameFormatter signature. The timestamp is ignored,
            /// so configuration files keep their given name.
            /// </summary>
            private static string SameNameFormat(string name, DateTime timestamp)
            {
                return FileUtility.SameName(name);
            }

            /// <summary>
            /// Holds one entry each for Picture, MeasurementData, Configuration and Reference.
            /// Order matters only within a format, where the first entry decides the dialog's
            /// default extension and name. Picture, measurement-data and reference names take a
            /// timestamp. Configuration names do not.
            /// </summary>
            private static readonly IList<SupportedExtensionInformation> supportedExtensionInformationList = new List<SupportedExtensionInformation>
                                                                                       {
                                                                                           new SupportedExtensionInformation(DataFormat.Picture,
                                                                                                       DataFormats.GetDataFormat(DataFormats.Bitmap),
                                                                                                       Strings.ScreenshotDescription,
                                                                                                       SaveWindowImageAsPng,
                                                                                                       FileUtility.FileNameWithTimestamp),
                                                                                           new SupportedExtensionInformation(DataFormat.MeasurementData,
                                                                                                       DataFormats.GetDataFormat(DataFormats.Text),
                                                                                                       Strings.DataFileDescription,
                                                                                                       SaveWindowMeasurementDataAsTxt,
                                                                                                       FileUtility.FileNameWithTimestamp),
                                                                                           new SupportedExtensionInformation(DataFormat.Configuration,
                                                                                                       DataFormats.GetDataFormat(DataFormats.Serializable),
                                                                                                       Strings.ConfigurationFileDescription,
                                                                                                       SaveConfiguration,
                                                                                                       SameNameFormat),
                                                                                           new SupportedExtensionInformation(DataFormat.Reference,
                                                                                                       DataFormats.GetDataFormat(DataFormats.Serializable),
                                                                                                       Strings.ReferenceFileDescription,
                                                                                                       null,
                                                                                                       FileUtility.FileNameWithTimestamp)
                                                                                       };

            /// <summary>
            /// Placeholder {1} is the extension and appears twice: once in the visible label and
            /// once as the wildcard pattern.
            /// </summary>
            private static string filterFormatString = "{0} (*{1})|*{1}";
        }

        /// <summary>
        /// Returns a lazy filter over the table, so it is re-evaluated on each enumeration.
        /// </summary>
        private static IEnumerable<SupportedExtensionInformation> GetExtensionInfoItemsForDataFormat(DataFormat dataFormat)
        {
            return
                SupportedExtensionInformation.SupportedExtensionInformationList
                                             .Where(info => info.DataFormat == dataFormat);
        }

        /// <summary>
        /// Setting Cancel keeps the save dialog open, so the user must choose a name whose
        /// extension fits the format stored in Tag.
        /// </summary>
        private static void OnSaveFile(object sender, CancelEventArgs e)
        {
            SaveFileDialog dialog = (SaveFileDialog) sender;
            string path = dialog.FileName;
            DataFormat format = (DataFormat) dialog.Tag;
            string extension = System.IO.Path.GetExtension(path);
            bool extensionIsConsistent = ValidateExtensionForFormat(extension, format);
            if (!extensionIsConsistent)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// The comparison is an ordinal, case-sensitive string match against every extension
        /// registered for the format.
        /// </summary>
        private static bool ValidateExtensionForFormat(string extension, DataFormat format)
        {
            IEnumerable<SupportedExtensionInformation> infoItems = GetExtensionInfoItemsForDataFormat(format);
            return infoItems.Select(info => info.Extension).Contains(extension);
        }

        private static SupportedExtensionInformation GetExtensionInfoForExtension(string extension)
        {
            return
                SupportedExtensionInformation.SupportedExtensionInformationList.Single(info => info.Extension == extension);
        }

        /// <summary>
        /// Only the URI is used here. The window and format parameters exist so that the method
        /// fits the SaveHandler delegate.
        /// </summary>
        private static void SaveWindowImageAsPng(WindowController controller, Window windowToSave, Uri fileUri, DataFormat dataFormat)
        {
            controller.SaveScreenshotToUri(fileUri);
        }

        /// <summary>
        /// Passes the format on so that the controller exports the data of visible instruments in
        /// that format.
        /// </summary>
        private static void SaveWindowMeasurementDataAsTxt(WindowController controller, Window windowToSave, Uri fileUri, DataFormat dataFormat)
        {
            controller.ExportDataFromVisibleInstrumentsWithFormatToUri(dataFormat, fileUri);
        }

        /// <summary>
        /// Writes the device configuration to the URI. The window and format are unused and are
        /// kept only to fit SaveHandler.
        /// </summary>
        private static void SaveConfiguration(WindowController controller, Window windowToSave, Uri fileUri, DataFormat dataFormat)
        {
            controller.SaveDeviceConfigurationToUri(fileUri);
        }

        /// <summary>
        /// Counterpart of SaveConfiguration, reached through HandleImportCommand rather than the
        /// table.
        /// </summary>
        private static void LoadConfiguration(WindowController controller, Uri fileUri)
        {
            controller.LoadDeviceConfigurationFromUri(fileUri);
        }

        private static void AddConfigurationToStream(MemoryStream stream)
        {
            stream.Flush();
        }

        private static void SaveStreamToUri(MemoryStream stream, string uri)
        {
            FileStream configFileStream = new FileStream(uri, FileMode.Create);
            stream.WriteTo(configFileStream);
            configFileStream.Close();
        }
    }
}
