/*
 * Builds the digital (logic analyzer) settings panel of the MSO instrument view and hands each of
 * its tabs to a sub-controller. The constructor maps every DigitalMenuItem to a sub-controller,
 * then adds one tab for each menu item the instrument reports as supported, showing that
 * sub-controller's SettingsView. InitializeComponentsInternal puts the tab view into the shared
 * settings area and initializes the supported sub-controllers. The Collect methods merge the
 * sub-controllers' attribute and event lists into this controller's own lists. Tabs,
 * initialization and bindings all walk the same SupportedEnumValuePairs, so they cover the same
 * set of items.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;
using NationalInstruments.SoftFrontPanel.Resources;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal sealed class MsoLogicAnalyzerFeatureController : FeatureController<IMsoInstrument>
    {
        #region Fields

        private readonly SettingsAreaControl settingsAreaControl;
        /// <summary>
        /// Filled once in the constructor with five entries. Buses and DigitalSettings both map to
        /// controllers that only show a message string. Every lookup below indexes this table by a
        /// supported item's key.
        /// </summary>
        private readonly Dictionary<DigitalMenuItem, MsoLogicAnalyzerSettingsFeatureController> featureControllerForDigitalMenuItem;
        /// <summary>
        /// One view holds the tab control for all digital tabs. It is created with this controller
        /// and handed to the settings area in InitializeComponentsInternal.
        /// </summary>
        private readonly MsoLogicAnalyzerSettingsView logicAnalyzerSettingsView = new MsoLogicAnalyzerSettingsView();

        #endregion

        #region Construction

        public MsoLogicAnalyzerFeatureController(InstrumentController<IMsoInstrument> controller, MsoInstrumentView view, SettingsAreaControl settingsAreaControl, ISoftwareBusController softwareBusGraphController)
            : base(controller)
        {
            View = view;
            this.settingsAreaControl = settingsAreaControl;
            featureControllerForDigitalMenuItem = new Dictionary<DigitalMenuItem, MsoLogicAnalyzerSettingsFeatureController>
            {
                { DigitalMenuItem.DigitalData, new MsoDigitalFeatureController(controller, View) },
                { DigitalMenuItem.SoftwareBus, new MsoSoftwareBusListFeatureController(controller, View, softwareBusGraphController) },
                { DigitalMenuItem.DigitalAcquisition, new MsoDigitalAcquisitionFeatureController(controller) },
                { DigitalMenuItem.Buses, new MsoLogicAnalyzerUnsupportedSettingsFeatureController(controller, Strings.BusesNeedFirmwareUpgrade) },
                { DigitalMenuItem.DigitalSettings, new MsoLogicAnalyzerUnsupportedSettingsFeatureController(controller, Strings.DigitalSettingsNeedFirmwareUpgrade) }
            };
            // Each pair's Key selects the sub-controller and its Value becomes the tab header. A
            // supported key that is missing from the dictionary would make the indexer below throw
            // KeyNotFoundException.
            foreach (var supportedMenuItem in Instrument.LogicAnalyzer.SupportedMenuItems.SupportedEnumValuePairs)
            {
                var tabItem = new TabItem();
                tabItem.Header = supportedMenuItem.Value;
                var grid = new Grid();
                // Every tab's single column uses the same group name, this class's type name. So
                // the columns can share one width wherever an ancestor enables
                // Grid.IsSharedSizeScope.
                grid.ColumnDefinitions.Add(new ColumnDefinition { SharedSizeGroup = GetType().Name });
                grid.Children.Add(featureControllerForDigitalMenuItem[supportedMenuItem.Key].SettingsView);
                tabItem.Content = grid;
                logicAnalyzerSettingsView.digitalSettingsTabControl.Items.Add(tabItem);
            }
        }

        #endregion

        #region Properties

        public MsoInstrumentView View { get; private set; }

        #endregion

        #region Overrides

        public override void InitializeComponentsInternal()
        {
            // Replaces whatever view the settings area showed before and labels it for analytics.
            // OnAdvancedSettingsOpened later reads that label back.
            settingsAreaControl.SettingsView = logicAnalyzerSettingsView;
            settingsAreaControl.SettingsTitle = Strings.Digital;
            settingsAreaControl.NameForAnalytics = "Logic Analyzer Settings";
            // Without a logic analyzer, only the settings area's view, title and analytics name
            // are set.
            if (Instrument.LogicAnalyzer != null)
            {
                foreach (var supportedMenuItem in Instrument.LogicAnalyzer.SupportedMenuItems.SupportedEnumValuePairs)
                {
                    // For each supported item in turn, components are initialized before its
                    // handlers.
                    featureControllerForDigitalMenuItem[supportedMenuItem.Key].InitializeComponentsInternal();
                    featureControllerForDigitalMenuItem[supportedMenuItem.Key].InitializeHandlers();
                }
            }
        }

        /// <summary>
        /// Null signals that this controller contributes no advanced settings menu items.
        /// </summary>
        public override ReadOnlyCollection<Control> CollectAdvancedSettingsMenuItems()
        {
            return null;
        }

        internal void RegisterSoftwareBusObserver(ISoftwareBusController observer)
        {
            // The cast holds because the constructor stores an MsoSoftwareBusListFeatureController
            // under SoftwareBus. Registration reaches it even when SoftwareBus is not among the
            // supported items.
            var softwareBusListFeatureController = (MsoSoftwareBusListFeatureController)featureControllerForDigitalMenuItem[DigitalMenuItem.SoftwareBus];
            softwareBusListFeatureController.RegisterSoftwareBusObserver(observer);
        }

        internal void UnregisterSoftwareBusObserver(ISoftwareBusController observer)
        {
            var softwareBusListFeatureController = (MsoSoftwareBusListFeatureController)featureControllerForDigitalMenuItem[DigitalMenuItem.SoftwareBus];
            softwareBusListFeatureController.UnregisterSoftwareBusObserver(observer);
        }

        #endregion

        #region Event Handlers -- MsoInstrument

        /// <summary>
        /// The main lists cover the settings area's open and close events. When a logic analyzer
        /// exists, they also hold its Enabled binding, the toggle button's click and every
        /// supported sub-controller's main lists. The display time mode is bound in every case.
        /// </summary>
        protected override void CollectMainAttributesAndEventsLists(out AttributeActionList attributeActionList, out EventCommandList eventCommandList)
        {
            attributeActionList = new AttributeActionList();
            eventCommandList = new EventCommandList();
            eventCommandList.Add(RegisterEventCommand.CreateAdvancedSettingsOpenedCommand(settingsAreaControl, OnAdvancedSettingsOpened));
            eventCommandList.Add(RegisterEventCommand.CreateAdvancedSettingsClosedCommand(settingsAreaControl, OnAdvancedSettingsClosed));
            if (Instrument.LogicAnalyzer != null)
            {
                // One change of Enabled refreshes both the toggle button and the settings area
                // from the same model attribute.
                attributeActionList.Add(Instrument.LogicAnalyzer.Enabled, () =>
                {
                    AttributeUtility.UpdateControlFromModel(View.DigitalToggleButton, Instrument.LogicAnalyzer.Enabled);
                    AttributeUtility.UpdateControlFromModel(settingsAreaControl, Instrument.LogicAnalyzer.Enabled);
                });
                eventCommandList.Add(RegisterEventCommand.CreateClickEventCommand(View.DigitalToggleButton, OnDigitalToggleButtonClicked));
                foreach (var supportedMenuItem in Instrument.LogicAnalyzer.SupportedMenuItems.SupportedEnumValuePairs)
                {
                    attributeActionList.Add(featureControllerForDigitalMenuItem[supportedMenuItem.Key].MainAttributeActionList);
                    eventCommandList.Add(featureControllerForDigitalMenuItem[supportedMenuItem.Key].MainEventCommandList);
                }
            }
            // The area is visible only in YT mode. Switching to XY collapses it and also closes
            // its open settings views. Any other non-YT mode collapses it without closing them.
            attributeActionList.Add(Instrument.DisplaySettings.TimeMode, () =>
            {
                var timeMode = Instrument.DisplaySettings.TimeMode.CurrentValue;
                settingsAreaControl.Visibility = timeMode == MsoTimeMode.YT ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                if (timeMode == MsoTimeMode.XY)
                {
                    settingsAreaControl.CloseSettingsViews();
                }
            });
        }

        /// <summary>
        /// Settings-level lists come only from the supported sub-controllers. This controller adds
        /// no settings attributes or events of its own.
        /// </summary>
        protected override void CollectSettingsAttributesAndEventsLists(out AttributeActionList attributeActionList, out EventCommandList eventCommandList)
        {
            attributeActionList = new AttributeActionList();
            eventCommandList = new EventCommandList();
            if (Instrument.LogicAnalyzer != null)
            {
                foreach (var supportedMenuItem in Instrument.LogicAnalyzer.SupportedMenuItems.SupportedEnumValuePairs)
                {
                    attributeActionList.Add(featureControllerForDigitalMenuItem[supportedMenuItem.Key].SettingsAttributeActionList);
                    eventCommandList.Add(featureControllerForDigitalMenuItem[supportedMenuItem.Key].SettingsEventCommandList);
                }
            }
        }

        #endregion

        #region Event Handlers -- This

        private void OnDigitalToggleButtonClicked(object sender, System.Windows.RoutedEventArgs routedEventArgs)
        {
            var toggleButton = (System.Windows.Controls.Primitives.ToggleButton)sender;
            // ToggleAll runs inside the instrument's hardware update action. Enabled is read after
            // the toggle, so usage is recorded only when the analyzer ends up enabled; for
            // example, going from enabled to disabled records nothing.
            Instrument.UpdateHardwareWithAction(() =>
            {
                Instrument.LogicAnalyzer.ToggleAll();
                if (Instrument.LogicAnalyzer.Enabled.CurrentValue)
                {
                    SfpAnalytics.Instance.UsedLogicAnalyzer();
                }
            });
        }

        private void OnAdvancedSettingsOpened(object sender, EventArgs e)
        {
            // Uses the analytics name set in InitializeComponentsInternal, then passes this
            // controller to NotifyAddSettingsHandlers.
            SfpAnalytics.Instance.ViewedWindow(settingsAreaControl.NameForAnalytics);
            NotifyAddSettingsHandlers(this);
        }

        private void OnAdvancedSettingsClosed(object sender, EventArgs e)
        {
            // Counterpart of OnAdvancedSettingsOpened: passes this controller to
            // NotifyRemoveSettingsHandlers when the area closes.
            NotifyRemoveSettingsHandlers(this);
        }

        #endregion
    }
}
