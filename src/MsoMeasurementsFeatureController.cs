/*
 * Keeps the oscilloscope measurement panels in step with the instrument model: a strip of favorite
 * measurements on the main view, and a settings view that lists channel sections and the
 * measurements of the selected section. When the main lists are collected, the controller
 * subscribes to each measurement's Favorite attribute and to channel Enabled and NameAlias
 * attributes, and those callbacks add or remove favorites and sections. When the settings lists
 * are collected, it rebuilds the sections, selects the first one, and fills the active measurement
 * list. Whenever the section selection or membership changes, RefreshMeasurementSection swaps the
 * settings subscriptions as a group. Favorite toggling from commands only changes the model's
 * Favorite value; the subscribed callback then updates the favorites collection.
 */
namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Input;
    using NationalInstruments.SoftFrontPanel.Controls;
    using NationalInstruments.SoftFrontPanel.Model;
    using NationalInstruments.SoftFrontPanel.Resources;

    /// <summary>
    /// Represents the measurements feature controller.
    /// </summary>
    internal sealed class MsoMeasurementsFeatureController : FeatureController<IMsoInstrument>
    {
        /// <summary>
        /// Target for the settings view, title and analytics name; its advanced-settings open and
        /// close events also decide when the settings subscriptions are added and removed.
        /// </summary>
        private readonly SettingsAreaControl settingsAreaControl;

        /// <summary>
        /// Created with the controller, so the view exists before InitializeComponentsInternal
        /// binds its resources.
        /// </summary>
        private MsoMeasurementsSettingsView measurementSettingsView = new MsoMeasurementsSettingsView();

        /// <summary>
        /// Measurements of the section selected in MeasurementSectionListBox;
        /// InitializeMeasurementsItemsControl clears and refills it whenever the selection is
        /// refreshed.
        /// </summary>
        private ObservableCollection<ObservableMsoMeasurement> activeMeasurements = new ObservableCollection<ObservableMsoMeasurement>();

        /// <summary>
        /// Bound to FavoriteMeasurementsItemsControl; items are added and removed only through
        /// AddFavoriteMeasurement and RemoveFavoriteMeasurement, driven by each measurement's
        /// Favorite attribute.
        /// </summary>
        private ObservableCollection<ObservableMsoMeasurement> favoriteMeasurements = new ObservableCollection<ObservableMsoMeasurement>();

        /// <summary>
        /// Source of the settings view's section list, filled in the order analog, math, FFT,
        /// reference, then digital; sections added later by AddOrRemoveChannel go to the end.
        /// </summary>
        private ObservableCollection<ObservableMsoMeasurementSection> measurementSections = new ObservableCollection<ObservableMsoMeasurementSection>();

        // Keep track of the ObservableMsoMeasurementSection explicitly so that we don't need to lookup the channel through its name
        private Dictionary<IMsoAnalogChannel, ObservableMsoMeasurementSection> analogMeasurementSections = new Dictionary<IMsoAnalogChannel, ObservableMsoMeasurementSection>();

        // Keep track of the ObservableMsoMeasurementSection explicitly so that we don't need to lookup the channel through its name
        private Dictionary<IMsoDigitalChannel, ObservableMsoMeasurementSection> digitalMeasurementSections = new Dictionary<IMsoDigitalChannel, ObservableMsoMeasurementSection>();

        /// <summary>
        /// Initializes a new instance of the <see cref="MsoMeasurementsFeatureController" /> class.
        /// </summary>
        /// <param name="controller">The mso instrument controller.</param>
        /// <param name="view">The mso instrument view.</param>
        /// <param name="settingsAreaControl">The settings area control.</param>
        internal MsoMeasurementsFeatureController(InstrumentController<IMsoInstrument> controller, MsoInstrumentView view, SettingsAreaControl settingsAreaControl)
            : base(controller)
        {
            // Only the view and settings area are stored here; no bindings or subscriptions are
            // made until the initialize and collect overrides run.
            this.View = view;

            // Since we want to register settings commands to the measurements settings area control,
            // we need to save this reference.
            this.settingsAreaControl = settingsAreaControl;
        }

        /// <summary>
        /// Gets the MSO instrument view.
        /// </summary>
        public MsoInstrumentView View
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns no advanced settings menu items for measurements.
        /// </summary>
        /// <returns>Always null.</returns>
        public override ReadOnlyCollection<Control> CollectAdvancedSettingsMenuItems()
        {
            return null;
        }

        /// <inheritdocs cref="FeatureController{T}.InitializeComponentsInternal()"/>
        public override void InitializeComponentsInternal()
        {
            // Points the shared settings area at the measurements settings view, so the view's
            // content, title and analytics name all come from this controller.
            this.settingsAreaControl.CloseOnEnterMonitorMode = true;
            this.settingsAreaControl.SettingsView = this.measurementSettingsView;
            this.settingsAreaControl.SettingsTitle = Strings.Measurements;
            this.settingsAreaControl.NameForAnalytics = "Scope Measurement Settings";
            // The controller's collections are the only data sources for these controls, so later
            // changes to them show up through the collection change notifications.
            this.View.FavoriteMeasurementsItemsControl.ItemsSource = this.favoriteMeasurements;
            // The view's resources must contain these keys holding CollectionViewSource objects,
            // because the cast results are used without a null check.
            CollectionViewSource collectionViewSource = this.measurementSettingsView.Resources["collectionViewSource"] as CollectionViewSource;
            collectionViewSource.Source = this.measurementSections;
            CollectionViewSource measurementsCollectionViewSource = this.measurementSettingsView.Resources["measurementsCollectionViewSource"] as CollectionViewSource;
            measurementsCollectionViewSource.Source = this.activeMeasurements;
        }

        /// <inheritdocs cref="FeatureController{T}.CollectMainAttributesAndEventsLists(out AttributeActionList, out EventCommandList)"/>
        protected override void CollectMainAttributesAndEventsLists(out AttributeActionList attributeActionList, out EventCommandList eventCommandList)
        {
            attributeActionList = new AttributeActionList();
            eventCommandList = new EventCommandList(false);

            // Hook up the AdvancedSettingsOpened and AdvancedSettingsClosed events
            eventCommandList.Add(RegisterEventCommand.CreateAdvancedSettingsOpenedCommand(this.settingsAreaControl, this.OnAdvancedSettingsOpened));
            eventCommandList.Add(RegisterEventCommand.CreateAdvancedSettingsClosedCommand(this.settingsAreaControl, this.OnAdvancedSettingsClosed));
            // Each layout pass of the grid recomputes whether the favorite measurements are
            // clipped.
            eventCommandList.Add(RegisterEventCommand.CreateLayoutUpdatedEventCommand(this.View.MeasurementsCursorsGrid, this.OnMeasurementsCursorsGridLayoutUpdated));

            // Bound on the settings view, where a measurement's button toggles its favorite state
            // rather than only adding it.
            this.measurementSettingsView.CommandBindings.
                Add(new CommandBinding(MsoCommands.AddMsoMeasurement, this.OnChooseMeasurementExecuted, MsoCommands.CommandCanAlwaysExecute));

            // Bound on the main view so removal can be triggered from a favorite shown there.
            this.View.CommandBindings.
                Add(new CommandBinding(MsoCommands.RemoveMsoMeasurement, this.OnRemoveMeasurementExecuted, MsoCommands.CommandCanAlwaysExecute));

            // Subscribes every measurement's Favorite attribute and the analog channels' Enabled
            // and NameAlias attributes for the lifetime of the main lists.
            this.CollectMeasurementMainAttributeActions(attributeActionList);

            // FavoriteMeasurementsItemsControl will update the selected item to the newly added measurement
            eventCommandList.Add(RegisterEventCommand.CreateSelectionChangedEventCommand(this.View.FavoriteMeasurementsItemsControl, this.OnFavoriteMeasurementsSelectionChanged));
        }

        /// <inheritdocs cref="FeatureController{T}.CollectSettingsAttributesAndEventsLists(out AttributeActionList, out EventCommandList)"/>
        protected override void CollectSettingsAttributesAndEventsLists(out AttributeActionList attributeActionList, out EventCommandList eventCommandList)
        {
            attributeActionList = new AttributeActionList();
            eventCommandList = new EventCommandList(false);
            // Both out lists are already assigned, so an early return still hands back empty
            // lists.
            if (this.measurementSettingsView == null)
            {
                return;
            }

            // Order matters: sections must exist before index 0 can be selected, and
            // InitializeMeasurementsItemsControl reads that selection to fill activeMeasurements.
            this.InitializeChannelList();
            this.measurementSettingsView.MeasurementSectionListBox.SelectedIndex = 0;
            this.InitializeMeasurementsItemsControl();

            eventCommandList.Add(RegisterEventCommand.CreateClickEventCommand(this.measurementSettingsView.ClearAllMeasurementsButton, this.OnClearAllMeasurementsButtonClick));
            eventCommandList.Add(RegisterEventCommand.CreateSelectionChangedEventCommand(this.measurementSettingsView.MeasurementSectionListBox, this.OnMeasurementSectionChanged));
            // Actions go into the base SettingsAttributeActionList, which is then nested in the
            // returned list; RefreshMeasurementSection later clears and refills this same
            // instance.
            this.CollectMeasurementSettingsAttributeActions(this.SettingsAttributeActionList);
            attributeActionList.Add(this.SettingsAttributeActionList);
        }

        private void InitializeChannelList()
        {
            // Active measurements belong to the old selection, so they are cleared together with
            // the sections they came from.
            this.activeMeasurements.Clear();
            this.measurementSections.Clear();
            this.InitializeAllMeasurementSections();
        }

        private void OnAdvancedSettingsOpened(object sender, EventArgs e)
        {
            SfpAnalytics.Instance.ViewedWindow(this.settingsAreaControl.NameForAnalytics);
            SfpAnalytics.Instance.UsedMeasurements();

            // Latch the settings attributes to responsively update the corresponding view controls when their values are changed.
            this.NotifyAddSettingsHandlers(this);
        }

        /// <summary>
        /// Removes the settings subscriptions that OnAdvancedSettingsOpened added, so settings-only
        /// actions stop while the settings area is closed.
        /// </summary>
        private void OnAdvancedSettingsClosed(object sender, EventArgs e)
        {
            this.NotifyRemoveSettingsHandlers(this);
        }

        private void OnMeasurementsCursorsGridLayoutUpdated(object sender, EventArgs eventArgs)
        {
            // The favorites are laid out in a WrapPanel inside the items control; with no panel
            // yet there is nothing to measure and the alert is left unchanged.
            List<WrapPanel> wrapPanels = this.View.FavoriteMeasurementsItemsControl.FindAllChildrenOfType<WrapPanel>();

            if (wrapPanels != null && wrapPanels.Count > 0)
            {
                double maxMeasurementWidth = 0;
                WrapPanel wrapPanel = wrapPanels.First();

                // If there are fewer than 3 measurements in the control, none are clipped because WrapPanel decreases the width of measurements to fit
                // the width of the WrapPanel, rather than decreasing width of a single measurement to fit the width of ItemsControl
                // In this case, we need to determine the width of the widest measurement and compare it with the WrapPanel's apparent width
                if (wrapPanel.Children.Count < 3)
                {
                    List<FrameworkElement> measurementChildren;
                    // Takes the first FrameworkElement found in each item as its width; for
                    // example, widths 120 and 200 give a maximum of 200.
                    foreach (DependencyObject measurement in wrapPanel.Children)
                    {
                        measurementChildren = measurement.FindAllChildrenOfType<FrameworkElement>();
                        if (measurementChildren != null)
                        {
                            maxMeasurementWidth = System.Math.Max(measurementChildren.First().ActualWidth, maxMeasurementWidth);
                        }
                    }
                }
                else
                {
                    // With three or more items the panel itself grows past the control when items
                    // do not fit, so its width is the value to compare.
                    maxMeasurementWidth = wrapPanel.ActualWidth;
                }

                // Continuing the example, a control width of 180 is less than 200, so the clipping
                // alert is shown; at 200 or more it is collapsed.
                this.View.MeasurementsClippingAlert.Visibility = maxMeasurementWidth > this.View.FavoriteMeasurementsItemsControl.ActualWidth
                                                                ? Visibility.Visible
                                                                : Visibility.Collapsed;
            }
        }

        private void OnChooseMeasurementExecuted(object sender, ExecutedRoutedEventArgs executedRoutedEventArgs)
        {
            // The command parameter must be an ObservableMsoMeasurement; the direct cast throws
            // InvalidCastException for anything else.
            ObservableMsoMeasurement observableMeasurement = (ObservableMsoMeasurement)executedRoutedEventArgs.Parameter;

            // The Favorite property will get updated to the opposite value as FavoriteMeasurements and that toggles the button's brush
            IMsoMeasurement measurement = observableMeasurement.GetModelObject();
            // Only the model value is flipped here, for example false to true; the Favorite action
            // registered in CollectMeasurementMainAttributeActions then calls
            // AddOrRemoveFavoriteMeasurement to change the favorites list.
            measurement.UpdateIsFavorite(!measurement.Favorite.CurrentValue);

            // Refresh here to make sure the content of the ComboBox is updated.
            this.Instrument.Refresh();
        }

        private void OnRemoveMeasurementExecuted(object sender, ExecutedRoutedEventArgs executedRoutedEventArgs)
        {
            // Same parameter rule as OnChooseMeasurementExecuted.
            ObservableMsoMeasurement observableMeasurement = (ObservableMsoMeasurement)executedRoutedEventArgs.Parameter;

            // Hide measurement level indicators (if enabled), set favorite property to false
            observableMeasurement.GetModelObject().UpdateIsFavorite(false);
            // Indicators are turned off directly because a measurement leaving the favorites may
            // be the selected one whose indicators are showing.
            observableMeasurement.MeasurementIndicators.UpdateShowIndicators(false);

            // Refresh here to make sure the content of the ComboBox is updated.
            this.Instrument.Refresh();
        }

        private void OnClearAllMeasurementsButtonClick(object sender, RoutedEventArgs e)
        {
            // Each measurement's Favorite is set to false; removal from favoriteMeasurements
            // happens in RemoveFavoriteMeasurement through the Favorite attribute action.
            foreach (ObservableMsoMeasurement observableMeasurement in this.favoriteMeasurements)
            {
                IMsoMeasurement measurement = observableMeasurement.GetModelObject();
                measurement.UpdateIsFavorite(false);
            }

            // Refresh here to make sure the content of the ComboBox is updated.
            this.Instrument.Refresh();
        }

        // Need to handle the SelectionChanged event because the ItemsControl will not update SelectedItem for us when an IsFavorite measurment is deleted
        private void OnFavoriteMeasurementsSelectionChanged(object sender, SelectionChangedEventArgs selectionChangedEventArgs)
        {
            // Every measurement leaving the selection has its level indicators hidden, so at most
            // the newly selected one shows them.
            foreach (ObservableMsoMeasurement removedObservableMeasurement in selectionChangedEventArgs.RemovedItems)
            {
                removedObservableMeasurement.GetModelObject().MeasurementIndicators.UpdateShowIndicators(false);
            }

            // Only the first added item is used, matching the single selected favorite whose
            // indicators are displayed.
            if (selectionChangedEventArgs.AddedItems.Count > 0)
            {
                ObservableMsoMeasurement selectedObservableMeasurement = (ObservableMsoMeasurement)selectionChangedEventArgs.AddedItems[0];
                selectedObservableMeasurement.GetModelObject().MeasurementIndicators.UpdateShowIndicators(true);
                // Reasserts the selection on the control so SelectedItem matches the measurement
                // whose indicators were just shown.
                this.View.FavoriteMeasurementsItemsControl.SelectedItem = selectedObservableMeasurement;

                SfpAnalytics.Instance.UsedMeasurementIndicators();
            }

            // Refresh here to make sure the content of the ComboBox is updated.
            this.Instrument.Refresh();
        }

        /// <summary>
        /// Runs when an analog channel's MeasurementsUpdated attribute changes and syncs the
        /// favorites selection with the measurement the graph controller reports for indicators.
        /// </summary>
        private void UpdateMeasurementForIndicators()
        {
            IMsoMeasurement measurement;
            IChannel sourceChannel;
            ObservableMsoMeasurement matchingMeasurement = null;
            // When the graph controller reports no indicator measurement, matchingMeasurement
            // stays null.
            if (MsoGraphFeatureController.TryGetMeasurementForIndicatorsInformation(this.Instrument, out sourceChannel, out measurement))
            {
                // Look for a matching measurement in our collection of favorites
                matchingMeasurement = this.favoriteMeasurements.FirstOrDefault(observableMeasurement => observableMeasurement.GetModelObject().Equals(measurement));
            }

            // A null value, from no report or no matching favorite, clears the selection;
            // otherwise the matching favorite becomes selected.
            this.View.FavoriteMeasurementsItemsControl.SelectedItem = matchingMeasurement;
        }

        /// <summary>
        /// The channel color key is left null for digital measurements, which have no analog color.
        /// </summary>
        private void AddOrRemoveFavoriteMeasurement(IMsoMeasurement measurement, IChannel channel, string channelColorKey = null)
        {
            // The current Favorite value decides the direction, so repeated notifications with the
            // same value do nothing beyond the duplicate and missing checks in the two helpers.
            if (!measurement.Favorite.CurrentValue)
            {
                this.RemoveFavoriteMeasurement(measurement);
            }
            else
            {
                this.AddFavoriteMeasurement(measurement, channel, channelColorKey);
            }
        }

        private void AddFavoriteMeasurement(IMsoMeasurement measurementToAdd, IChannel channel, string channelColorKey)
        {
            // Check if measurement is already populated
            ObservableMsoMeasurement existingMeasurement = this.favoriteMeasurements.FirstOrDefault(delegate(ObservableMsoMeasurement m)
            {
                return m.GetModelObject() == measurementToAdd;
            });

            if (existingMeasurement != null)
            {
                return;
            }

            ObservableMsoMeasurement observableMeasurementToAdd = new ObservableMsoMeasurement(measurementToAdd, channel, channelColorKey);

            AttributeActionList attributeActionList = new AttributeActionList();

            // On any attribute value changes, update FavoriteMeasurementsItemsControl items to use MeasurementDisplayItem DataTemplate
            attributeActionList.Add(measurementToAdd.Measurement, () =>
            {
                observableMeasurementToAdd.NotifyPropertyChanged(() => observableMeasurementToAdd.FormattedAttribute);
            });
            attributeActionList.Add(measurementToAdd.Measurement, () =>
            {
                observableMeasurementToAdd.NotifyPropertyChanged(() => observableMeasurementToAdd.ValueWidth);
            });
            attributeActionList.Add(measurementToAdd.ShortName, () =>
            {
                observableMeasurementToAdd.NotifyPropertyChanged(() => observableMeasurementToAdd.FavoriteName);
            });

            // Subscriptions start before the item enters the collection, so the first displayed
            // value can already be refreshed.
            this.NotifyAddHandlers(attributeActionList);
            this.favoriteMeasurements.Add(observableMeasurementToAdd);
            // Raised after the add so bindings reading IsFavorite, such as the toggle button's
            // brush, see the new favorite state.
            observableMeasurementToAdd.NotifyPropertyChanged(() => observableMeasurementToAdd.IsFavorite);
        }

        private void RemoveFavoriteMeasurement(IMsoMeasurement measurementToRemove)
        {
            // A model object with no matching favorite leaves the collection and subscriptions
            // unchanged.
            ObservableMsoMeasurement observableMeasurementToRemove = this.favoriteMeasurements.FirstOrDefault(m => (m as ObservableMsoMeasurement).GetModelObject() == measurementToRemove);

            if (observableMeasurementToRemove == null)
            {
                return;
            }

            this.favoriteMeasurements.Remove(observableMeasurementToRemove);
            // Unsubscribes the actions tracked by the removed item so it no longer receives value
            // updates.
            this.NotifyRemoveHandlers(observableMeasurementToRemove.AttributeActionList);
            observableMeasurementToRemove.NotifyPropertyChanged(() => observableMeasurementToRemove.IsFavorite);

            // Hide this measurement in settings if it is no longer in favorites
            this.RefreshMeasurementSection();
        }

        private void AddOrRemoveAnalogChannel(IMsoAnalogChannel analogChannel)
        {
            // The channel must already be registered in analogMeasurementSections by
            // InitializeAnalogMathFftReferenceMeasurementSections; the indexer throws
            // KeyNotFoundException otherwise.
            ObservableMsoMeasurementSection section = this.analogMeasurementSections[analogChannel];
            this.AddOrRemoveChannel(analogChannel, analogChannel.Enabled, section);
        }

        private void AddOrRemoveDigitalChannel(IMsoDigitalChannel digitalChannel)
        {
            ObservableMsoMeasurementSection section = this.digitalMeasurementSections[digitalChannel];
            // Digital channels use HasMeasurements instead of Enabled to decide whether their
            // section is listed.
            this.AddOrRemoveChannel(digitalChannel, digitalChannel.HasMeasurements, section);
        }

        private void AddOrRemoveChannel(IChannel channel, IBooleanAttribute enableDisableAttribute, ObservableMsoMeasurementSection section)
        {
            ListBox sectionListBox = this.measurementSettingsView.MeasurementSectionListBox;

            // Add when channel is enabled, remove when disabled
            if (enableDisableAttribute.CurrentValue)
            {
                // The Contains check keeps a section from being listed twice when the attribute
                // reports true again.
                if (!this.measurementSections.Contains(section))
                {
                    // Incase the channel name changed
                    section.NameAlias = channel.NameAlias.CurrentValue;
                    this.measurementSections.Add(section);
                    // Refreshes only when the list was empty; for example, enabling one channel
                    // after all were disabled selects it and re-enables the settings area, while
                    // adding to a non-empty list keeps the current selection.
                    if (this.measurementSections.Count == 1)
                    {
                        sectionListBox.SelectedIndex = 0;
                        this.RefreshMeasurementSection();
                    }
                }
            }
            else
            {
                // The selection is read before the removal, because removing the selected item
                // changes the list box's SelectedItem.
                ObservableMsoMeasurementSection selectedMeasurementSection = (ObservableMsoMeasurementSection)this.measurementSettingsView.MeasurementSectionListBox.SelectedItem;
                this.measurementSections.Remove(section);

                // If the channel being removed is the selected section, select the first channel in the list
                if (selectedMeasurementSection == section)
                {
                    // Falls back to the first remaining section; when none remain,
                    // RefreshMeasurementSection disables the settings area and closes its views.
                    sectionListBox.SelectedIndex = 0;
                    this.RefreshMeasurementSection();
                }
            }
        }

        private void CollectMeasurementMainAttributeActions(AttributeActionList attributeActionList)
        {
            IMsoMeasurements measurements;

            // Each element of AllChannels is cast to IMsoAnalogChannel by the foreach; channels
            // without measurements get no actions at all, not even Enabled or NameAlias.
            foreach (IMsoAnalogChannel analogChannel in this.Instrument.Scope.AllChannels)
            {
                // Copy captured by the lambdas below so each callback acts on its own channel.
                IMsoAnalogChannel channel = analogChannel;
                measurements = analogChannel.Measurements;
                if (measurements.AllMeasurements.Any())
                {
                    // The channel's AnalogChannelName must be a key of this dictionary, since the
                    // indexer throws for unknown names.
                    string channelColorKey = MsoInstrumentView.ChannelColorKeyForAnalogChannelName[analogChannel.AnalogChannelName];
                    foreach (IMsoMeasurement measurement in measurements.AllMeasurements)
                    {
                        // Per-measurement copy captured by the Favorite callback, so each callback
                        // updates its own measurement.
                        IMsoMeasurement measurementTemp = measurement;
                        attributeActionList.Add(measurementTemp.Favorite, () =>
                        {
                            this.AddOrRemoveFavoriteMeasurement(measurementTemp, channel, channelColorKey);
                        });
                    }

                    // Lets the favorites selection follow the measurement the graph shows
                    // indicators for.
                    attributeActionList.Add(channel.Measurements.MeasurementsUpdated, this.UpdateMeasurementForIndicators);

                    // The channel name alias has to be updated
                    attributeActionList.Add(channel.NameAlias, () => this.OnAnalogNameAliasChanged(channel));
                    attributeActionList.Add(channel.Enabled, () => this.AddOrRemoveAnalogChannel(channel));
                }
            }

            // Instruments without a logic analyzer have no digital channels, so this block is
            // skipped.
            if (this.Instrument.LogicAnalyzer != null)
            {
                foreach (IMsoBus bus in this.Instrument.LogicAnalyzer.HardwareBuses)
                {
                    foreach (IMsoDigitalChannel digitalChannel in bus.DigitalChannels)
                    {
                        IMsoDigitalChannel channel = digitalChannel;
                        measurements = digitalChannel.Measurements;

                        // We need to collect attributes for subscription for measurements to save which measurements are 'IsFavorite'
                        // We won't be displaying digital channel's measurements in the ComboBox
                        foreach (IMsoMeasurement measurement in measurements.AllMeasurements)
                        {
                            IMsoMeasurement measurementTemp = measurement;
                            attributeActionList.Add(measurementTemp.Favorite, () =>
                            {
                                this.AddOrRemoveFavoriteMeasurement(measurementTemp, digitalChannel);
                            });
                        }

                        // Digital channels subscribe only Favorite and NameAlias here; their
                        // HasMeasurements attribute is subscribed through the settings list in
                        // CollectMeasurementSettingsAttributeActions.
                        attributeActionList.Add(channel.NameAlias, () => this.OnDigitalNameAliasChanged(channel));
                    }
                }
            }
        }

        private void OnAnalogNameAliasChanged(IMsoAnalogChannel channel)
        {
            // Sections are matched by the channel's current Name; a channel whose section is not
            // listed is skipped, and AddOrRemoveChannel copies the alias again when the section is
            // re-added.
            ObservableMsoMeasurementSection measurementSection = this.measurementSections.FirstOrDefault((ObservableMsoMeasurementSection section) => section.Name.Equals(channel.Name.CurrentValue));
            if (measurementSection != null)
            {
                measurementSection.NameAlias = channel.NameAlias.CurrentValue;
                measurementSection.NotifyPropertyChanged(() => measurementSection.NameAlias);
            }
        }

        private void OnDigitalNameAliasChanged(IMsoDigitalChannel channel)
        {
            // Single throws if two listed sections share the name, so the Any check only guards
            // the case of no match.
            if (this.measurementSections.Any((ObservableMsoMeasurementSection section) => section.Name.Equals(channel.Name.CurrentValue)))
            {
                ObservableMsoMeasurementSection measurementSection = this.measurementSections.Single((ObservableMsoMeasurementSection section) => section.Name.Equals(channel.Name.CurrentValue));
                measurementSection.NameAlias = channel.NameAlias.CurrentValue;
                measurementSection.NotifyPropertyChanged(() => measurementSection.NameAlias);
            }
        }

        private void CollectMeasurementSettingsAttributeActions(AttributeActionList attributeActionList)
        {
            // Each measurement of the selected section refreshes its formatted value and enabled
            // state whenever its Measurement attribute changes.
            foreach (ObservableMsoMeasurement observableMeasurement in this.activeMeasurements)
            {
                ObservableMsoMeasurement measurementToAdd = observableMeasurement;
                attributeActionList.Add(measurementToAdd.GetModelObject().Measurement, () =>
                {
                    measurementToAdd.NotifyPropertyChanged(() => measurementToAdd.FormattedAttribute);
                    measurementToAdd.NotifyPropertyChanged(() => measurementToAdd.MeasurementEnabled);
                });
            }

            if (this.Instrument.LogicAnalyzer != null)
            {
                foreach (IMsoBus bus in this.Instrument.LogicAnalyzer.HardwareBuses)
                {
                    foreach (IMsoDigitalChannel digitalChannel in bus.DigitalChannels)
                    {
                        IMsoDigitalChannel tempDigitalChannel = digitalChannel;
                        // Digital sections appear and disappear with HasMeasurements; these
                        // actions belong to the settings list, so they are added and removed with
                        // it.
                        attributeActionList.Add(tempDigitalChannel.HasMeasurements, () => this.AddOrRemoveDigitalChannel(tempDigitalChannel));
                    }
                }
            }
        }

        private void InitializeAllMeasurementSections()
        {
            // Add analog channel data in order
            this.InitializeAnalogMathFftReferenceMeasurementSections(this.Instrument.Scope.AnalogChannels, MsoChannelSectionType.Analog);
            // Math, FFT and reference collections are cast to IMsoAnalogChannel, so all four
            // groups share one initializer.
            this.InitializeAnalogMathFftReferenceMeasurementSections(this.Instrument.Scope.AnalogMathChannels.Cast<IMsoAnalogChannel>(), MsoChannelSectionType.Math);
            this.InitializeAnalogMathFftReferenceMeasurementSections(this.Instrument.Scope.AnalogFftChannels.Cast<IMsoAnalogChannel>(), MsoChannelSectionType.Fft);
            this.InitializeAnalogMathFftReferenceMeasurementSections(this.Instrument.Scope.AnalogReferenceChannels.Cast<IMsoAnalogChannel>(), MsoChannelSectionType.Reference);
            this.InitializeDigitalChannelMeasurementSection();
        }

        private void InitializeAnalogMathFftReferenceMeasurementSections(IEnumerable<IMsoAnalogChannel> channels, MsoChannelSectionType sectionType)
        {
            // A null collection, for example on an instrument without that channel type, adds
            // nothing.
            if (channels != null)
            {
                foreach (IMsoAnalogChannel analogChannel in channels)
                {
                    ObservableMsoMeasurementSection observableMeasurementSection =
                        new ObservableMsoMeasurementSection(new MsoMeasurementSection(analogChannel.Name.CurrentValue, analogChannel.NameAlias.CurrentValue, analogChannel, sectionType, (uint)this.measurementSections.Count));
                    // Every channel in these collections is listed regardless of its Enabled
                    // value; later Enabled changes add or remove it through
                    // AddOrRemoveAnalogChannel.
                    this.measurementSections.Add(observableMeasurementSection);
                    // Dictionary.Add throws ArgumentException if the same channel is registered
                    // twice.
                    this.analogMeasurementSections.Add(analogChannel, observableMeasurementSection);
                }
            }
        }

        private void InitializeDigitalChannelMeasurementSection()
        {
            if (this.Instrument.LogicAnalyzer != null)
            {
                foreach (IMsoBus bus in this.Instrument.LogicAnalyzer.HardwareBuses)
                {
                    foreach (IMsoDigitalChannel digitalChannel in bus.DigitalChannels)
                    {
                        // Digital sections are built without the ordering index used for analog
                        // sections.
                        ObservableMsoMeasurementSection observableMeasurementSection =
                            new ObservableMsoMeasurementSection(new MsoMeasurementSection(digitalChannel.Name.CurrentValue, digitalChannel.NameAlias.CurrentValue, digitalChannel, MsoChannelSectionType.Digital));

                        // Save this for our book-keeping below
                        this.digitalMeasurementSections.Add(digitalChannel, observableMeasurementSection);

                        // Only add measurement section if channel hasMeasurements are true
                        if (digitalChannel.HasMeasurements.CurrentValue)
                        {
                            this.measurementSections.Add(observableMeasurementSection);
                        }
                    }
                }
            }
        }

        private void OnMeasurementSectionChanged(object sender, SelectionChangedEventArgs selectionChangedEventArgs)
        {
            // Any change of the selected section rebuilds the measurement list and its
            // subscriptions.
            this.RefreshMeasurementSection();
        }

        private void RefreshMeasurementSection()
        {
            // Unsubscribes before Clear, because once the list is emptied the old actions can no
            // longer be removed.
            this.NotifyRemoveHandlers(this.SettingsAttributeActionList);
            this.SettingsAttributeActionList.Clear();
            // The active list is rebuilt before collecting, since
            // CollectMeasurementSettingsAttributeActions iterates activeMeasurements.
            this.InitializeMeasurementsItemsControl();
            this.CollectMeasurementSettingsAttributeActions(this.SettingsAttributeActionList);
            this.NotifyAddHandlers(this.SettingsAttributeActionList);

            // With no sections left there is nothing to configure, so the settings area is
            // disabled and any open views are closed.
            this.settingsAreaControl.IsEnabled = this.measurementSettingsView.MeasurementSectionListBox.Items.Count > 0;
            if (!this.settingsAreaControl.IsEnabled)
            {
                this.settingsAreaControl.CloseSettingsViews();
            }
        }

        private void InitializeMeasurementsItemsControl()
        {
            // A null selection happens while a section is being removed or moved, and leaves the
            // list empty.
            ObservableMsoMeasurementSection currentSection = (ObservableMsoMeasurementSection)this.measurementSettingsView.MeasurementSectionListBox.SelectedItem;
            this.activeMeasurements.Clear();

            // We are dealing with deleting or moving a channel
            if (currentSection == null)
            {
                return;
            }

            // Adding all measurements for analog channels
            if (currentSection.SectionType == MsoChannelSectionType.Analog || currentSection.SectionType == MsoChannelSectionType.Math || currentSection.SectionType == MsoChannelSectionType.Reference)
            {
                IMsoAnalogChannel channel = currentSection.AnalogChannel;
                IAnalogMeasurements measurements = channel.Measurements;
                // Gives each measurement its channel's color key; digital measurements below get
                // null instead.
                string channelColorKey = MsoInstrumentView.ChannelColorKeyForAnalogChannelName[channel.AnalogChannelName];
                foreach (IMsoMeasurement measurement in measurements.AllMeasurements)
                {
                    this.activeMeasurements.Add(new ObservableMsoMeasurement(measurement, channel, channelColorKey));
                }
            }
            else if (currentSection.SectionType == MsoChannelSectionType.Digital)
            {
                // Adding all measurements for digital channels
                IMsoDigitalChannel channel = currentSection.DigitalChannel;
                IDigitalMeasurements measurements = channel.Measurements;
                foreach (IMsoMeasurement measurement in measurements.AllMeasurements)
                {
                    this.activeMeasurements.Add(new ObservableMsoMeasurement(measurement, channel, null));
                }
            }
        }
    }
}
