/*
 * Runs the cursor settings panel of a mixed-signal instrument view: a cursor type combo box with
 * an extra Disabled entry, and two channel combo boxes, one per cursor. Model changes go through
 * UpdateCursorFromModel, which selects the matching type entry and then calls the per-type refresh
 * delegate that rebuilds both channel lists. User selections go the other way: the selection
 * handlers look up the per-type delegates in cursorMethodsForCursorType, write the chosen terminal
 * into the model and call Instrument.Refresh. Settings-panel handlers are registered only while
 * the settings area is open, and software bus alias handlers are rebuilt whenever a bus is added
 * or removed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;
using NationalInstruments.SoftFrontPanel.Resources;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// Besides the feature controller role, it implements ISoftwareBusController so that bus
    /// additions and removals refresh the channel lists, because bus entries are built from the
    /// current bus list.
    /// </summary>
    internal sealed class MsoCursorsFeatureController : FeatureController<IMsoInstrument>, ISoftwareBusController
    {
        /// <summary>
        /// Reads Instrument in the body, so it relies on the base constructor having set the
        /// instrument. The groupForTerminalName field initializer has already run at that point,
        /// which SupportedGroupsForCursorType needs.
        /// </summary>
        public MsoCursorsFeatureController(
            InstrumentController<IMsoInstrument> controller,
            MsoInstrumentView view,
            SettingsAreaControl settingsAreaControl)
            : base(controller)
        {
            View = view;
            this.settingsAreaControl = settingsAreaControl;
            // Precomputes, for each of the four cursor types, which channel groups its cursors can
            // target, so that list building never has to query the model for this.
            supportedGroupsForCursorType.Add(CursorType.Time, SupportedGroupsForCursorType(CursorType.Time));
            supportedGroupsForCursorType.Add(CursorType.Voltage, SupportedGroupsForCursorType(CursorType.Voltage));
            supportedGroupsForCursorType.Add(CursorType.Track, SupportedGroupsForCursorType(CursorType.Track));
            supportedGroupsForCursorType.Add(CursorType.Manual, SupportedGroupsForCursorType(CursorType.Manual));

            // One delegate set per cursor type lets handlers dispatch on ActiveCursorType without
            // switch statements. The same refresh method fills both the channel-combo-box slot and
            // the control-from-model slot.
            cursorMethodsForCursorType = new Dictionary<CursorType, UpdateCursorMethods>
            {
                {CursorType.Time, new UpdateCursorMethods(
                    comboBox => {UpdateTimeCursor1Terminal(comboBox);},
                    comboBox => {UpdateTimeCursor2Terminal(comboBox);},
                    UpdateControlFromModelWithTimeCursor,
                    UpdateControlFromModelWithTimeCursor)
                },
                {CursorType.Voltage, new UpdateCursorMethods(
                    comboBox => {UpdateVoltageCursor1Terminal(comboBox);},
                    comboBox => {UpdateVoltageCursor2Terminal(comboBox);},
                    UpdateControlFromModelWithVoltageCursor,
                    UpdateControlFromModelWithVoltageCursor)
                },
                {CursorType.Track, new UpdateCursorMethods(
                    comboBox => {UpdateTrackCursor1Terminal(comboBox);},
                    comboBox => {UpdateTrackCursor2Terminal(comboBox);},
                    UpdateControlFromModelWithTrackCursor,
                    UpdateControlFromModelWithTrackCursor)
                },
                {CursorType.Manual, new UpdateCursorMethods(
                    comboBox => {UpdateManualCursor1Terminal(comboBox);},
                    comboBox => {UpdateManualCursor2Terminal(comboBox);},
                    UpdateControlFromModelWithManualCursor,
                    UpdateControlFromModelWithManualCursor)
                }
            };
        }

        /// <summary>
        /// Bundles the per-type delegates: one writes cursor 1's terminal from a combo box, one
        /// writes cursor 2's, and two rebuild both channel combo boxes from the model.
        /// </summary>
        private sealed class UpdateCursorMethods
        {
            public delegate void UpdateCursorTerminalDelegate(ComboBox channelComboBox);
            public delegate void UpdateCursorChannelComboBoxDelegate();
            public delegate void UpdateControlFromModelDelegate();

            public UpdateCursorMethods(
                UpdateCursorTerminalDelegate updateCursor1Terminal,
                UpdateCursorTerminalDelegate updateCursor2Terminal,
                UpdateCursorChannelComboBoxDelegate updateCursorChannelComboBox,
                UpdateControlFromModelDelegate updateControlFromModel)
            {
                UpdateCursor1Terminal = updateCursor1Terminal;
                UpdateCursor2Terminal = updateCursor2Terminal;
                UpdateCursorChannelComboBox = updateCursorChannelComboBox;
                UpdateControlFromModel = updateControlFromModel;
            }

            public UpdateCursorTerminalDelegate UpdateCursor1Terminal { get; private set; }

            public UpdateCursorTerminalDelegate UpdateCursor2Terminal { get; private set; }

            public UpdateCursorChannelComboBoxDelegate UpdateCursorChannelComboBox { get; private set; }

            public UpdateControlFromModelDelegate UpdateControlFromModel { get; private set; }
        }

        public MsoInstrumentView View { get; private set; }

        /// <summary>
        /// Rebuilds the type combo box entries. The Disabled item must be re-inserted each time,
        /// because the rebuild replaces the items and UpdateCursorFromModel and OnCursorTypeChanged
        /// recognise the Disabled entry only by its bool Tag.
        /// </summary>
        internal void UpdateCursorGroupComboBoxFromModel()
        {
            // Only display CursorTypes that are marked as available in the Model.
            Func<CursorType,bool> check = cursorType => Instrument.CursorCollection.CursorGroupForCursorType.First(kvp => kvp.Key == cursorType).Value.Available.CurrentValue;
            // The check throws if a cursor type has no entry in CursorGroupForCursorType, because
            // it uses First. Types whose Available value is false are hidden rather than disabled.
            AttributeUtility.UpdateControlFromModel(cursorsSettingsView.Type, Instrument.CursorCollection.ActiveCursorType, UnavailableControlAction.Hide, null, check);

            // Add the disable item such that the user is able to hide the cursors.
            cursorsSettingsView.Type.Items.Insert(0, new ComboBoxItem {Content = Strings.Disabled, Tag = false});
        }

        public override ReadOnlyCollection<Control> CollectAdvancedSettingsMenuItems()
        {
            return null;
        }

        /// <summary>
        /// Order matters here. The channel combo box list must exist before any
        /// UpdateControlFromModel call indexes into it, and the Disabled item must be inserted
        /// before index 0 is selected.
        /// </summary>
        public override void InitializeComponentsInternal()
        {
            settingsAreaControl.CloseOnEnterMonitorMode = true;
            settingsAreaControl.SettingsView = cursorsSettingsView;
            settingsAreaControl.SettingsTitle = Strings.Cursors;
            settingsAreaControl.NameForAnalytics = "Cursor Settings";

            cursorChannelsComboBoxes = new List<ComboBox>()
            {
                cursorsSettingsView.Cursor1Channel,
                cursorsSettingsView.Cursor2Channel
            };

            UpdateCursorGroupComboBoxFromModel();

            // Index 0 is the Disabled item just inserted at the front, so the panel starts with no
            // cursor type shown as selected.
            cursorsSettingsView.Type.SelectedIndex = 0;

            // Fills both channel lists for whatever type the model holds, even though the Disabled
            // entry is selected, so the lists are ready when the user picks a type.
            cursorMethodsForCursorType[Instrument.CursorCollection.ActiveCursorType.CurrentValue].UpdateControlFromModel();
        }

        /// <summary>
        /// These handlers stay registered for the controller's whole life, unlike the settings
        /// lists, which are added and removed when the settings area opens and closes.
        /// </summary>
        protected override void CollectMainAttributesAndEventsLists(out AttributeActionList attributeActionList, out EventCommandList eventCommandList)
        {
            attributeActionList = new AttributeActionList();
            eventCommandList = new EventCommandList(false);

            eventCommandList.Add(RegisterEventCommand.CreateAdvancedSettingsOpenedCommand(settingsAreaControl, OnAdvancedSettingsOpened));
            eventCommandList.Add(RegisterEventCommand.CreateAdvancedSettingsClosedCommand(settingsAreaControl, OnAdvancedSettingsClosed));

            eventCommandList.Add(RegisterEventCommand.CreateLayoutUpdatedEventCommand(View.MeasurementsCursorsGrid, OnMeasurementsCursorsGridLayoutUpdated));

            // When cursors are toggled, the model's terminals are validated first, so the channel
            // lists are rebuilt from a consistent state before each channel control is updated
            // against Enabled and the display settings.
            attributeActionList.Add(Instrument.CursorCollection.Enabled, () =>
            {
                Instrument.CursorCollection.ValidateCursorTerminals();
                UpdateCursorFromModel();
                AttributeUtility.UpdateCursorTerminalControlFromModel(cursorsSettingsView.Cursor1Channel, Instrument.CursorCollection.Enabled, Instrument.DisplaySettings);
                AttributeUtility.UpdateCursorTerminalControlFromModel(cursorsSettingsView.Cursor2Channel, Instrument.CursorCollection.Enabled, Instrument.DisplaySettings);
            });

            attributeActionList.Add(Instrument.CursorCollection.ActiveCursorType, UpdateCursorFromModel);

            // Every cursor of every group is watched, not only the active type's, so a terminal
            // change made elsewhere still reselects the right items.
            foreach (var cursor in Instrument.CursorCollection.CursorGroupForCursorType.SelectMany(kvp => kvp.Value.Cursors).Select(cursor => cursor.Terminal))
            {
                attributeActionList.Add(cursor, UpdateCursorFromModel);
            }
        }


        /// <summary>
        /// Registered through NotifyAddSettingsHandlers when the settings area opens, so combo box
        /// events and availability changes are handled only while the panel is shown.
        /// </summary>
        protected override void CollectSettingsAttributesAndEventsLists(out AttributeActionList attributeActionList, out EventCommandList eventCommandList)
        {
            attributeActionList = new AttributeActionList();
            eventCommandList = new EventCommandList(false);

            eventCommandList.Add(RegisterEventCommand.CreateSelectionChangedEventCommand(cursorsSettingsView.Type, OnCursorTypeChanged));
            eventCommandList.Add(RegisterEventCommand.CreateSelectionChangedEventCommand(cursorsSettingsView.Cursor1Channel, OnCursor1TerminalChanged));
            eventCommandList.Add(RegisterEventCommand.CreateSelectionChangedEventCommand(cursorsSettingsView.Cursor2Channel, OnCursor2TerminalChanged));

            foreach (var cursorGroup in Instrument.CursorCollection.CursorGroupForCursorType.Select(kvp => kvp.Value))
            {
                // Cursor type availability can change at run time, so the type list is rebuilt to
                // show or hide entries.
                attributeActionList.Add(cursorGroup.Available, () => UpdateCursorGroupComboBoxFromModel());
                foreach (var cursor in cursorGroup.Cursors)
                {
                    // A change in which terminals a cursor may use changes the channel list
                    // contents, so both lists and both channel controls are rebuilt.
                    attributeActionList.Add(cursor.EnabledTerminals, () =>
                    {
                        UpdateCursorFromModel();
                        AttributeUtility.UpdateCursorTerminalControlFromModel(cursorsSettingsView.Cursor1Channel, Instrument.CursorCollection.Enabled, Instrument.DisplaySettings);
                        AttributeUtility.UpdateCursorTerminalControlFromModel(cursorsSettingsView.Cursor2Channel, Instrument.CursorCollection.Enabled, Instrument.DisplaySettings);
                    });
                }
            }
        }

        /// <summary>
        /// Uses the first cursor of the group as representative, so it assumes each group has at
        /// least one cursor and that its cursors support the same terminals. The result holds one
        /// group name per supported terminal name, so a name such as the analog group can appear
        /// several times.
        /// </summary>
        private IList<string> SupportedGroupsForCursorType(CursorType type)
        {
            var cursor = Instrument.CursorCollection.CursorGroupForType(type).Cursors[0];

            return (from kvp in groupForTerminalName
                where cursor.Terminal.SupportedEnumValuePairs.Any(supportedPair => supportedPair.Key == kvp.Key)
                select kvp.Value).ToList();
        }

        /// <summary>
        /// Handlers for the old bus set are removed before the list is cleared. Otherwise removed
        /// buses would keep firing, and re-adding would double the handlers for buses that remain.
        /// </summary>
        private void UpdateSoftwareBusAttributeActions()
        {
            NotifyRemoveHandlers(softwareBusAttributeActionList);
            softwareBusAttributeActionList.Clear();

            foreach (var bus in Instrument.LogicAnalyzer.SoftwareBuses)
            {
                // Watching NameAlias means renaming a bus updates its display text in the channel
                // lists.
                softwareBusAttributeActionList.Add(bus.NameAlias, () => UpdateCursorFromModel());
            }

            NotifyAddHandlers(softwareBusAttributeActionList, new EventCommandList(false));
        }

        void ISoftwareBusController.AddSoftwareBus(ISoftwareBus busToAdd)
        {
            UpdateSoftwareBusAttributeActions();
            UpdateCursorFromModel();
        }

        /// <summary>
        /// Removing a bus can leave a cursor pointing at a terminal that no longer exists, so the
        /// model is revalidated before the handlers and lists are rebuilt.
        /// </summary>
        void ISoftwareBusController.RemoveSoftwareBus(ISoftwareBus busToRemove)
        {
            // Cursors reset to channels being disabled, so verify from scratch.
            Instrument.CursorCollection.ValidateCursorTerminals();

            UpdateSoftwareBusAttributeActions();
            UpdateCursorFromModel();
        }

        /// <summary>
        /// Only bus additions and removals are handled by this controller. Bus updates and bus line
        /// updates throw NotSupportedException.
        /// </summary>
        void ISoftwareBusController.UpdateSoftwareBus(ISoftwareBus busToUpdate)
        {
            throw new NotSupportedException();
        }

        void ISoftwareBusController.UpdateSoftwareBusLines(ISoftwareBus busToUpdate)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Rebuilds one channel combo box for one cursor. It adds an entry for each enabled
        /// terminal, adds a non-selectable placeholder for each supported group with no enabled
        /// terminal, applies grouping, then reselects the model's terminal.
        /// </summary>
        private void UpdateControlFromModel(ComboBox comboBox, ICursor cursor, string cursorTerminalId, ObservableCollection<MsoCursorTerminal> cursorTerminals)
        {
            // It's important to always clear the collection of cursorTerminals,
            // as we use it to fill out the ItemsSource of the combobox.
            // Clearing the collection and creating a new one ends up with duplicated combobox items!
            // We're better off clearing and reusing the collection of cursorTerminals we already have.
            cursorTerminals.Clear();

            var activeGroupNames = new List<string>();
            foreach (var selectableTerminal in cursor.EnabledTerminals.CurrentValue)
            {
                // First throws if an enabled terminal is not in the cursor's supported pairs, and
                // the indexer on the next line throws if the terminal has no group mapping.
                var terminalPair = cursor.Terminal.SupportedEnumValuePairs.Where(kvp => kvp.Key == selectableTerminal).First();
                var groupName = groupForTerminalName[terminalPair.Key];
                // The group is marked active even when it adds no entry below, for example when
                // buses exist but none is enabled, so no placeholder is added for it either.
                activeGroupNames.Add(groupName);

                if (terminalPair.Key == CursorTerminalName.SoftwareBus)
                {
                    // Take any software bus only if the logic analyzer is enabled
                    if (Instrument.LogicAnalyzer.SoftwareBuses.Count > 0 && Instrument.LogicAnalyzer.Enabled.CurrentValue)
                    {
                        foreach (var softwareBus in Instrument.LogicAnalyzer.SoftwareBuses)
                        {
                            if (softwareBus.Enabled.CurrentValue)
                            {
                                // Each enabled bus is its own entry: the bus Name becomes the
                                // TerminalId used in the channel id, and NameAlias is the display
                                // text.
                                cursorTerminals.Add(new MsoCursorTerminal(selectableTerminal, softwareBus.Name.CurrentValue, softwareBus.NameAlias.CurrentValue, groupName, true));
                            }
                        }
                    }
                    else
                    {
                        // With no buses, or the logic analyzer off, a single non-selectable entry
                        // with an empty id stands in for the bus group.
                        cursorTerminals.Add(new MsoCursorTerminal(selectableTerminal, NoCursorId, Strings.BusesNone, groupName, false));
                    }
                }
                else
                {
                    cursorTerminals.Add(new MsoCursorTerminal(terminalPair.Key, NoCursorId, terminalPair.Value, groupName, true));
                }
            }

            // Except keeps the order in which groups first appear in groupForTerminalName (analog,
            // reference, digital, buses), so placeholders are appended in that order.
            var groupsNotRepresentedByEnabledTerminals = groupForTerminalName.Values.Except(activeGroupNames);
            foreach (var nonActiveGroupName in groupsNotRepresentedByEnabledTerminals)
            {
                // A group is given a placeholder only if the active cursor type supports it. For
                // example, a type whose cursors cannot target buses gets no empty bus group.
                if (supportedGroupsForCursorType[Instrument.CursorCollection.ActiveCursorType.CurrentValue].Contains(nonActiveGroupName))
                {
                    cursorTerminals.Add(MsoCursorTerminal.CreateNoneEnabledMockCursorTerminal(nonActiveGroupName));
                }
            }

            // The default view is shared by the collection, so old group descriptions must be
            // cleared or they would accumulate across rebuilds.
            ICollectionView view = CollectionViewSource.GetDefaultView(cursorTerminals);
            view.GroupDescriptions.Clear();

            // Group headers are used only when the supported list for the active type has more
            // than one entry.
            var groupByGroupName = supportedGroupsForCursorType[Instrument.CursorCollection.ActiveCursorType.CurrentValue].Count > 1;
            if (groupByGroupName)
            {
                // Groups by the GroupName property, found by name at run time, so renaming that
                // property on MsoCursorTerminal silently removes the grouping.
                view.GroupDescriptions.Add(new PropertyGroupDescription("GroupName"));
            }

            comboBox.ItemsSource = view;

            // The key is built the same way as each item's ChannelId. For example, a bus terminal
            // with id X gives SoftwareBus:X, and Analog0 with an empty id gives Analog0.
            comboBox.SelectedValue = MsoCursorTerminal.GetChannelId(cursor.Terminal.CurrentValue, cursorTerminalId);
        }

        /// <summary>
        /// Ignores a null selection. It writes the terminal name for every cursor type, and the bus
        /// id only for time cursors, because only ITimeCursor has a TerminalId.
        /// </summary>
        private void UpdateModelFromControl(ICursor cursor, ComboBox comboBox)
        {
            var item = (MsoCursorTerminal)comboBox.SelectedItem;
            if (item != null)
            {
                if (item.IsSelectable)
                {
                    // The cast is taken before UpdateTerminal, but the terminal id is written
                    // after it.
                    var timeCursor = cursor as ITimeCursor;
                    cursor.UpdateTerminal(item.TerminalName);
                    if (timeCursor != null)
                    {
                        timeCursor.TerminalId.CurrentValue = item.TerminalId;
                    }
                }
                else
                {
                    // This is effectively a no-op when the cursor is disabled
                    comboBox.SelectedIndex = comboBox.SelectedIndex - 1;
                }
            }
        }

        /// <summary>
        /// Shows the clipping alert when the first WrapPanel inside the cursor indicator control is
        /// wider than the control itself. If cursors are off the alert is always hidden, and if no
        /// panel is found the alert is left as it is.
        /// </summary>
        private void OnMeasurementsCursorsGridLayoutUpdated(object sender, EventArgs eventArgs)
        {
            if (Instrument.CursorCollection.Enabled.CurrentValue)
            {
                var children = View.cursorIndicatorItemsControl.FindAllChildrenOfType<WrapPanel>();
                if (children != null && children.Count != 0)
                {
                    var wrapPanel = children.First();
                    View.CursorsClippingAlert.Visibility = wrapPanel.ActualWidth > View.cursorIndicatorItemsControl.ActualWidth ? Visibility.Visible : Visibility.Collapsed;
                }
            }
            else
            {
                View.CursorsClippingAlert.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Opening the settings area records an analytics view and registers this controller's
        /// settings handlers. Closing the area removes them again.
        /// </summary>
        private void OnAdvancedSettingsOpened(object sender, EventArgs e)
        {
            SfpAnalytics.Instance.ViewedWindow(settingsAreaControl.NameForAnalytics);
            NotifyAddSettingsHandlers(this);
        }

        private void OnAdvancedSettingsClosed(object sender, EventArgs e)
        {
            NotifyRemoveSettingsHandlers(this);
        }

        /// <summary>
        /// Selects the type combo box entry that matches the model and then rebuilds the channel
        /// lists for the active type. This runs in both branches, because the model keeps
        /// ActiveCursorType even while cursors are disabled.
        /// </summary>
        private void UpdateCursorFromModel()
        {
            bool isEnabled = Instrument.CursorCollection.Enabled.CurrentValue;
            // It's important to maintain the Disable item even when there's no valid underlying CursorType.
            // This is the case when the soft front panel gets opened - we start out with cursor disabled.
            var activeCursorType = Instrument.CursorCollection.ActiveCursorType.CurrentValue;
            foreach (var obj in cursorsSettingsView.Type.Items)
            {
                FrameworkElement frameworkElement = (FrameworkElement)obj;
                // A bool Tag marks the Disabled entry. Every other item is expected to carry a
                // CursorType Tag, and the cast below throws otherwise.
                if (frameworkElement.Tag is bool)
                {
                    // When cursors are enabled, the Disabled entry is skipped and the loop goes on
                    // to the type entries.
                    if (!isEnabled)
                    {
                        // This is how we disable the cursor in the model - simply specify a disabled item in the cursors type list
                        cursorsSettingsView.Type.SelectedItem = frameworkElement;
                        cursorMethodsForCursorType[activeCursorType].UpdateCursorChannelComboBox();
                        break;
                    }
                }
                else
                {
                    var frameworkElementType = (CursorType) frameworkElement.Tag;
                    // If no entry matches, for example because the active type is hidden as
                    // unavailable, nothing is selected and the channel lists are not rebuilt.
                    if (frameworkElementType == activeCursorType)
                    {
                        cursorsSettingsView.Type.SelectedItem = frameworkElement;
                        cursorMethodsForCursorType[activeCursorType].UpdateCursorChannelComboBox();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Only time cursors pass their stored terminal id, so a bus selection can be restored. The
        /// other types pass NoCursorId, which matches every terminal that is not a bus.
        /// </summary>
        private void UpdateControlFromModelWithTimeCursor()
        {
            var timeCursor1 = Instrument.CursorCollection.TimeCursorGroup.TimeCursor1;
            var timeCursor2 = Instrument.CursorCollection.TimeCursorGroup.TimeCursor2;
            var timeCursor1TerminalId = timeCursor1.TerminalId.CurrentValue;
            var timeCursor2TerminalId = timeCursor2.TerminalId.CurrentValue;
            // Time cursor 1 and 2
            UpdateControlFromModel(cursorChannelsComboBoxes[0], timeCursor1, timeCursor1TerminalId, cursorViewSource[0]);
            UpdateControlFromModel(cursorChannelsComboBoxes[1], timeCursor2, timeCursor2TerminalId, cursorViewSource[1]);
        }
        
        private void UpdateControlFromModelWithTrackCursor()
        {
            // The track group's cursors are exposed as ManualCursor1 and ManualCursor2 and are
            // used here as they stand.
            var trackCursor1 = Instrument.CursorCollection.TrackCursorGroup.ManualCursor1;
            var trackCursor2 = Instrument.CursorCollection.TrackCursorGroup.ManualCursor2;

            UpdateControlFromModel(cursorChannelsComboBoxes[0], trackCursor1, NoCursorId, cursorViewSource[0]);
            UpdateControlFromModel(cursorChannelsComboBoxes[1], trackCursor2, NoCursorId, cursorViewSource[1]);
        }

        private void UpdateControlFromModelWithManualCursor()
        {
            var manualCursor1 = Instrument.CursorCollection.ManualCursorGroup.ManualCursor1;
            var manualCursor2 = Instrument.CursorCollection.ManualCursorGroup.ManualCursor2;

            UpdateControlFromModel(cursorChannelsComboBoxes[0], manualCursor1, NoCursorId, cursorViewSource[0]);
            UpdateControlFromModel(cursorChannelsComboBoxes[1], manualCursor2, NoCursorId, cursorViewSource[1]);
        }

        private void UpdateControlFromModelWithVoltageCursor()
        {
            var voltageCursor1 = Instrument.CursorCollection.VoltageCursorGroup.VoltageCursor1;
            var voltageCursor2 = Instrument.CursorCollection.VoltageCursorGroup.VoltageCursor2;

            UpdateControlFromModel(cursorChannelsComboBoxes[0], voltageCursor1, NoCursorId, cursorViewSource[0]);
            UpdateControlFromModel(cursorChannelsComboBoxes[1], voltageCursor2, NoCursorId, cursorViewSource[1]);
        }

        /// <summary>
        /// Each of these eight writers binds one fixed cursor of one group to
        /// UpdateModelFromControl and then refreshes the instrument so the change takes effect.
        /// </summary>
        private void UpdateTimeCursor1Terminal(ComboBox channelComboBox)
        {
            UpdateModelFromControl(Instrument.CursorCollection.TimeCursorGroup.TimeCursor1, channelComboBox);
            Instrument.Refresh();
        }

        private void UpdateTimeCursor2Terminal(ComboBox channelComboBox)
        {
            UpdateModelFromControl(Instrument.CursorCollection.TimeCursorGroup.TimeCursor2, channelComboBox);
            Instrument.Refresh();
        }

        private void UpdateVoltageCursor1Terminal(ComboBox channelComboBox)
        {
            UpdateModelFromControl(Instrument.CursorCollection.VoltageCursorGroup.VoltageCursor1, channelComboBox);
            Instrument.Refresh();
        }

        private void UpdateVoltageCursor2Terminal(ComboBox channelComboBox)
        {
            UpdateModelFromControl(Instrument.CursorCollection.VoltageCursorGroup.VoltageCursor2, channelComboBox);
            Instrument.Refresh();
        }

        private void UpdateTrackCursor1Terminal(ComboBox channelComboBox)
        {
            UpdateModelFromControl(Instrument.CursorCollection.TrackCursorGroup.ManualCursor1, channelComboBox);
            Instrument.Refresh();
        }

        private void UpdateTrackCursor2Terminal(ComboBox channelComboBox)
        {
            UpdateModelFromControl(Instrument.CursorCollection.TrackCursorGroup.ManualCursor2, channelComboBox);
            Instrument.Refresh();
        }

        private void UpdateManualCursor1Terminal(ComboBox channelComboBox)
        {
            UpdateModelFromControl(Instrument.CursorCollection.ManualCursorGroup.ManualCursor1, channelComboBox);
            Instrument.Refresh();
        }

        private void UpdateManualCursor2Terminal(ComboBox channelComboBox)
        {
            UpdateModelFromControl(Instrument.CursorCollection.ManualCursorGroup.ManualCursor2, channelComboBox);
            Instrument.Refresh();
        }

        /// <summary>
        /// Item shown in a channel combo box. ChannelName is the display text, GroupName drives the
        /// grouping, IsSelectable marks placeholders, and ChannelId is the key matched against the
        /// model's terminal.
        /// </summary>
        private class MsoCursorTerminal
        {
            internal MsoCursorTerminal(CursorTerminalName terminalName, string terminalId, string channelName, string groupName, bool isSelectable)
            {
                TerminalName = terminalName;
                TerminalId = terminalId;
                ChannelName = channelName;
                GroupName = groupName;
                IsSelectable = isSelectable;
            }

            internal static MsoCursorTerminal CreateNoneEnabledMockCursorTerminal(string groupName)
            {
                return new NoneEnabledMockCursorTerminal(groupName);
            }

            public string ChannelName { get; private set; }

            public bool IsSelectable { get; private set; }

            public virtual string ChannelId
            {
                get
                {
                    return GetChannelId(TerminalName, TerminalId);
                }
            }

            public string GroupName { get; private set; }

            internal virtual CursorTerminalName TerminalName { get; private set; }

            internal virtual string TerminalId { get; private set; }
            
            /// <summary>
            /// Only bus terminals append their id, because several buses share the one SoftwareBus
            /// terminal name. For example, SoftwareBus with id X gives SoftwareBus:X, while Math0
            /// gives Math0.
            /// </summary>
            internal static string GetChannelId(CursorTerminalName terminalName, string terminalId)
            {
                var id = terminalName.ToString();
                if (terminalName == CursorTerminalName.SoftwareBus)
                {
                    id += ":" + terminalId;
                }
                return id;
            }

            /// <summary>
            /// This class is used by the UI to show the user the groups
            /// that are not selectable, as they represent a group of channels
            /// that all of which are currently marked as disabled.
            /// </summary>
            private class NoneEnabledMockCursorTerminal : MsoCursorTerminal
            {
                internal NoneEnabledMockCursorTerminal(string groupName)
                    : base(CursorTerminalName.Analog0, string.Empty, Strings.NoneEnabled, groupName, false)
                {
                }

                public override string ChannelId
                {
                    get { return string.Empty; }
                }

                internal override string TerminalId
                {
                    get { return string.Empty; }
                }

                internal override CursorTerminalName TerminalName
                {
                    get { throw new InvalidOperationException("This is a none-enabled mock cursor terminal");  }
                }
            }
        }

        /// <summary>
        /// Maps each terminal to the group name shown as its combo box header. Math and FFT
        /// terminals are placed in the analog group, and the order of the entries sets the order of
        /// the placeholders.
        /// </summary>
        IDictionary<CursorTerminalName, string> groupForTerminalName = new Dictionary<CursorTerminalName, string>() 
        {
            {CursorTerminalName.Analog0, Strings.Analog},
            {CursorTerminalName.Analog1, Strings.Analog},
            {CursorTerminalName.Analog2, Strings.Analog},
            {CursorTerminalName.Analog3, Strings.Analog},
            {CursorTerminalName.Reference0, Strings.Reference},
            {CursorTerminalName.Reference1, Strings.Reference},
            {CursorTerminalName.Reference2, Strings.Reference},
            {CursorTerminalName.Reference3, Strings.Reference},
            {CursorTerminalName.Math0, Strings.Analog}, 
            {CursorTerminalName.Math1, Strings.Analog}, 
            {CursorTerminalName.MathFft, Strings.Analog}, 
            {CursorTerminalName.DigitalChannel0, Strings.Digital}, 
            {CursorTerminalName.DigitalChannel1, Strings.Digital}, 
            {CursorTerminalName.DigitalChannel2, Strings.Digital}, 
            {CursorTerminalName.DigitalChannel3, Strings.Digital}, 
            {CursorTerminalName.DigitalChannel4, Strings.Digital}, 
            {CursorTerminalName.DigitalChannel5, Strings.Digital}, 
            {CursorTerminalName.DigitalChannel6, Strings.Digital}, 
            {CursorTerminalName.SoftwareBus, Strings.Buses}
        };

        /// <summary>
        /// Filled in the constructor with one entry per cursor type. A type missing from this map
        /// would make any lookup by ActiveCursorType throw.
        /// </summary>
        IDictionary<CursorType, UpdateCursorMethods> cursorMethodsForCursorType;
        IDictionary<CursorType, IList<string>> supportedGroupsForCursorType = new Dictionary<CursorType, IList<string>>();
        private readonly SettingsAreaControl settingsAreaControl;
        private readonly MsoCursorsSettingsView cursorsSettingsView = new MsoCursorsSettingsView();
        private IList<ComboBox> cursorChannelsComboBoxes;
        /// <summary>
        /// Two collections, one per cursor, reused for the life of the controller.
        /// UpdateControlFromModel clears and refills them rather than replacing them.
        /// </summary>
        private readonly IList<ObservableCollection<MsoCursorTerminal>> cursorViewSource = new List<ObservableCollection<MsoCursorTerminal>>()
        {
            new ObservableCollection<MsoCursorTerminal>(),
            new ObservableCollection<MsoCursorTerminal>()
        };

        /// <summary>
        /// Holds only the current buses' NameAlias handlers, so it can be unregistered as a unit
        /// before it is rebuilt.
        /// </summary>
        private readonly AttributeActionList softwareBusAttributeActionList = new AttributeActionList();

        /// <summary>
        /// Empty id used for every terminal that is not a bus, matching how GetChannelId ignores
        /// the id for those terminals.
        /// </summary>
        private static readonly string NoCursorId = String.Empty;

        /// <summary>
        /// Dispatches on the model's active type, not on the type combo box, so it writes to
        /// whichever cursor group the model currently considers active.
        /// </summary>
        private void OnCursor1TerminalChanged(object sender, RoutedEventArgs e)
        {
            cursorMethodsForCursorType[Instrument.CursorCollection.ActiveCursorType.CurrentValue].UpdateCursor1Terminal((ComboBox)sender);
            Instrument.Refresh();
        }

        private void OnCursor2TerminalChanged(object sender, RoutedEventArgs e)
        {
            cursorMethodsForCursorType[Instrument.CursorCollection.ActiveCursorType.CurrentValue].UpdateCursor2Terminal((ComboBox)sender);
            Instrument.Refresh();
        }

        /// <summary>
        /// Choosing Disabled only clears Enabled and leaves ActiveCursorType unchanged, so picking
        /// a type again restores that type's terminals. For a type entry, Enabled is set first and
        /// then the type.
        /// </summary>
        private void OnCursorTypeChanged(object sender, RoutedEventArgs e)
        {
            ComboBox selectedComboBox = (ComboBox)sender;
            FrameworkElement selectedItem = selectedComboBox.SelectedItem as FrameworkElement;
            if (selectedItem.Tag is bool)
            {
                Instrument.CursorCollection.Enabled.CurrentValue = false;
            }
            else
            {
                Instrument.CursorCollection.Enabled.CurrentValue = true;
                Instrument.CursorCollection.ActiveCursorType.CurrentValue = (CursorType)selectedItem.Tag;
            }

            Instrument.Refresh();
        }
    }
}
