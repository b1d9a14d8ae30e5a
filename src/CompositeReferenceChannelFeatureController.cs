/*
 * Builds and wires the settings UI for a group of analog reference channels. The outer controller
 * creates one inner controller per reference channel and registers it with a visibility helper
 * tied to the references stack panel and enable toggle. It then binds the list of per-channel
 * top-level settings objects to the view's items control. Each inner controller maps model
 * attributes to actions that refresh its own settings view, and maps view events back to model
 * updates, mostly through Instrument.UpdateHardwareWithAction. A nested helper draws waveform
 * thumbnails onto canvases, as a polyline or as vertical min/max bars depending on the sample
 * stride. A source-information type backs the source combo box, and each entry carries the action
 * that Capture runs.
 */
using NationalInstruments.Controls;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using NationalInstruments.SoftFrontPanel.Resources;
using DataFormat = NationalInstruments.SoftFrontPanel.Model.DataFormat;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// Composite that owns one child controller per reference channel and hands its visibility
    /// helper to the base class through TopLevelChannelSettingsVisibilityHelper.
    /// </summary>
    internal sealed class CompositeReferenceChannelFeatureController : CompositeMiscellaneousChannelsFeatureController
    {
        /// <summary>
        /// Created once in the constructor and filled with every channel's top-level and advanced
        /// settings information, so showing or hiding channels follows the references panel and its
        /// enable toggle.
        /// </summary>
        private ChannelSettingsDependencyPropertyVisibilityHelper channelSettingsVisibilityHelper;

        /// <summary>
        /// Children are built in the enumeration order of channels, and the item source is assigned
        /// only after the loop. An empty channels sequence leaves both lists empty, and the items
        /// control then gets an empty source.
        /// </summary>
        internal CompositeReferenceChannelFeatureController(InstrumentController<IMsoInstrument> controller, MsoInstrumentView msoInstrumentView, IEnumerable<IMsoAnalogReferenceChannel> channels, MiscellaneousChannelsView channelsView, IFileImportExportHelper fileImportExportHelper)
        {
            var controllers = new List<MiscellaneousChannelFeatureController>();
            var topLevelControls = new List<DependencyObject>();

            channelSettingsVisibilityHelper = new ChannelSettingsDependencyPropertyVisibilityHelper(
                channelsView.ReferencesStackPanel, 
                channelsView.EnableReferencesToggleButton,
                controller.Instrument);

            // Both lists are filled in the same pass, so the controller and the top-level settings
            // object at a given index belong to the same channel.
            foreach (var channel in channels)
            {
                var featureController = new ReferenceChannelFeatureController(controller, msoInstrumentView, channel, channelsView, fileImportExportHelper);
                // Registers the channel together with the IsVisible dependency property of its
                // top-level settings object, which is the property the helper sets to show or hide
                // that channel's entry.
                channelSettingsVisibilityHelper.AddChannelAndSettingsInformation(channel, featureController.SettingsInformation, ReferenceChannelFeatureController.ChannelVisibleDependencyProperty, featureController.AdvancedSettingsInformation);
                controllers.Add(featureController);
                topLevelControls.Add(featureController.SettingsInformation);
                // The child is added to this composite as well as to the local list that is
                // exposed through MiscellaneousChannelFeatureControllers.
                this.Add(featureController);
            }

            this.MiscellaneousChannelFeatureControllers = controllers;
            // The items control receives TopLevelSettingsInformation objects, whose dependency
            // properties (name, volts per division string, visibility and colour key) are what its
            // items can bind to.
            channelsView.ReferenceChannelsItemsControl.ItemsSource = topLevelControls;
        }

        internal override ChannelSettingsVisibilityHelper TopLevelChannelSettingsVisibilityHelper
        {
            get { return channelSettingsVisibilityHelper; }
        }

        /// <summary>
        /// Assigned once at the end of the constructor, in the same order as the channels that were
        /// passed in.
        /// </summary>
        internal IEnumerable<MiscellaneousChannelFeatureController> MiscellaneousChannelFeatureControllers { get; private set; }

        /// <summary>
        /// Controller for a single reference channel: it owns its settings view, the list of
        /// capture sources and the handlers for Clear, Save, Load, Capture, offset, scale and name
        /// edits.
        /// </summary>
        private sealed class ReferenceChannelFeatureController : MiscellaneousChannelFeatureController
        {
            private const int NoSelectionIndex = -1;

            /// <summary>
            /// Each controller creates its own settings view, so views are never shared between
            /// reference channels.
            /// </summary>
            private readonly ReferenceChannelSettingsView analogReferenceChannelSettingsView = new ReferenceChannelSettingsView();
            private readonly ReferenceChannelSettingsHelper settingsHelper;
            private readonly IFileImportExportHelper fileImportExportHelper;
            private readonly IEnumerable<ReferenceSourceInformation> referenceSourceItems;
            /// <summary>
            /// Last seen sample count per source channel, keyed by the channel object. The Samples
            /// action compares against it to detect a channel going from empty to non-empty or the
            /// reverse.
            /// </summary>
            private readonly IDictionary<IChannel, int> sampleCountForChannel = new Dictionary<IChannel, int>();

            /// <summary>
            /// Fallback text shown in the metadata boxes (source, sample rate, sample mode,
            /// timestamp) when their attributes are unavailable.
            /// </summary>
            private readonly string valueForUnavailableMetadata = Strings.NullValueStringForCursorsAndMeasurements;
            
            /// <summary>
            /// The helper must be created before the source list because SettingsInformation and
            /// AdvancedSettingsInformation read from it. The source list is built once here and is
            /// only filtered afterwards.
            /// </summary>
            internal ReferenceChannelFeatureController(InstrumentController<IMsoInstrument> controller, MsoInstrumentView msoInstrumentView, IMsoAnalogReferenceChannel channel, MiscellaneousChannelsView channelsView, IFileImportExportHelper fileImportExportHelper)
                : base(controller)
            {
                Channel = channel;
                View = msoInstrumentView;

                // Both brushes come from the instrument view's resources by key. The preview brush
                // is used for the small tooltip thumbnail and the main brush for the larger
                // thumbnail in the settings view.
                var previewPlotBrush = (Brush)msoInstrumentView.Resources["ReferenceChannelPreviewPlotBrush"];
                var mainPlotBrush = (Brush)msoInstrumentView.Resources["ReferenceChannelMainThumbnailPlotBrush"];
                settingsHelper = new ReferenceChannelSettingsHelper(Channel, controller.Instrument.Scope.AnalogReferenceChannels, channelsView, analogReferenceChannelSettingsView, previewPlotBrush, mainPlotBrush);

                this.fileImportExportHelper = fileImportExportHelper;

                // The placeholder entry has no Channel, so it is always listed. Its null action
                // keeps Capture disabled while it is selected.
                var sourceItems = new List<ReferenceSourceInformation>
                {
                    new ReferenceSourceInformation(Strings.Select, null)
                };

                // One entry per candidate source, in the order of PossibleSourceChannels. Each
                // entry's action calls OnChannelSourceSelected with its own channel.
                sourceItems.AddRange(PossibleSourceChannels.Select(sourceChannel =>
                    ReferenceSourceInformation.FromSourceChannel(sourceChannel,
                        OnChannelSourceSelected)));

                referenceSourceItems = sourceItems;
            }

            /// <summary>
            /// Static accessor for the IsVisible property of TopLevelSettingsInformation. The outer
            /// constructor passes it to the visibility helper.
            /// </summary>
            internal static DependencyProperty ChannelVisibleDependencyProperty
            {
                get { return ReferenceChannelFeatureController.TopLevelSettingsInformation.IsVisibleProperty; }
            }
            
            internal IMsoAnalogReferenceChannel Channel { get; private set; }
            internal MsoInstrumentView View { get; private set; }
            internal DependencyObject SettingsInformation
            {
                get { return settingsHelper.TopLevelSettingsInformation; }
            }

            internal override AdvancedChannelSettingsInformation AdvancedSettingsInformation
            {
                get { return settingsHelper.AdvancedSettingsInformation; }
            }

            /// <summary>
            /// True when the reference channel holds at least one sample. It drives whether the
            /// Clear and Save buttons are shown.
            /// </summary>
            private bool ReferenceChannelHasData
            {
                get { return ChannelHasData(Channel); }
            }

            private IEnumerable<IMsoAnalogChannel> PossibleSourceChannels
            {
                // Candidate capture sources are the scope's analog channels followed by its analog
                // math channels. The property is re-evaluated on each read.
                get { return Instrument.Scope.AnalogChannels.ConcatIfNotNull(Instrument.Scope.AnalogMathChannels); }
            }

            public override void InitializeComponentsInternal()
            {
            }

            public override ReadOnlyCollection<Control> CollectAdvancedSettingsMenuItems()
            {
                return null;
            }

            /// <summary>
            /// Main lists hold the helper's thumbnail and top-level actions plus a handler that
            /// runs whenever the settings view's visibility changes.
            /// </summary>
            protected override void CollectMainAttributesAndEventsLists(out AttributeActionList attributeActionList, out EventCommandList eventCommandList)
            {
                attributeActionList = new AttributeActionList();
                eventCommandList = new EventCommandList(false);
                settingsHelper.AddMainAttributeActionsAndEventCommands(attributeActionList, eventCommandList);
                eventCommandList.Add(RegisterEventCommand.CreateIsVisibleChangedEventCommand(analogReferenceChannelSettingsView, OnIsVisibleChanged));
            }

            /// <summary>
            /// Settings lists tie each model attribute to a view refresh, and each view control to
            /// a model update. The helper's advanced settings actions are appended last.
            /// </summary>
            protected override void CollectSettingsAttributesAndEventsLists(out AttributeActionList attributeActionList, out EventCommandList eventCommandList)
            {
                attributeActionList = new AttributeActionList();
                eventCommandList = new EventCommandList(false);

                // Whether a source channel is enabled, and whether it holds data, decides whether
                // it appears in the source combo box, so both attributes rebuild the list.
                foreach (var channel in PossibleSourceChannels)
                {
                    attributeActionList.Add(channel.Enabled, UpdateSourceChannelOptions);
                    // Local copy so that each closure refers to its own source channel when the
                    // action runs later.
                    IMsoAnalogChannel channelForClosure = channel;
                    attributeActionList.Add(channel.Data.Samples, () =>
                    {
                        // The first notification for a channel always rebuilds the list. Later
                        // ones rebuild only on an empty/non-empty transition. For example, stored
                        // 0 and now 1000 rebuilds (added); stored 1000 and now 2000 does not;
                        // stored 1000 and now 0 rebuilds (removed); stored 0 and now 0 does not,
                        // because nothing changed.
                        if (sampleCountForChannel.ContainsKey(channelForClosure))
                        {
                            var hasAddedData = channelForClosure.Data.Samples.Length > 0 && sampleCountForChannel[channelForClosure] == 0;
                            var hasRemovedData = channelForClosure.Data.Samples.Length == 0;
                            var dataIsChanging = sampleCountForChannel[channelForClosure] != channelForClosure.Data.Samples.Length;
                            if (dataIsChanging && (hasAddedData || hasRemovedData))
                            {
                                UpdateSourceChannelOptions();
                            }
                        }
                        else
                        {
                            UpdateSourceChannelOptions();
                        }
                        // Recorded after the comparison so the next notification is measured
                        // against this count.
                        sampleCountForChannel[channelForClosure] = channelForClosure.Data.Samples.Length;
                    });
                }

                // Capture and Load from file both require the instrument to be in GraphicalMonitor
                // mode, so both buttons are re-evaluated when the mode changes.
                attributeActionList.Add(Instrument.InstrumentMode, () =>
                {
                    UpdateCaptureButtonEnabled();
                    UpdateLoadFromFileButtonEnabled();
                });

                // Clear and Save are collapsed while the reference holds no samples.
                attributeActionList.Add(Channel.Data.Samples, () =>
                {
                    analogReferenceChannelSettingsView.Clear.Visibility = ReferenceChannelHasData ? Visibility.Visible : Visibility.Collapsed;
                    analogReferenceChannelSettingsView.SaveToFileButton.Visibility = ReferenceChannelHasData ? Visibility.Visible : Visibility.Collapsed;
                });

                // The right-hand panel follows the Enabled value. Clear and Save are enabled only
                // when the Enabled attribute is read-write, independent of its value.
                attributeActionList.Add(Channel.Enabled, () =>
                {
                    analogReferenceChannelSettingsView.RightStackPanel.IsEnabled = Channel.Enabled.CurrentValue;
                    var isChannelWritable = Channel.Enabled.Access == AttributeAccess.ReadWrite;
                    analogReferenceChannelSettingsView.Clear.IsEnabled = isChannelWritable;
                    analogReferenceChannelSettingsView.SaveToFileButton.IsEnabled = isChannelWritable;
                });

                attributeActionList.Add(Channel.VoltsPerDivision, () =>
                {
                    AttributeUtility.UpdateControlFromModel(analogReferenceChannelSettingsView.ChannelVoltsPerDivisionControl, Channel.VoltsPerDivision, false);
                });

                // The model stores the offset in divisions while the control edits volts, so the
                // value and both limits are converted. When the attribute is unavailable, the
                // control keeps its previous range and value.
                attributeActionList.Add(Channel.VerticalDivisionsOffset, () => 
                {
                    if ( Channel.VerticalDivisionsOffset.Available) 
                    {
                        double verticalVolts = Channel.ConvertDivisionsToVolts( Channel.VerticalDivisionsOffset.CurrentValue);
                        double minimumVerticalVolts = Channel.ConvertDivisionsToVolts(Channel.VerticalDivisionsOffset.Minimum);
                        double maximumVerticalVolts = Channel.ConvertDivisionsToVolts(Channel.VerticalDivisionsOffset.Maximum);

                        DigitPicker numericBox = analogReferenceChannelSettingsView.DCOffsetControl;
                        numericBox.Range = NationalInstruments.Controls.Range.Create(minimumVerticalVolts, maximumVerticalVolts);
                        numericBox.Value = verticalVolts;
                        numericBox.IsEnabled = AttributeUtility.IsAttributeDrawable(Channel.VerticalDivisionsOffset);
                    }
                });

                // The file name text is cleared when the attribute is unavailable, for example
                // after the reference was captured from a channel rather than loaded.
                attributeActionList.Add(Channel.SourceFileName, () =>
                {
                    analogReferenceChannelSettingsView.FileNameTextBlock.Text = Channel.SourceFileName.Available ? Channel.SourceFileName.CurrentValue : String.Empty;
                });

                // A source channel change rebuilds the combo list, which also refreshes the entry
                // titles from the attribute's supported name pairs.
                attributeActionList.Add(Channel.SourceChannel, () => { UpdateSourceChannelOptions(); });

                attributeActionList.Add(Channel.NameAlias, () =>
                {
                    AttributeUtility.UpdateControlFromModel(analogReferenceChannelSettingsView.ChannelName, Channel.NameAlias, null, UnavailableControlAction.DoNothing);
                });

                // Hardware indicators such as coupling, bandwidth, impedance and original volts
                // per division pass Collapse, so they disappear when unavailable. The metadata
                // boxes below pass DoNothing with the fallback text instead.
                attributeActionList.Add(Channel.Coupling, () =>
                {
                    AttributeUtility.UpdateControlFromModel(analogReferenceChannelSettingsView.CouplingTextBlock, Channel.Coupling, null, UnavailableControlAction.Collapse);
                });

                attributeActionList.Add(Channel.SourceChannelDisplayName, () =>
                {
                    AttributeUtility.UpdateControlFromModel(analogReferenceChannelSettingsView.SourceValueTextBox, Channel.SourceChannelDisplayName, valueForUnavailableMetadata, UnavailableControlAction.DoNothing);
                });

                attributeActionList.Add(Channel.ProbeAttenuation, () =>
                {
                    AttributeUtility.UpdateControlFromModel(analogReferenceChannelSettingsView.ProbeAttenuationTextBlock, Channel.ProbeAttenuation, false);
                });

                attributeActionList.Add(Channel.FilterBandwidthIndicator, () =>
                {
                    AttributeUtility.UpdateControlFromModel(analogReferenceChannelSettingsView.BandwidthFilterTextBlock, Channel.FilterBandwidthIndicator, null, UnavailableControlAction.Collapse);
                });

                attributeActionList.Add(Channel.InputImpedanceIndicator, () =>
                {
                    AttributeUtility.UpdateControlFromModel(analogReferenceChannelSettingsView.InputImpedanceTextBlock, Channel.InputImpedanceIndicator, null, UnavailableControlAction.Collapse);
                });

                attributeActionList.Add(Channel.MsoSampleRate, () =>
                {
                    AttributeUtility.UpdateControlFromModel(analogReferenceChannelSettingsView.SampleRateValueTextBox, Channel.MsoSampleRate, valueForUnavailableMetadata, UnavailableControlAction.DoNothing);
                });

                attributeActionList.Add(Channel.Data.SampleMode, () =>
                {
                    AttributeUtility.UpdateControlFromModel(analogReferenceChannelSettingsView.SampleModeValueTextBox, Channel.Data.SampleMode, valueForUnavailableMetadata, UnavailableControlAction.DoNothing);
                });

                attributeActionList.Add(Channel.DateTimeAtStorage, () =>
                {
                    AttributeUtility.UpdateControlFromModel(analogReferenceChannelSettingsView.TimestampValueTextBox, Channel.DateTimeAtStorage, valueForUnavailableMetadata, UnavailableControlAction.DoNothing);
                });

                attributeActionList.Add(Channel.OriginalVoltsPerDivision, () =>
                {
                    AttributeUtility.UpdateControlFromModel(analogReferenceChannelSettingsView.VoltsPerDivisionTextBlock, Channel.OriginalVoltsPerDivision, null, UnavailableControlAction.Collapse);
                });

                attributeActionList.Add(Channel.VerticalUnits, () =>
                {
                    AttributeUtility.UpdateControlFromModel(analogReferenceChannelSettingsView.VerticalOffsetUnitsLabel, Channel.VerticalUnits, false);
                });

                // The original offset is converted from divisions to volts and formatted with the
                // attribute's own format string plus the current units text. The box is collapsed
                // whenever the attribute is unavailable, and its text is updated only while it is
                // available.
                attributeActionList.Add(Channel.OriginalVerticalDivisionsOffset, () =>
                {
                    if (Channel.OriginalVerticalDivisionsOffset.Available)
                    {
                        double voltsOffset = Channel.ConvertDivisionsToVolts(Channel.OriginalVerticalDivisionsOffset.CurrentValue);
                        string text = voltsOffset.ToString(Channel.OriginalVerticalDivisionsOffset.FormatString) + " " + Channel.VerticalUnits.CurrentValueAsString;
                        analogReferenceChannelSettingsView.VerticalOffsetValueTextBox.Text = text;
                    }

                    analogReferenceChannelSettingsView.VerticalOffsetValueTextBox.Visibility = Channel.OriginalVerticalDivisionsOffset.Available ? Visibility.Visible : Visibility.Collapsed;
                });

                // The name alias is committed both on lost focus and on Enter, so pressing Enter
                // and then leaving the box writes it twice.
                eventCommandList.Add(RegisterEventCommand.CreateSelectionChangedEventCommand(analogReferenceChannelSettingsView.ChannelVoltsPerDivisionControl, OnVoltsPerDivisionChanged));
                eventCommandList.Add(RegisterEventCommand.CreateValueChangedEventCommand(analogReferenceChannelSettingsView.DCOffsetControl, OnVerticalOffsetChanged));
                eventCommandList.Add(RegisterEventCommand.CreateClickEventCommand(analogReferenceChannelSettingsView.Clear, OnClearButtonClicked));
                eventCommandList.Add(RegisterEventCommand.CreateClickEventCommand(analogReferenceChannelSettingsView.SaveToFileButton, OnSaveToFileButtonClicked));
                eventCommandList.Add(RegisterEventCommand.CreateClickEventCommand(analogReferenceChannelSettingsView.CaptureButton, OnCaptureButtonClicked));
                eventCommandList.Add(RegisterEventCommand.CreateSelectionChangedEventCommand(analogReferenceChannelSettingsView.SourceChannelComboBox, OnSourceSelectionChanged));
                eventCommandList.Add(RegisterEventCommand.CreateClickEventCommand(analogReferenceChannelSettingsView.LoadFromFileButton, (s, e) => OnFileSourceSelected()));
                eventCommandList.Add(RegisterEventCommand.CreateLostFocusEventCommand(analogReferenceChannelSettingsView.ChannelName, OnChannelNameAliasChanged));
                eventCommandList.Add(RegisterEventCommand.CreateEnterKeyUpEventCommand(analogReferenceChannelSettingsView.ChannelName, OnChannelNameAliasChanged));
                    
                settingsHelper.AddSettingsAttributeActionsAndEventCommands(attributeActionList, eventCommandList);
            }

            /// <summary>
            /// Static so the settings helper and the source entries can apply the same non-empty
            /// test to any analog channel.
            /// </summary>
            private static bool ChannelHasData(IMsoAnalogChannel channel)
            {
                return channel.Data.Samples.Length > 0;
            }

            /// <summary>
            /// Writes the raw text of the name box as the alias inside a hardware update, with no
            /// trimming or validation.
            /// </summary>
            private void OnChannelNameAliasChanged(object sender, EventArgs e)
            {
                Instrument.UpdateHardwareWithAction(()=> {
                    Channel.NameAlias.CurrentValue = analogReferenceChannelSettingsView.ChannelName.Text;
                }, false);
            }

            /// <summary>
            /// Each time the view's visibility changes, the two radio buttons are forced to
            /// opposite states, and Capture is re-evaluated. IsChecked is a nullable bool, so an
            /// indeterminate load button leaves the store button indeterminate too.
            /// </summary>
            private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
            {
                analogReferenceChannelSettingsView.StoreFromChannelRadioButton.IsChecked = !analogReferenceChannelSettingsView.LoadFromFileRadioButton.IsChecked;
                UpdateCaptureButtonEnabled();
            }

            /// <summary>
            /// The dialog opens in the last-used directory and suggests a name built from the
            /// reference string and the storage timestamp. Cancelling does nothing. If the
            /// instrument is errored after a file was chosen, an error is shown and nothing is
            /// saved or remembered.
            /// </summary>
            private void OnSaveToFileButtonClicked(object sender, EventArgs e)
            {
                var saveFileDialog = CommandUtility.CreateSaveFileDialog(fileImportExportHelper.MostRecentLocalDirectory, Strings.Reference, DataFormat.WdmsFile, Channel.DateTimeAtStorage.CurrentValue);
                var result = saveFileDialog.ShowDialog();
                if (result.Value)
                {
                    if (InstrumentController.InstrumentIsErrored)
                    {
                        ShowErrorDialog(Strings.ErrorExportingReferenceWaveform);
                        return;
                    }

                    fileImportExportHelper.UpdateMostRecentLocalDirectory(saveFileDialog.FileName);
                    Uri fileUri = fileImportExportHelper.UriFromPathAndLocation(saveFileDialog.FileName, StorageLocation.LocalFileSystem);
                    // Saving calls the channel directly, while loading goes through
                    // UpdateHardwareWithAction.
                    Channel.SaveToUri(fileUri);
                }
            }

            /// <summary>
            /// Mirrors the save path. The directory is remembered only when the instrument is not
            /// errored, and the load runs inside a hardware update.
            /// </summary>
            private void OnFileSourceSelected()
            {
                var openFileDialog = CommandUtility.CreateOpenFileDialog(fileImportExportHelper.MostRecentLocalDirectory, string.Empty, DataFormat.WdmsFile);
                var result = openFileDialog.ShowDialog();
                if (result.Value)
                {
                    if (InstrumentController.InstrumentIsErrored)
                    {
                        ShowErrorDialog(Strings.ErrorImportingReferenceWaveform);
                        return;
                    }

                    fileImportExportHelper.UpdateMostRecentLocalDirectory(openFileDialog.FileName);
                    Uri fileUri = fileImportExportHelper.UriFromPathAndLocation(openFileDialog.FileName, StorageLocation.LocalFileSystem);
                    Instrument.UpdateHardwareWithAction(() => Channel.LoadFromUri(fileUri), false);
                }
            }

            /// <summary>
            /// The message box is parented to the window that contains this channel's settings
            /// view.
            /// </summary>
            private void ShowErrorDialog(string error)
            {
                var parentWindow = analogReferenceChannelSettingsView.GetParentWindow();
                SkinnedMessageBox.Show(parentWindow, error, true);
            }

            /// <summary>
            /// Rebuilds the combo box from the entries that should be listed, keeps the previous
            /// selection if it survives, and falls back to the placeholder otherwise. For example,
            /// if CH2 was selected and is then disabled, it drops out of the list, the index can be
            /// -1, Math.Max moves it to 0 (the placeholder entry), and Capture becomes disabled.
            /// </summary>
            private void UpdateSourceChannelOptions()
            {
                var sourceChannelLabel = analogReferenceChannelSettingsView.SourceChannelComboBox;

                var listedSourceChannels = referenceSourceItems.Where(information => information.ShouldBeListed).ToList();

                // Enumerable.First throws when no pair matches, so every listed channel's name
                // must appear in the SourceChannel attribute's supported pairs.
                listedSourceChannels.ForEach(source => source.UpdateTitleFromChannelName(Channel.SourceChannel.SupportedEnumValuePairs));

                // Captured before ItemsSource is replaced, because replacing the source can change
                // the current selection.
                object selectedSource = sourceChannelLabel.SelectedItem;

                sourceChannelLabel.ItemsSource = listedSourceChannels;

                if (listedSourceChannels.Contains(selectedSource))
                {
                    sourceChannelLabel.SelectedItem = selectedSource;
                }

                sourceChannelLabel.SelectedIndex = Math.Max(sourceChannelLabel.SelectedIndex, 0);

                UpdateCaptureButtonEnabled();
            }

            /// <summary>
            /// Runs when Capture is pressed with a channel entry selected. The store from the
            /// chosen channel and the enabling of this reference channel happen in a single
            /// hardware update.
            /// </summary>
            private void OnChannelSourceSelected(IMsoAnalogChannel channel)
            {
                Instrument.UpdateHardwareWithAction(() =>
                {
                    Channel.StoreFromChannel(channel.AnalogChannelName, this.Instrument);
                    settingsHelper.EnableFeatureAndChannel();
                 }, false);
            }

            /// <summary>
            /// Capture needs both a real source (an entry with a non-null action, so never the
            /// placeholder) and GraphicalMonitor mode. A null selection also disables it.
            /// </summary>
            private void UpdateCaptureButtonEnabled()
            {
                ReferenceSourceInformation selectedInformation = (ReferenceSourceInformation)analogReferenceChannelSettingsView.SourceChannelComboBox.SelectedItem;
                var inReferenceMode = (Instrument.InstrumentMode.CurrentValue == MonitorMode.GraphicalMonitor);
                var sourceValid = (selectedInformation != null && selectedInformation.SelectedAction != null);
                analogReferenceChannelSettingsView.CaptureButton.IsEnabled = sourceValid && inReferenceMode;
            }

            private void UpdateLoadFromFileButtonEnabled()
            {
                analogReferenceChannelSettingsView.LoadFromFileButton.IsEnabled = (Instrument.InstrumentMode.CurrentValue == MonitorMode.GraphicalMonitor);
            }

            /// <summary>
            /// Casts the selected item without a null check, which relies on the button being
            /// enabled only while a source entry is selected. Analytics are recorded before the
            /// capture action runs.
            /// </summary>
            private void OnCaptureButtonClicked(object sender, EventArgs e)
            {
                ReferenceSourceInformation selectedInformation = (ReferenceSourceInformation)analogReferenceChannelSettingsView.SourceChannelComboBox.SelectedItem;
                if (selectedInformation.SelectedAction != null)
                {
                    SfpAnalytics.Instance.CreatedReferenceWaveform();
                    Instrument.UpdateHardwareWithAction(selectedInformation.SelectedAction, false);
                }
            }

            private void OnSourceSelectionChanged(object sender, EventArgs e)
            {
                UpdateCaptureButtonEnabled();
            }

            private void OnClearButtonClicked(object sender, RoutedEventArgs routedEventArgs)
            {
                Channel.ClearReferenceChannel();

                // Refresh here because there doesn't appear to be any notification as
                // to whether or not SourceChannel attribute is available. As a result,
                // when the user clicks Clear we need to refresh since we know that the
                // SourceChannel attribute just became unavailable.
                Instrument.Refresh();
            }

            /// <summary>
            /// The picker's selected value must be a VoltsPerDivision, and the cast happens inside
            /// the closure when the update runs.
            /// </summary>
            private void OnVoltsPerDivisionChanged(object sender, EventArgs e)
            {
                var voltsPerDivisionPicker = (ItemPicker)sender;
                Instrument.UpdateHardwareWithAction(() =>
                {
                    Channel.UpdateVoltsPerDivision((VoltsPerDivision)voltsPerDivisionPicker.SelectedValue);
                }, false, false, false);
            }

            /// <summary>
            /// The volts-to-divisions conversion happens at event time, outside the closure, so the
            /// update applies the offset that was typed.
            /// </summary>
            private void OnVerticalOffsetChanged(object sender, EventArgs e)
            {
                var numericBox = (NumericTextBox<double>)sender;
                var offsetInDivisions = Channel.ConvertVoltsToDivisions(numericBox.Value);
                
                Instrument.UpdateHardwareWithAction(() =>
                {
                    Channel.UpdateVerticalDivisionsOffset(offsetInDivisions);
                }, false, false, false);
            }

            /// <summary>
            /// Builds the advanced and top-level settings objects for one reference channel and
            /// renders its waveform thumbnails.
            /// </summary>
            private class ReferenceChannelSettingsHelper
            {
                /// <summary>
                /// Samples per plotted group for each stride. Only RenderDataAsBars reads it, and
                /// that method runs only for non-Decimation strides, so in practice the values read
                /// are 2 or 3.
                /// </summary>
                private static readonly IDictionary<SampleStride, int> IntegerForSampleStride = new Dictionary<SampleStride, int>{{SampleStride.Decimation, 1}, {SampleStride.Mean, 2}, {SampleStride.PeakDetect, 3}};
                private readonly AdvancedChannelSettingsInformation advancedSettingsInformation;
                private readonly TopLevelSettingsInformation topLevelSettingsInformation;
                private readonly MiscellaneousChannelsView channelsView;
                private readonly IMsoAnalogChannel channel;
                private readonly ReadOnlyCollection<IMsoAnalogReferenceChannel> allReferenceChannels;
                private readonly Brush tooltipThumbnailPlotBrush;
                private readonly Brush mainThumbnailPlotBrush;
                /// <summary>
                /// Placeholder in the channel's settings view that receives the larger thumbnail.
                /// </summary>
                private readonly ContentControl settingsThumbnailPlaceholder;
                
                internal ReferenceChannelSettingsHelper(IMsoAnalogChannel channel, ReadOnlyCollection<IMsoAnalogReferenceChannel> allReferenceChannels, MiscellaneousChannelsView channelsView, ReferenceChannelSettingsView settingsView, Brush tooltipThumbnailPlotBrush, Brush mainThumbnailPlotBrush)
                {
                    this.channel = channel;
                    this.allReferenceChannels = allReferenceChannels;
                    advancedSettingsInformation = new AdvancedChannelSettingsInformation(this.channel, settingsView, MiscellaneousChannelType.Reference);
                    topLevelSettingsInformation = new TopLevelSettingsInformation(this.channel, channelsView);
                    this.channelsView = channelsView;
                    this.tooltipThumbnailPlotBrush = tooltipThumbnailPlotBrush;
                    this.mainThumbnailPlotBrush = mainThumbnailPlotBrush;
                    this.settingsThumbnailPlaceholder = settingsView.WaveformThumbnailPlaceholder;
                }
                
                internal AdvancedChannelSettingsInformation AdvancedSettingsInformation
                {
                    get { return advancedSettingsInformation; }
                }

                internal TopLevelSettingsInformation TopLevelSettingsInformation
                {
                    get { return topLevelSettingsInformation; }
                }
                
                internal void EnableFeatureAndChannel()
                {
                    channel.Enabled.CurrentValue = true;
                }

                /// <summary>
                /// On every sample change, two thumbnails are drawn with the same vertical range: a
                /// 150 by 50 one for the tooltip and a 200 by 70 one for the settings view. When
                /// the reference is empty, the tooltip shows the Empty title, stays open on click
                /// and hides the checkbox. Hidden, unlike Collapsed, keeps its layout space. The
                /// settings thumbnail keeps its last content in that case.
                /// </summary>
                internal void AddMainAttributeActionsAndEventCommands(AttributeActionList attributeActions, EventCommandList eventCommandList)
                {
                    attributeActions.Add(channel.Data.Samples, () =>
                        {
                            bool channelHasData = ReferenceChannelFeatureController.ChannelHasData(channel);
                            if (channelHasData)
                            {
                                var verticalRange = MsoGraphFeatureController.VerticalAxisRangeForChannel(channel);
                                advancedSettingsInformation.CustomTooltipContent = CreateThumbnail(channel.Data, tooltipThumbnailPlotBrush, 150, 50, verticalRange);
                                settingsThumbnailPlaceholder.Content = CreateThumbnail(channel.Data, mainThumbnailPlotBrush, 200, 70, verticalRange);
                                advancedSettingsInformation.TooltipTitle = null;
                            }
                            else
                            {
                                advancedSettingsInformation.CustomTooltipContent = null;
                                advancedSettingsInformation.TooltipTitle = Strings.Empty;
                            }

                            advancedSettingsInformation.ShowTooltipEvenIfClicked = !channelHasData;
                            advancedSettingsInformation.CheckBoxVisibility = channelHasData ? Visibility.Visible : Visibility.Hidden;
                        });

                    topLevelSettingsInformation.AddAttributeActions(attributeActions);
                }

                internal void AddSettingsAttributeActionsAndEventCommands(AttributeActionList attributeActions, EventCommandList eventCommandList)
                {
                    advancedSettingsInformation.AddAttributeActions(attributeActions);
                }

                /// <summary>
                /// A flat range is widened to two units centred on the value, which prevents a
                /// division by zero. For example, min = max = 0.5 gives min -0.5 and max 1.5, and a
                /// 70-high canvas then gets yScalar 35.
                /// </summary>
                private static void GetYMaxMinScalar(out double max, out double min, out double yScalar, Range<double> verticalRange, Canvas canvas)
                {
                    max = verticalRange.Maximum;
                    min = verticalRange.Minimum;

                    var range = Math.Abs(max - min);
                    if (range == 0)
                    {
                        range = 2;
                        min = min - (range / 2);
                        max = max + (range / 2);
                    }

                    yScalar = canvas.Height / range;
                }

                /// <summary>
                /// Canvas y grows downward, so the offset is subtracted from the height. With
                /// height 70, yMin -0.5, yScalar 35 and value 0.5, the result is 70 - 35 = 35, the
                /// middle of the canvas.
                /// </summary>
                private static double ScaleYCoordinate(Canvas canvas, double value, double yMinimum, double yScalar)
                {
                    return canvas.Height - ((value - yMinimum) * yScalar);
                }

                /// <summary>
                /// Draws only the visible window from start to end inclusive. With more samples
                /// than pixels, x is the raw sample offset and a horizontal ScaleTransform squeezes
                /// it: 1000 samples on a 140-wide canvas give x 0 to 999 and scale 0.14. Otherwise
                /// x and y are stretched and truncated to integers, then rescaled: 10 samples give
                /// x step 14, last x 126 and scale 140/126.
                /// </summary>
                private static void RenderDataAsLines(Canvas canvas, IAnalogWaveform waveform, Brush brush, Range<double> verticalRange)
                {
                    var doubleArrayAttribute = waveform.Samples;
                    var startIndex = waveform.VisibleSamplesStartIndex.CurrentValue;
                    var endIndex = waveform.VisibleSamplesEndIndex.CurrentValue;
                    var currentDataLength = endIndex - startIndex + 1;

                    var line = new Polyline 
                    {
                        Stroke = brush 
                    };

                    // The collection is given the sample count as its initial capacity.
                    var points = new PointCollection((int)currentDataLength);
                    double[] rawData = doubleArrayAttribute.CurrentValue;
                    double yMax, yMin, yScalar;
                    GetYMaxMinScalar(out yMax, out yMin, out yScalar, verticalRange, canvas);

                    var dataLongerThanThumbnailWidth = currentDataLength > canvas.Width;
                    double xScalar = canvas.Width / currentDataLength;
                    if (dataLongerThanThumbnailWidth)
                    {
                        for (var dataIndex = startIndex; dataIndex <= endIndex; dataIndex++)
                        {
                            points.Add(new Point(dataIndex - startIndex, ScaleYCoordinate(canvas, rawData[dataIndex], yMin, yScalar)));
                        }
                    }
                    else
                    {
                        var dataStretch = canvas.Width / currentDataLength; // How much stretch in the data do we need to fit in the available space?
                        for (var dataIndex = startIndex; dataIndex <= endIndex; dataIndex++)
                        {
                            int amountToIncrementX = (int)(dataStretch * (dataIndex - startIndex));
                            int amountToIncrementY = (int)ScaleYCoordinate(canvas, rawData[dataIndex], yMin, yScalar);

                            points.Add(new Point(amountToIncrementX, amountToIncrementY));
                        }

                        xScalar = canvas.Width / points.Last().X;
                    }   
                    line.SnapsToDevicePixels = true;
                    // The transform scales x only, because y values are already in canvas units.
                    line.RenderTransform = new ScaleTransform(xScalar, 1);
                    line.Points = points;

                    canvas.Children.Add(line);
                }

                /// <summary>
                /// Draws one vertical bar per stride group, using the two samples just before
                /// dataIndex as the group's min and max. Bar spacing is the canvas width over the
                /// group count, with integer division of the length. For example, 200 samples,
                /// stride 2 and width 140 give 100 groups, spacing 1.4 and stroke 3.
                /// </summary>
                private static void RenderDataAsBars(Canvas canvas, IAnalogWaveform waveform, Brush brush, Range<double> verticalRange)
                {
                    int sampleStride = IntegerForSampleStride[waveform.SampleStride.CurrentValue];
                    var doubleArrayAttribute = waveform.Samples;
                    double[] rawData = doubleArrayAttribute.CurrentValue;
                    var lineWidth = canvas.Width / (doubleArrayAttribute.Length / sampleStride);
                    double lineStroke = lineWidth > 1 ? 3 : 1; // Make the lines thicker when they're wide enough to support it.

                    double yMax, yMin, yScalar;
                    GetYMaxMinScalar(out yMax, out yMin, out yScalar, verticalRange, canvas);

                    double bottomOfPreviousLine = double.MinValue;
                    double topOfPreviousLine = double.MaxValue;

                    // With stride 2 and length 6, dataIndex takes the values 2 and 4. This draws
                    // samples (0,1) at x = spacing and (2,3) at x = 2 × spacing.
                    for (var dataIndex = sampleStride; dataIndex < doubleArrayAttribute.Length; dataIndex += sampleStride)
                    {
                        double min = rawData[dataIndex - 2];
                        double max = rawData[dataIndex - 1];
                        Line aLine = new Line 
                        {
                            SnapsToDevicePixels = true,
                            Stroke = brush,
                            StrokeThickness = lineStroke,
                            X1 = lineWidth * (dataIndex / sampleStride),
                            X2 = lineWidth * (dataIndex / sampleStride),
                            Y1 = ScaleYCoordinate(canvas, min, yMin, yScalar), // For lines, we want to scale the min and max appropriately.
                            Y2 = ScaleYCoordinate(canvas, max, yMin, yScalar)
                        };

                        // Stretches each bar to reach the previous bar's span so neighbouring bars
                        // join. For example, a previous bar with Y1 40 and Y2 30, followed by a
                        // raw bar with Y1 20 and Y2 10, becomes Y1 30 and Y2 10. The first bar is
                        // unchanged because of the MinValue and MaxValue seeds.
                        aLine.Y1 = Math.Max(bottomOfPreviousLine, aLine.Y1);
                        aLine.Y2 = Math.Min(topOfPreviousLine, aLine.Y2);
                        // For example, Y1 25 and Y2 25 become Y1 26.
                        if (aLine.Y1 - aLine.Y2 < 1) // Makes sure we have at least some height, in case bottomOfPreviousLine intersects the new line.
                        {
                            aLine.Y1 = aLine.Y2 + 1; 
                        }
                       
                        topOfPreviousLine = aLine.Y1;
                        bottomOfPreviousLine = aLine.Y2;
                                               
                        canvas.Children.Add(aLine);
                    }
                }

                /// <summary>
                /// The plot canvas is the requested width minus 5-pixel margins on each side, so
                /// width 200 gives a 190-wide canvas, and it clips anything drawn outside.
                /// Decimated data is drawn as a line and every other stride as bars.
                /// </summary>
                private static FrameworkElement CreateThumbnail(IAnalogWaveform waveform, Brush plotBrush, int width, int height, Range<double> verticalRange)
                {
                    int innerCanvasWidth = width - 5 - 5;
                    int innerCanvasHeight = height;
                    Canvas canvasForPlot = new Canvas
                    {
                        Width = innerCanvasWidth,
                        Height = innerCanvasHeight,
                        Margin = new Thickness(5, 0, 5, 0),
                        ClipToBounds = true
                    };
                    var contentControlForThumbnail = new ContentControl
                        {
                            Content = canvasForPlot,
                            Height = height,
                            Width = width,
                        };

                    if (waveform.SampleStride.CurrentValue != SampleStride.Decimation)
                    {
                        RenderDataAsBars(canvasForPlot, waveform, plotBrush, verticalRange);
                    }
                    else
                    {
                        RenderDataAsLines(canvasForPlot, waveform, plotBrush, verticalRange);
                    }

                    return contentControlForThumbnail;
                }
            }

            /// <summary>
            /// One entry in the source combo box. The title is a dependency property so the box can
            /// display it, and Channel stays null for the placeholder entry.
            /// </summary>
            private class ReferenceSourceInformation : DependencyObject
            {
                public static readonly DependencyProperty SourceTitleProperty =
                    DependencyProperty.Register("SourceTitle", typeof(string),
                    typeof(ReferenceChannelFeatureController.ReferenceSourceInformation),
                    new PropertyMetadata(string.Empty));

                internal ReferenceSourceInformation(string title, Action selectedAction)
                {
                    SelectedAction = selectedAction;
                    SetValue(SourceTitleProperty, title);
                }

                internal Action SelectedAction { get; private set; }

                internal IMsoAnalogChannel Channel { get; private set; }

                /// <summary>
                /// The placeholder is always listed. A channel entry is listed only while its
                /// channel is enabled and holds at least one sample.
                /// </summary>
                internal bool ShouldBeListed
                {
                    get
                    {
                        if (Channel == null)
                        {
                            return true;
                        }
                        return Channel.Enabled.CurrentValue && ChannelHasData(Channel);
                    }
                }

                /// <summary>
                /// Binds the channel into the entry's action. The title stays empty until
                /// UpdateTitleFromChannelName sets it.
                /// </summary>
                internal static ReferenceSourceInformation FromSourceChannel(
                    IMsoAnalogChannel channel,
                    Action<IMsoAnalogChannel> channelSelectedHandler)
                {
                    var action = new Action(() => channelSelectedHandler(channel));
                    return new ReferenceSourceInformation(string.Empty, action)
                    {
                        Channel = channel
                    };
                }

                /// <summary>
                /// The placeholder has no channel, so it keeps the title it was built with.
                /// </summary>
                internal void UpdateTitleFromChannelName(
                    IEnumerable<KeyValuePair<AnalogChannelName, String>> channelNameMappings)
                {
                    if(Channel != null)
                    {
                        var title = channelNameMappings.First(kvp => kvp.Key == Channel.AnalogChannelName).Value;
                        SetValue(SourceTitleProperty, title);
                    }
                }
            }

            /// <summary>
            /// Bindable per-channel summary for the references list: name alias, volts per division
            /// text, visibility flag and colour key.
            /// </summary>
            private class TopLevelSettingsInformation : DependencyObject 
            {
                public static readonly DependencyProperty ChannelNameProperty = DependencyProperty.Register("ChannelName", typeof(string), typeof(ReferenceChannelFeatureController.TopLevelSettingsInformation), new PropertyMetadata(string.Empty));
                public static readonly DependencyProperty VoltsPerDivisionStringProperty = DependencyProperty.Register("VoltsPerDivisionString", typeof(string), typeof(ReferenceChannelFeatureController.TopLevelSettingsInformation), new PropertyMetadata(string.Empty));
                public static readonly DependencyProperty IsVisibleProperty = DependencyProperty.Register("IsVisible", typeof(bool), typeof(ReferenceChannelFeatureController.TopLevelSettingsInformation), new PropertyMetadata(false));
                public static readonly DependencyProperty ChannelColorKeyProperty = DependencyProperty.Register("ChannelColorKey", typeof(string), typeof(ReferenceChannelFeatureController.TopLevelSettingsInformation), new PropertyMetadata(string.Empty));

                private readonly IMsoAnalogChannel channel;
                private readonly MiscellaneousChannelsView channelsView;

                internal TopLevelSettingsInformation(IMsoAnalogChannel channel, MiscellaneousChannelsView channelsView)
                {
                    this.channel = channel;
                    this.channelsView = channelsView;
                    // The colour key is read once by channel name. The dictionary indexer throws
                    // if the name has no entry.
                    SetValue(ChannelColorKeyProperty, MsoInstrumentView.ChannelColorKeyForAnalogChannelName[channel.AnalogChannelName]);
                }

                internal bool IsVisible
                {
                    get { return (bool)GetValue(IsVisibleProperty); }
                    set { SetValue(IsVisibleProperty, value); }
                }

                /// <summary>
                /// The volts per division text changes only while the attribute is available, so
                /// the last shown value remains after it becomes unavailable.
                /// </summary>
                internal void AddAttributeActions(AttributeActionList attributeActionList)
                {
                    attributeActionList.Add(channel.NameAlias, () => { SetValue(ChannelNameProperty, channel.NameAlias.CurrentValue); });
                    attributeActionList.Add(channel.VoltsPerDivision, () => 
                    {
                        if (channel.VoltsPerDivision.Available)
                        {
                            SetValue(VoltsPerDivisionStringProperty, channel.VoltsPerDivision.CurrentValueAsString);
                        }
                    });
                }
            }
        }
    }
}
