/*
 * Keeps the MSO settings panel's list of software buses in step with the logic analyzer. The
 * constructor registers one controller factory per bus type and installs this object as the
 * analyzer's observer, so each add or remove callback creates or tears down a per-bus feature
 * controller, a list entry, attribute handlers and a hardware observer together.
 * InitializeComponentsInternal binds the list box to the buses collection, seeds it with category
 * headers and the existing buses, and wires the add, enable/disable and remove commands. Selecting
 * an entry swaps which bus controller's handlers are active and shows its view. The dictionaries
 * keyed by the model bus are filled together on add and emptied together on remove, so they must
 * stay in sync.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal sealed class MsoSoftwareBusListFeatureController : MsoLogicAnalyzerSettingsFeatureController, ILogicAnalyzerObserver
    {
        public MsoSoftwareBusListFeatureController(InstrumentController<IMsoInstrument> controller, MsoInstrumentView view, ISoftwareBusController softwareBusGraphController)
            : base(controller)
        {
            View = view;
            // Only SPI, I2C and parallel buses have factories; OnAddSoftwareBus indexes busFactory
            // by bus.BusType, so any other type would raise KeyNotFoundException there. Each
            // lambda casts with as, so a bus not implementing the matching interface reaches its
            // controller as null.
            busFactory.Add(BusType.Spi, new BusControllerFactory(bus => new MsoSpiBusFeatureController(InstrumentController, bus as ISpiBus, softwareBusGraphController)));
            busFactory.Add(BusType.I2c, new BusControllerFactory(bus => new MsoI2cBusFeatureController(InstrumentController, bus as II2cBus, softwareBusGraphController)));
            busFactory.Add(BusType.Parallel, new BusControllerFactory(bus => new MsoParallelBusFeatureController(InstrumentController, bus as IParallelBus, softwareBusGraphController)));

            #pragma warning disable 618 
            // From here on the analyzer reports bus additions and removals through the two
            // explicit ILogicAnalyzerObserver methods below.
            Instrument.LogicAnalyzer.Observer = (ILogicAnalyzerObserver)this;
            #pragma warning restore 618 
        }

        public MsoInstrumentView View { get; private set; }

        void ILogicAnalyzerObserver.OnAddSoftwareBus(ILogicAnalyzer logicAnalyzer, ISoftwareBus bus)
        {
            // The wrapper feeds the list box, and the mapping is what the Enabled and NameAlias
            // handlers and OnRemoveSoftwareBus later look up by model bus.
            ObservableSoftwareBus observableBus = new ObservableSoftwareBus(bus);
            buses.Add(observableBus);
            observableBusForISoftwareBus.Add(bus, observableBus);

            // Components are initialized before handlers. Adding the controller to
            // compositeController makes its main and settings lists and its advanced menu items
            // part of this controller's own.
            MsoSoftwareBusFeatureController newBusController = busFactory[bus.BusType].CreateController(bus);
            newBusController.InitializeComponentsInternal();
            newBusController.InitializeHandlers();
            busControllers.Add(bus, newBusController);
            compositeController.Add(newBusController);
            // Only the first bus becomes current here; later buses become current through the
            // selection change below.
            if (currentBusController == null)
            {
                // First bus added. Cache it as currentBusController.
                currentBusController = newBusController;
            }
            // Observers registered through RegisterSoftwareBusObserver learn of each new bus as it
            // arrives.
            foreach (ISoftwareBusController softwareBusController in softwareBusObservers)
            {
                softwareBusController.AddSoftwareBus(bus);
            }

            // These per-bus lists are kept in actionsAndHandlersForBus so that OnRemoveSoftwareBus
            // can unregister exactly the same lists.
            var attributeActionList = new AttributeActionList();
            var eventCommandList = new EventCommandList(false);
            InitializeAttributeHandlersForBusControl(attributeActionList, eventCommandList, bus);
            actionsAndHandlersForBus.Add(bus, new ModelObjectResponder(attributeActionList, eventCommandList));

            // Since we know this is a post add handler for OnAddSoftwareBus, we can raise 
            // the attribute action and event command list.
            NotifyAddHandlers(attributeActionList, eventCommandList);

            // select the new bus and display its control
            busListSettingsView.BusesListBox.SelectedItem = observableBus;

            // we need to initialize the hardware observers after all of the controls
            // have been initialized because hardware notifications can trigger handlers
            // which assume (erroneously) other controls have been initialized.
            SetBusObserver(bus, newBusController);
        }

        /// <summary>
        /// Undoes OnAddSoftwareBus. The hardware observer is cleared first, so no bus notification
        /// reaches a controller that is being dismantled.
        /// </summary>
        void ILogicAnalyzerObserver.OnRemoveSoftwareBus(ILogicAnalyzer logicAnalyzer, ISoftwareBus bus)
        {
            // get the associated BusController
            MsoSoftwareBusFeatureController busController = busControllers[bus];
            ClearBusObserver(bus, busController);

            // remove the entry from the bus list
            ObservableSoftwareBus observableBus = observableBusForISoftwareBus[bus];
            // Every structure that OnAddSoftwareBus filled is emptied here; removing from buses
            // also takes the entry out of the list box.
            busControllers.Remove(bus);
            compositeController.Remove(busController);
            buses.Remove(observableBus);
            observableBusForISoftwareBus.Remove(bus);
            foreach (ISoftwareBusController softwareBusController in softwareBusObservers)
            {
                softwareBusController.RemoveSoftwareBus(bus);
            }

            // get the attributes, handlers and eventCommands from the collection of controls we're about to remove
            ModelObjectResponder response = actionsAndHandlersForBus[bus];

            // remove the attribute and event handlers
            NotifyRemoveHandlers(response.AttributeActionList, response.EventCommandList);
            // The entry is dropped only after its lists have been passed to NotifyRemoveHandlers.
            actionsAndHandlersForBus.Remove(bus);

            // remove observers for the sub-control on the parent
            NotifyRemoveMainHandlers(busController);
            NotifyRemoveSettingsHandlers(busController);

            // Select a digital bus after this one has been removed
            ChooseSelectedIndexAfterDelete();
        }

        /// <summary>
        /// Gathers the Enabled and NameAlias handlers for every bus the analyzer already holds, the
        /// list box's selection event and the child controllers' main lists. The handlers look up
        /// observableBusForISoftwareBus only when they run, so InitializeBusList must have filled
        /// it by then.
        /// </summary>
        protected override void CollectMainAttributesAndEventsLists(out AttributeActionList attributeActionList, out EventCommandList eventCommandList)
        {
            attributeActionList = new AttributeActionList();
            eventCommandList = new EventCommandList(false);
            // Initialize Digital Buses
            for (Int32 busIndex = 0; busIndex < Instrument.LogicAnalyzer.SoftwareBuses.Count; busIndex++)
            {
                ISoftwareBus bus = Instrument.LogicAnalyzer.SoftwareBuses[busIndex];
                InitializeAttributeHandlersForBusControl(attributeActionList, eventCommandList, bus);
            }
            // Selection changes drive UpdateDetailView, which swaps the active bus controller.
            eventCommandList.Add(RegisterEventCommand.CreateSelectionChangedEventCommand(((Selector)busListSettingsView.BusesListBox), OnBusesListBoxSelectionChanged));

            // Collect attribute handlers for the child controllers
            attributeActionList.Add(compositeController.MainAttributeActionList);
            eventCommandList.Add(compositeController.MainEventCommandList);
        }

        /// <summary>
        /// Only the child controllers supply settings handlers; the list itself contributes none.
        /// </summary>
        protected override void CollectSettingsAttributesAndEventsLists(out AttributeActionList attributeActionList, out EventCommandList eventCommandList)
        {
            attributeActionList = new AttributeActionList();
            eventCommandList = new EventCommandList(false);

            // Collect attribute handlers for the children controllers
            attributeActionList.Add(compositeController.SettingsAttributeActionList);
            eventCommandList.Add(compositeController.SettingsEventCommandList);

            // No event handler required
        }

        /// <summary>
        /// The list view is the settings surface; each bus's own view is shown inside its
        /// DetailPresenter.
        /// </summary>
        public override FrameworkElement SettingsView
        {
            get
            {
                return busListSettingsView;
            }
        }

        /// <summary>
        /// Menu items come entirely from the child bus controllers.
        /// </summary>
        public override ReadOnlyCollection<Control> CollectAdvancedSettingsMenuItems()
        {
            return compositeController.CollectAdvancedSettingsMenuItems();
        }

        public override void InitializeComponentsInternal()
        {
            // The list box shows buses through this view source, so later changes to buses appear
            // without rebinding.
            CollectionViewSource collectionViewSource = (CollectionViewSource)busListSettingsView.Resources["collectionViewSource"];
            collectionViewSource.Source = buses;

            InitializeBusList();
            // Despite its name, the flag is true when the analyzer has at least one bus; that case
            // selects index 0, and an empty analyzer gets -1, meaning no selection.
            Boolean noBusSelected = Instrument.LogicAnalyzer.SoftwareBuses.Count > 0;
            busListSettingsView.BusesListBox.SelectedIndex = noBusSelected ? 0 : -1;

            // The child controllers are initialized after the list has been populated.
            compositeController.InitializeComponentsInternal();

            // Adding depends on AreBusesExhausted; enabling, disabling and removing are always
            // allowed.
            busListSettingsView.CommandBindings.Add(new CommandBinding(MsoCommands.AddMsoBus, AddMsoBusExecuted, AddMsoBusCanExecute));
            busListSettingsView.CommandBindings.Add(new CommandBinding(MsoCommands.EnableDisableMsoBus, EnableDisableMsoBusExecuted, MsoCommands.CommandCanAlwaysExecute));
            busListSettingsView.CommandBindings.Add(new CommandBinding(MsoCommands.RemoveMsoBus, RemoveMsoBusExecuted, MsoCommands.CommandCanAlwaysExecute));
        }

        /// <summary>
        /// Add a parallel, SPI, or I2C software bus.
        /// </summary>
        private void AddMsoBusExecuted(object target, ExecutedRoutedEventArgs e)
        {
            // The parameter is the list's group for one bus type. Only the first item's BusType is
            // used, so that item may be a header or a bus.
            CollectionViewGroup collectionViewGroup = (CollectionViewGroup)e.Parameter;
            ObservableSoftwareBus observableBus = (ObservableSoftwareBus)collectionViewGroup.Items[0];
            ISoftwareBus newBus = observableBus.GetModelObject();
            // Only the type is passed; the analyzer creates the bus itself.
            Instrument.UpdateHardwareWithAction(() => Instrument.LogicAnalyzer.AddSoftwareBus(newBus.BusType), false);

            SfpAnalytics.Instance.CreatedSoftwareBus(newBus.BusType);
            SfpAnalytics.Instance.UsedLogicAnalyzer();
        }

        /// <summary>
        /// Checks if another software bus can be added.
        /// </summary>
        private void AddMsoBusCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Once the analyzer reports its buses exhausted, the add command is disabled.
            e.CanExecute = !Instrument.LogicAnalyzer.AreBusesExhausted.CurrentValue;
        }

        private void OnBusesListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ObservableSoftwareBus observableBus = (ObservableSoftwareBus)busListSettingsView.BusesListBox.SelectedItem;
            // Category headers have no controller in busControllers, so selecting one, or clearing
            // the selection, empties the detail area instead.
            if (observableBus == null || observableBus.GetModelObject() is SoftwareBusCategoryHeader)
            {
                busListSettingsView.DetailPresenter.Content = null;
                return;
            }
            UpdateDetailView(observableBus.GetModelObject());
        }

        private void EnableDisableMsoBusExecuted(object target, ExecutedRoutedEventArgs e)
        {
            // The checkbox that raised the command supplies the new enabled state, while the
            // parameter supplies the bus.
            ObservableSoftwareBus observableBus = e.Parameter as ObservableSoftwareBus;
            Boolean newEnabled = ((CheckBox)e.OriginalSource).IsChecked.Value;
            ISoftwareBus bus = observableBus.GetModelObject();
            Instrument.UpdateHardwareWithAction(() => Instrument.LogicAnalyzer.SetSignalEnabled((IMsoDigitalSignal)bus, newEnabled), false);
            if (newEnabled)
            {
                SfpAnalytics.Instance.UsedLogicAnalyzer();
            }
        }

        /// <summary>
        /// Only the selected bus's controller keeps main and settings handlers registered.
        /// Switching removes the previous controller's handlers before adding those of the new one,
        /// then shows its BusView. The bus must already be in busControllers.
        /// </summary>
        private void UpdateDetailView(ISoftwareBus softwareBus)
        {
            if (currentBusController != null)
            {
                NotifyRemoveMainHandlers(this.currentBusController);
                NotifyRemoveSettingsHandlers(this.currentBusController);
            }
            currentBusController = busControllers[softwareBus];
            NotifyAddMainHandlers(this.currentBusController);
            NotifyAddSettingsHandlers(this.currentBusController);
            busListSettingsView.DetailPresenter.Content = currentBusController.BusView;
        }

        /// <summary>
        /// Rebuilds the list as three category headers, I2C, parallel and SPI, followed by one
        /// wrapper per existing bus, recording each wrapper for later lookup by model bus.
        /// </summary>
        private void InitializeBusList()
        {
            buses.Clear();

            buses.Add(new ObservableSoftwareBus(
                          new SoftwareBusCategoryHeader(BusType.I2c)));
            buses.Add(new ObservableSoftwareBus(
                          new SoftwareBusCategoryHeader(BusType.Parallel)));
            buses.Add(new ObservableSoftwareBus(
                          new SoftwareBusCategoryHeader(BusType.Spi)));

            foreach (ISoftwareBus bus in Instrument.LogicAnalyzer.SoftwareBuses)
            {
                ObservableSoftwareBus observableBus = new ObservableSoftwareBus(bus);
                buses.Add(observableBus);
                observableBusForISoftwareBus.Add(bus, observableBus);
            }
        }

        /// <summary>
        /// A null bus adds nothing. Otherwise, each change to the bus's enabled history or name
        /// alias raises a property change on its wrapper, so the list row refreshes. The dictionary
        /// lookup happens when the handler runs, not when it is registered.
        /// </summary>
        private void InitializeAttributeHandlersForBusControl(AttributeActionList attributeActionList, EventCommandList eventCommandList, ISoftwareBus bus)
        {
            if (bus != null)
            {
                attributeActionList.Add(
                    ((IMsoDigitalSignal)bus).EnabledHistory,
                    () => observableBusForISoftwareBus[bus].NotifyPropertyChanged(() => observableBusForISoftwareBus[bus].Enabled));

                attributeActionList.Add(
                    ((IMsoBus)bus).NameAlias,
                    () => observableBusForISoftwareBus[bus].NotifyPropertyChanged(() => observableBusForISoftwareBus[bus].NameAlias));
            }
        }

        /// <summary>
        /// The list is not edited here; it changes in OnRemoveSoftwareBus.
        /// </summary>
        private void RemoveMsoBusExecuted(object target, ExecutedRoutedEventArgs e)
        {
            ObservableSoftwareBus observableBus = e.Parameter as ObservableSoftwareBus;

            // Remove the bus from the instrument; this causes an OnRemoveSoftwareBus to occur.
            ISoftwareBus bus = observableBus.GetModelObject();
            Instrument.UpdateHardwareWithAction(() => Instrument.LogicAnalyzer.RemoveSoftwareBus(bus), false);
        }

        /// <summary>
        /// Clamps the old index to the shortened list and walks back past headers to the nearest
        /// bus. For example, with 5 items and index 5, it starts at 4; if item 4 is a header and
        /// item 3 a bus, it selects 3. If only headers lie before it, the index reaches -1 and the
        /// selection clears.
        /// </summary>
        private void ChooseSelectedIndexAfterDelete()
        {
            int index = busListSettingsView.BusesListBox.SelectedIndex;
            if (index >= busListSettingsView.BusesListBox.Items.Count)
            {
                index = busListSettingsView.BusesListBox.Items.Count - 1;
            }

            while (index > -1)
            {
                ObservableSoftwareBus observableBus = (ObservableSoftwareBus)busListSettingsView.BusesListBox.Items[index];
                if (observableBus.GetModelObject() is SoftwareBusCategoryHeader)
                {
                    index--;
                    continue;
                }
                else break;
            }

            busListSettingsView.BusesListBox.SelectedIndex = index;
        }

        /// <summary>
        /// Only parallel and SPI buses get a hardware observer; an I2C bus gets none. The casts
        /// require the matching controller to implement that bus's observer interface.
        /// </summary>
        private void SetBusObserver(ISoftwareBus bus, MsoSoftwareBusFeatureController busController)
        {
            if (bus is IParallelBus)
            {
                ((IParallelBus)bus).Observer = (IParallelBusObserver)busController;
            }
            else if (bus is ISpiBus)
            {
                ((ISpiBus)bus).Observer = ((ISpiBusObserver)busController);
            }
        }

        /// <summary>
        /// Mirrors SetBusObserver, detaching the same two bus kinds.
        /// </summary>
        private void ClearBusObserver(ISoftwareBus bus, MsoSoftwareBusFeatureController busController)
        {
            if (bus is IParallelBus)
            {
                ((IParallelBus)bus).Observer = null;
            }
            else if (bus is ISpiBus)
            {
                ((ISpiBus)bus).Observer = null;
            }
        }

        /// <summary>
        /// Observers receive AddSoftwareBus and RemoveSoftwareBus calls only for changes made after
        /// they register; buses that already exist are not replayed.
        /// </summary>
        internal void RegisterSoftwareBusObserver(ISoftwareBusController observer)
        {
            softwareBusObservers.Add(observer);
        }

        internal void UnregisterSoftwareBusObserver(ISoftwareBusController observer)
        {
            softwareBusObservers.Remove(observer);
        }

        /// <summary>
        /// Holds the controller whose handlers are active and whose view is displayed, or null
        /// before any bus has been added.
        /// </summary>
        private MsoSoftwareBusFeatureController currentBusController;
        /// <summary>
        /// Aggregates every per-bus controller, so their handler lists and menu items are collected
        /// in one place.
        /// </summary>
        private CompositeFeatureController compositeController = new CompositeFeatureController();

        private MsoSoftwareBusListSettingsView busListSettingsView = new MsoSoftwareBusListSettingsView();

        /// <summary>
        /// Each factory receives the model bus and returns its feature controller.
        /// </summary>
        private delegate MsoSoftwareBusFeatureController CreateControllerDelegate(ISoftwareBus bus);
        private sealed class BusControllerFactory
        {
            public BusControllerFactory(CreateControllerDelegate createController)
            {
                CreateController = createController;
            }
            public CreateControllerDelegate CreateController { get; private set; }
        }
        private readonly Dictionary<BusType, BusControllerFactory> busFactory = new Dictionary<BusType, BusControllerFactory>();
        private readonly Dictionary<ISoftwareBus, MsoSoftwareBusFeatureController> busControllers = new Dictionary<ISoftwareBus, MsoSoftwareBusFeatureController>();

        private sealed class ModelObjectResponder
        {
            internal ModelObjectResponder(AttributeActionList attributeActionList, EventCommandList eventCommandList)
            {
                AttributeActionList = attributeActionList;
                EventCommandList = eventCommandList;
            }

            internal AttributeActionList AttributeActionList { get; private set; }
            internal EventCommandList EventCommandList { get; private set; }
        }
        /// <summary>
        /// Holds each bus's Enabled and NameAlias handler lists from OnAddSoftwareBus, so that
        /// removal unregisters the same instances.
        /// </summary>
        private readonly Dictionary<ISoftwareBus, ModelObjectResponder> actionsAndHandlersForBus = new Dictionary<ISoftwareBus, ModelObjectResponder>();

        private readonly IList<ISoftwareBusController> softwareBusObservers = new List<ISoftwareBusController>();

        #region Observables
        /// <summary>
        /// Holds the category headers and bus wrappers shown in the list, in insertion order.
        /// </summary>
        private ObservableCollection<ObservableSoftwareBus> buses = new ObservableCollection<ObservableSoftwareBus>();
        private Dictionary<ISoftwareBus, ObservableSoftwareBus> observableBusForISoftwareBus = new Dictionary<ISoftwareBus, ObservableSoftwareBus>();
        #endregion
    }
}
