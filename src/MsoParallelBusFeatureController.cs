/*
 * Lets the user build a parallel bus from the logic analyzer's digital channels by moving them
 * between an available list and an ordered configured list, and lets them reorder, reverse or
 * remove configured channels. Each model channel from a non-advanced hardware bus gets one
 * observable wrapper, kept in a dictionary so both lists and the name-alias refresh share the same
 * instance. Button handlers change only the bus model, inside Instrument.UpdateHardwareWithAction.
 * The two collections are resynchronized from the model in OnDigitalChannelsChanged, which also
 * refreshes the bus graph. Button enabled states are recomputed whenever either list's selection
 * or contents change.
 */
namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using NationalInstruments.SoftFrontPanel.Controls;
    using NationalInstruments.SoftFrontPanel.Model;
    using NationalInstruments.SoftFrontPanel.SoftwareBuses;

    /// <summary>
    /// This class provides all of the UI logic and hardware interaction for a parallel bus.
    /// </summary>
    internal sealed class MsoParallelBusFeatureController : MsoSoftwareBusFeatureController, IParallelBusObserver
    {
        /// <summary>
        /// A view of the parallel bus settings.
        /// </summary>
        private readonly MsoParallelBusSettingsView parallelSettingsView = new MsoParallelBusSettingsView();

        /// <summary>
        /// A mapping of the digital channels in the MSO to the observable digital channels.
        /// </summary>
        private readonly Dictionary<IMsoDigitalChannel, ObservableMsoDigitalChannel> observableMsoDigitalChannelForIMsoDigitalChannel = new Dictionary<IMsoDigitalChannel, ObservableMsoDigitalChannel>();

        /// <summary>
        /// A collection of the non-configured channels, shown to the user.
        /// </summary>
        private readonly ObservableCollection<ObservableMsoDigitalChannel> availableChannels = new ObservableCollection<ObservableMsoDigitalChannel>();

        /// <summary>
        /// A collection of the configured bus, shown to the user.
        /// </summary>
        private readonly ObservableCollection<ObservableMsoDigitalChannel> configuredBus = new ObservableCollection<ObservableMsoDigitalChannel>();

        /// <summary>
        /// Initializes a new instance of the MsoParallelBusFeatureController class.
        /// </summary>
        /// <param name="instrumentController">The InstrumentController for the MSO with this configuration.</param>
        /// <param name="bus">The parallel bus configuration.</param>
        /// <param name="busGraphController">The BusGraphController for updating the graph.</param>
        public MsoParallelBusFeatureController(
            InstrumentController<IMsoInstrument> instrumentController,
            IParallelBus bus,
            ISoftwareBusController busGraphController)
            : base(instrumentController, bus, busGraphController)
        {
            // SetupMenu must run first because it fills the wrapper dictionary and binds the list
            // boxes, and the two enable-state calls that follow read those list boxes' selections
            // and items.
            this.SetupMenu();
            this.SetAddButtonIsEnabled();
            this.SetConfiguredBusButtonsAreEnabled();
        }

        /// <summary>
        /// Gets the view of the bus.
        /// </summary>
        public override FrameworkElement BusView
        {
            get { return this.parallelSettingsView; }
        }

        /// <summary>
        /// Gets the textbox for the bus name.
        /// </summary>
        protected override TextBox BusNameTextBox
        {
            get { return this.parallelSettingsView.NameTextBox; }
        }

        /// <summary>
        /// Gets the combo box for the data display.
        /// </summary>
        protected override ComboBox DataDisplayComboBox
        {
            get { return this.parallelSettingsView.DataFormatComboBox; }
        }

        /// <summary>
        /// This relies on the constructor having passed an IParallelBus to the base class; the cast
        /// would throw if Bus held any other kind of bus.
        /// </summary>
        private IParallelBus ParallelBus
        {
            get
            {
                return (IParallelBus) this.Bus;
            }
        }

        /// <summary>
        /// Rebuilds configuredBus to match the model's channel order and moves dropped channels
        /// back to availableChannels. Every channel in the bus must have a wrapper from SetupMenu,
        /// or the dictionary lookup throws KeyNotFoundException.
        /// </summary>
        void IParallelBusObserver.OnDigitalChannelsChanged(IParallelBus parallelBus)
        {
            var i = 0;
            var modelChannels = parallelBus.DigitalChannels.ToList();
            modelChannels.Reverse(); // To get MSB to go to the top of the list
            // i is never changed, so every channel is inserted at index 0, and walking the
            // reversed list leaves the bus channels at the front in model order. For example,
            // model [A, B, C] is walked as C, B, A, which gives [C], then [B, C], then [A, B, C].
            foreach (var modelChannel in modelChannels)
            {
                var observableChannel = this.observableMsoDigitalChannelForIMsoDigitalChannel[modelChannel];
                // Removing the wrapper from both lists before inserting it keeps it in exactly one
                // place, whether it was available, configured, or configured at another position.
                this.configuredBus.Remove(observableChannel);
                this.availableChannels.Remove(observableChannel);
                this.configuredBus.Insert(i, observableChannel);
            }

            // This loop iterates over a snapshot because its body removes from configuredBus, and
            // changing an ObservableCollection while enumerating it throws.
            var configuredBusCopy = this.configuredBus.ToList();
            foreach (var observableChannel in configuredBusCopy)
            {
                var modelChannel = observableChannel.GetModelObject();
                // Channels still in configuredBus but no longer in the model have left the bus, so
                // they are appended to the end of availableChannels rather than placed in sorted
                // position.
                if (!parallelBus.DigitalChannels.Contains(modelChannel))
                {
                    this.configuredBus.Remove(observableChannel);
                    this.availableChannels.Add(observableChannel);
                }
            }

            // Redraws the bus graph once the lists reflect the new channel set.
            this.BusGraphController.UpdateSoftwareBus(parallelBus);
        }

        /// <summary>
        /// Collects any bus-specific attributes and events to be added to the list.
        /// </summary>
        /// <param name="attributeActionList">Any bus-specific attributes to be added to the list.</param>
        /// <param name="eventCommandList">Any bus-specific events to be added to the list.</param>
        protected override void CollectBusSpecificAttributesAndEventsLists(
            out AttributeActionList attributeActionList,
            out EventCommandList eventCommandList)
        {
            attributeActionList = new AttributeActionList();
            eventCommandList = new EventCommandList(false);

            // Registers a NameAlias action for every hardware channel, including channels on
            // advanced buses, which SetupMenu never wraps; the ContainsKey check skips those so
            // the indexer does not throw.
            foreach (var bus in this.Instrument.LogicAnalyzer.HardwareBuses)
            {
                foreach (var channel in bus.DigitalChannels)
                {
                    // Gives each lambda its own copy of the channel, so each lambda refreshes the
                    // channel it was registered for.
                    var currentChannel = channel;
                    attributeActionList.Add(
                        currentChannel.NameAlias,
                        () =>
                        {
                            if (this.observableMsoDigitalChannelForIMsoDigitalChannel
                                .ContainsKey(currentChannel))
                            {
                                // Raising PropertyChanged for NameAlias on the shared wrapper lets
                                // whichever list box holds that instance redisplay the renamed
                                // channel.
                                this.observableMsoDigitalChannelForIMsoDigitalChannel[
                                    currentChannel].NotifyPropertyChanged(
                                        () =>
                                            this.observableMsoDigitalChannelForIMsoDigitalChannel[currentChannel].NameAlias);
                            }
                        });
                }
            }

            // The click handlers change the bus, while the selection and collection handlers below
            // only recompute which buttons are enabled.
            eventCommandList.Add(
                RegisterEventCommand.CreateClickEventCommand(
                    this.parallelSettingsView.AddButton,
                    this.OnAddButtonClicked));
            eventCommandList.Add(
                RegisterEventCommand.CreateClickEventCommand(
                    this.parallelSettingsView.RemoveButton,
                    this.OnRemoveButtonClicked));
            eventCommandList.Add(
                RegisterEventCommand.CreateClickEventCommand(
                    this.parallelSettingsView.UpButton,
                    this.OnUpButtonClicked));
            eventCommandList.Add(
                RegisterEventCommand.CreateClickEventCommand(
                    this.parallelSettingsView.DownButton,
                    this.OnDownButtonClicked));
            eventCommandList.Add(
                RegisterEventCommand.CreateClickEventCommand(
                    this.parallelSettingsView.ReverseLineOrderButton,
                    this.OnReverseLinesButtonClicked));
            eventCommandList.Add(
                RegisterEventCommand.CreateSelectionChangedEventCommand(
                    this.parallelSettingsView.AvailableChannelsListBox,
                    this.OnAvailableChannelsSelectionChanged));
            eventCommandList.Add(
                RegisterEventCommand.CreateSelectionChangedEventCommand(
                    this.parallelSettingsView.ConfiguredBusListBox,
                    this.OnConfiguredListBoxSelectionChanged));
            // Collection-change hooks are needed because OnDigitalChannelsChanged changes list
            // contents without raising a selection event, and the Up, Down and Reverse states
            // depend on item positions and counts.
            eventCommandList.Add(
                RegisterEventCommand.CreateCollectionChangedEventCommand(
                    this.configuredBus,
                    this.OnConfiguredBusCollectionChanged));
            eventCommandList.Add(
                RegisterEventCommand.CreateCollectionChangedEventCommand(
                    this.availableChannels,
                    this.OnAvailableChannelsCollectionChanged));
        }

        private void OnAddButtonClicked(object sender, RoutedEventArgs e)
        {
            if (this.parallelSettingsView.AvailableChannelsListBox.SelectedIndex != -1)
            {
                // Sorting by displayed position makes channels join the bus in top-to-bottom order
                // rather than in the order they were clicked.
                var itemsToAdd = this.GetSortedAsShownSelectedItems(
                    this.parallelSettingsView.AvailableChannelsListBox);
                // Only the model changes here; availableChannels and configuredBus are updated in
                // OnDigitalChannelsChanged.
                this.Instrument.UpdateHardwareWithAction(
                    () =>
                    {
                        foreach (var observableChannel in itemsToAdd)
                        {
                            var modelObject = observableChannel.GetModelObject();
                            this.ParallelBus.AddDataChannel(modelObject);
                        }
                    },
                    false);
                SfpAnalytics.Instance.UsedLogicAnalyzer();
            }
        }

        private void OnRemoveButtonClicked(object sender, RoutedEventArgs e)
        {
            if (this.parallelSettingsView.ConfiguredBusListBox.SelectedIndex != -1)
            {
                // Copies the selection into a list before the bus changes, because removing
                // channels would alter the ListBox's live SelectedItems while it was being
                // enumerated.
                var selectedItems =
                    this.parallelSettingsView.ConfiguredBusListBox.SelectedItems
                        .Cast<ObservableMsoDigitalChannel>().ToList();
                this.Instrument.UpdateHardwareWithAction(
                    () =>
                    {
                        foreach (var observableChannel in selectedItems)
                        {
                            var modelObject = observableChannel.GetModelObject();
                            this.ParallelBus.RemoveDataChannel(modelObject);
                        }
                    },
                    false);
                SfpAnalytics.Instance.UsedLogicAnalyzer();
            }
        }

        /// <summary>
        /// Reversing needs no selection check, because the button is enabled whenever the
        /// configured list holds more than one item.
        /// </summary>
        private void OnReverseLinesButtonClicked(object sender, RoutedEventArgs e)
        {
            this.Instrument.UpdateHardwareWithAction(
                () => this.ParallelBus.ReverseDataChannels(),
                false);
            SfpAnalytics.Instance.UsedLogicAnalyzer();
        }

        private void OnUpButtonClicked(object sender, RoutedEventArgs e)
        {
            this.MoveItems(Direction.Up);
        }

        private void OnDownButtonClicked(object sender, RoutedEventArgs e)
        {
            this.MoveItems(Direction.Down);
        }

        /// <summary>
        /// Moves every selected channel one step up or down as a block; if any selected channel is
        /// already at the edge, nothing moves.
        /// </summary>
        private void MoveItems(Direction direction)
        {
            if (this.parallelSettingsView.ConfiguredBusListBox.SelectedIndex != -1)
            {
                SfpAnalytics.Instance.UsedLogicAnalyzer();
                var selectedItems =
                    this.GetSortedAsShownSelectedItems(
                        this.parallelSettingsView.ConfiguredBusListBox);
                var selectedModelObjects = new List<IMsoDigitalChannel>();
                foreach (var observableChannel in selectedItems)
                {
                    selectedModelObjects.Add(observableChannel.GetModelObject());
                }

                // Moving down handles the bottom-most channel first and moving up handles the
                // top-most first, so each channel moves into a slot the previous move has already
                // cleared.
                if (direction == Direction.Down)
                {
                    selectedModelObjects.Reverse();
                }

                this.Instrument.UpdateHardwareWithAction(
                    () =>
                    {
                        var channelToIndexMap =
                            new Dictionary<IMsoDigitalChannel, int>();
                        foreach (var channel in selectedModelObjects)
                        {
                            // The target index comes from the channel's position before any
                            // channel in this call has moved, and is then clamped to the list's
                            // bounds.
                            var currentIndex =
                                this.ParallelBus.DigitalChannels.IndexOf(
                                    channel);
                            int newIndex;
                            if (direction == Direction.Up)
                            {
                                newIndex = currentIndex - 1;
                                newIndex = Math.Max(0, newIndex);
                            }
                            else
                            {
                                newIndex = currentIndex + 1;
                                newIndex = Math.Min(
                                    this.ParallelBus.DigitalChannels
                                        .Count - 1,
                                    newIndex);
                            }

                            if (newIndex != currentIndex)
                            {
                                channelToIndexMap.Add(
                                    channel,
                                    newIndex);
                            }
                        }

                        // Channels move only if none was clamped, which keeps the block's spacing
                        // unchanged. For example, with bus [A, B, C, D], B and C selected and Up
                        // pressed, the map is {B:0, C:1}; applied in the order added, B moves to 0
                        // giving [B, A, C, D], then C moves to 1 giving [B, C, A, D]. If A and B
                        // are selected, A is clamped at 0, the map has one entry, and the bus is
                        // left unchanged.
                        if (channelToIndexMap.Count
                            == selectedModelObjects.Count)
                        {
                            channelToIndexMap.ForEach(
                                channelWithIndex =>
                            {
                                this.ParallelBus.RemoveDataChannel(channelWithIndex.Key);
                                this.ParallelBus.InsertDataChannel(channelWithIndex.Key, channelWithIndex.Value);
                            });
                        }

                        // Reselects the same wrappers after the move so the user can press Up or
                        // Down again without selecting the channels again.
                        this.parallelSettingsView.ConfiguredBusListBox.SelectedItems.Clear();
                        foreach (var item in selectedItems)
                        {
                            this.parallelSettingsView.ConfiguredBusListBox.SelectedItems.Add(item);
                        }
                    },
                    false);
            }
        }

        private void OnConfiguredListBoxSelectionChanged(
            object sender,
            SelectionChangedEventArgs e)
        {
            this.SetConfiguredBusButtonsAreEnabled();
        }

        private void OnAvailableChannelsSelectionChanged(
            object sender,
            SelectionChangedEventArgs e)
        {
            this.SetAddButtonIsEnabled();
        }

        private void OnConfiguredBusCollectionChanged(
            object sender,
            NotifyCollectionChangedEventArgs e)
        {
            this.SetConfiguredBusButtonsAreEnabled();
        }

        private void OnAvailableChannelsCollectionChanged(
            object sender,
            NotifyCollectionChangedEventArgs e)
        {
            this.SetAddButtonIsEnabled();
        }

        private void SetAddButtonIsEnabled()
        {
            this.parallelSettingsView.AddButton.IsEnabled =
                this.parallelSettingsView.AvailableChannelsListBox
                    .SelectedIndex != -1;
        }

        /// <summary>
        /// With no selection, Up, Down and Remove are all disabled.
        /// </summary>
        private void SetConfiguredBusButtonsAreEnabled()
        {
            if (this.parallelSettingsView.ConfiguredBusListBox.SelectedIndex == -1)
            {
                this.parallelSettingsView.DownButton.IsEnabled = false;
                this.parallelSettingsView.UpButton.IsEnabled = false;
                this.parallelSettingsView.RemoveButton.IsEnabled = false;
            }
            else
            {
                this.parallelSettingsView.RemoveButton.IsEnabled =
                    this.parallelSettingsView.ConfiguredBusListBox.SelectedItems.Count
                    <= this.parallelSettingsView.ConfiguredBusListBox.Items.Count;
                // min starts at the item count and max at 0, so the first selected index replaces
                // one or both; they end as the top-most and bottom-most selected positions.
                var min = this.parallelSettingsView.ConfiguredBusListBox.Items
                    .Count;
                var max = 0;
                foreach (
                    var currentChannel in
                        this.parallelSettingsView.ConfiguredBusListBox
                            .SelectedItems)
                {
                    var i = this.parallelSettingsView.ConfiguredBusListBox
                        .Items.IndexOf(currentChannel);
                    if (i < min)
                    {
                        min = i;
                    }

                    if (i > max)
                    {
                        max = i;
                    }
                }

                // This matches MoveItems' all-or-nothing rule: Up is enabled only when the
                // top-most selected item is not at index 0, and Down only when the bottom-most is
                // not last. For example, with four items and indices 1 and 3 selected, min is 1
                // and max is 3, so Up is enabled and Down is not.
                this.parallelSettingsView.UpButton.IsEnabled = min > 0;
                this.parallelSettingsView.DownButton.IsEnabled = max
                                                                 < this
                                                                     .parallelSettingsView
                                                                     .ConfiguredBusListBox
                                                                     .Items
                                                                     .Count
                                                                 - 1;
            }

            // Reverse depends only on the item count, since reversing zero or one channel changes
            // nothing.
            this.parallelSettingsView.ReverseLineOrderButton.IsEnabled =
                this.parallelSettingsView.ConfiguredBusListBox.Items.Count > 1;
        }

        /// <summary>
        /// ListBox.SelectedItems holds items in the order they were selected, and this method
        /// returns them in display order instead. For example, selecting index 3 and then index 1
        /// returns the item at 1 followed by the item at 3.
        /// </summary>
        private List<ObservableMsoDigitalChannel> GetSortedAsShownSelectedItems(
            ListBox listBox)
        {
            var indexToItemList =
                new List<Tuple<int, ObservableMsoDigitalChannel>>();
            foreach (ObservableMsoDigitalChannel observableChannel in listBox
                .SelectedItems)
            {
                indexToItemList.Add(
                    new Tuple<int, ObservableMsoDigitalChannel>(
                        listBox.Items.IndexOf(observableChannel),
                        observableChannel));
            }

            indexToItemList.Sort(
                (a, b) => a.Item1.CompareTo(b.Item1));

            var sortedItems =
                new List<ObservableMsoDigitalChannel>();
            foreach (var tuple in indexToItemList)
            {
                sortedItems.Add(tuple.Item2);
            }

            return sortedItems;
        }

        /// <summary>
        /// Creates wrappers for every channel of the non-advanced hardware buses, in name order,
        /// and splits them between the two lists.
        /// </summary>
        private void SetupMenu()
        {
            var allChannels = new List<IMsoDigitalChannel>();
            foreach (var b in this.Instrument.LogicAnalyzer.HardwareBuses)
            {
                if (!b.Advanced)
                {
                    foreach (var channel in b.DigitalChannels)
                    {
                        allChannels.Add(channel);
                    }
                }
            }

            var sortedChannels = this.SortDigitalChannels(allChannels);
            foreach (var digitalChannel in sortedChannels)
            {
                var observableDigitalChannel =
                    new ObservableMsoDigitalChannel(digitalChannel);
                this.observableMsoDigitalChannelForIMsoDigitalChannel.Add(
                    observableDigitalChannel.GetModelObject(),
                    observableDigitalChannel);

                // Available channels are added in sorted order, while configured channels are
                // added afterwards in the bus's own order.
                if (!this.ParallelBus.DigitalChannels.Contains(
                    digitalChannel))
                {
                    this.availableChannels.Add(observableDigitalChannel);
                }
            }

            foreach (
                var modelChannel in this.ParallelBus.DigitalChannels)
            {
                var observableChannel =
                    this.observableMsoDigitalChannelForIMsoDigitalChannel[
                        modelChannel];
                this.configuredBus.Add(observableChannel);
            }

            this.parallelSettingsView.ConfiguredBusListBox.ItemsSource = this
                .configuredBus;

            // The available list reaches its list box through the view's "collectionViewSource"
            // resource, not through an ItemsSource set here.
            var viewSource = this.parallelSettingsView.Resources["collectionViewSource"]
                as CollectionViewSource;
            viewSource.Source = this.availableChannels;
        }

        private IEnumerable<IMsoDigitalChannel> SortDigitalChannels(
            IEnumerable<IMsoDigitalChannel> unsortedList)
        {
            // OrderBy is stable, so channels with equal names keep the order in which the buses
            // listed them.
            return unsortedList.OrderBy(m => m.DigitalChannelName);
        }

        /// <summary>
        /// Tells MoveItems which way to shift the selected block and which end to clamp against.
        /// </summary>
        private enum Direction
        {
            Up,

            Down
        }
    }
}
