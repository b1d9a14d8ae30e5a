/*
 * Creates one pinout window per controller on the first Show call, wires its Closed and
 * tab-selection events through command objects, maps each pinout type to a tab and fills every tab
 * with an instrument view. Later Show calls reuse that window, refresh the requested diagram and
 * select its tab. All DMM measurement types share one tab, so the controller remembers the last
 * DMM type requested and uses it when the tabs are first filled. Closing the window unregisters
 * the events and drops the reference, so the next Show builds a new window.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    sealed class PinoutWindowController
    {
        readonly Window owner;
        readonly string productType;
        /// <summary>
        /// Pinout types treated as DMM modes; UpdateDiagram records only these as the active DMM
        /// type.
        /// </summary>
        HashSet<PinoutType> dmmPinoutTypes = new HashSet<PinoutType> { PinoutType.DmmDirectVoltage, PinoutType.DmmDcVoltage, PinoutType.DmmAcVoltage, PinoutType.DmmDcCurrent, PinoutType.DmmCurrentAmp, PinoutType.DmmDiode, PinoutType.DmmResistance, PinoutType.DmmTemperature };
        /// <summary>
        /// Starts as DC voltage, so a window first opened for a non-DMM pinout shows the DC voltage
        /// diagram on its DMM tab.
        /// </summary>
        PinoutType activeDmmPinoutType = PinoutType.DmmDcVoltage;

        Dictionary<PinoutType, TabItem> pinoutToTabDictionary;
        Dictionary<TabItem, string> instrumentNameForTabItem;
        IList<IRegisterEventCommand> registerEventCommands;
        PinoutWindow pinoutWindow;

        public PinoutWindowController(Window owner, string productType)
        {
            this.owner = owner;
            this.productType = productType;
        }

        public void Show(PinoutType pinout)
        {
            // Products without pinouts get no window and no state changes at all.
            if (!WindowController.ProductHasPinouts(productType))
                return;
            if (pinoutWindow == null)
            {
                pinoutWindow = new PinoutWindow(productType);
                // The event commands read pinoutWindow, so they must be collected after it is
                // created, and the dictionaries must exist before UpdateDiagram below indexes
                // them.
                registerEventCommands = CollectRegisterEventCommands();
                RegisterEvents();
                GeneratePinoutDictionaries();
                LoadInitialTabContents();
            }
            UpdateDiagram(pinout);
            // Any PinoutType passed in must be a key of pinoutToTabDictionary, otherwise the
            // indexer throws KeyNotFoundException.
            pinoutWindow.tabControl.SelectedItem = pinoutToTabDictionary[pinout];
            pinoutWindow.Owner = owner;
            pinoutWindow.Show();
        }

        public void UpdateDiagram(PinoutType pinout)
        {
            // The DMM type is recorded even before any window exists, so the first window opens
            // with it; for example UpdateDiagram(DmmDiode) followed by Show(Oscilloscope) fills
            // the DMM tab with the diode view.
            if (dmmPinoutTypes.Contains(pinout))
                activeDmmPinoutType = pinout;
            if (pinoutWindow != null)
                pinoutToTabDictionary[pinout].Content = pinoutWindow.GetPinoutInstrumentView(pinout);
        }

        void OnWindowClosed(object sender, System.EventArgs e)
        {
            UnRegisterEvents();
            // Clearing the field makes the next Show create and wire a new window instead of
            // reusing a closed one.
            pinoutWindow = null;
        }

        void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The tab name feeds the analytics string, so selecting the DMM tab reports "Pinouts
            // for DMM".
            TabItem currentTab = (TabItem)pinoutWindow.tabControl.SelectedItem;
            string instrumentName = instrumentNameForTabItem[currentTab];
            SfpAnalytics.Instance.ViewedWindow("Pinouts for " + instrumentName);
        }

        void UnRegisterEvents()
        {
            foreach (IRegisterEventCommand eventCommand in registerEventCommands)
                eventCommand.UnregisterEvent();
        }

        IList<IRegisterEventCommand> CollectRegisterEventCommands()
        {
            return new List<IRegisterEventCommand>()
            {
                RegisterEventCommand.CreateClosedEventCommand(pinoutWindow, OnWindowClosed),
                RegisterEventCommand.CreateSelectionChangedEventCommand(pinoutWindow.tabControl, OnSelectionChanged),
            };
        }

        void GeneratePinoutDictionaries()
        {
            pinoutToTabDictionary = new Dictionary<PinoutType, TabItem>()
            {
                {PinoutType.FunctionGenerator, pinoutWindow.fgenTab},
                {PinoutType.Oscilloscope, pinoutWindow.msoTab},
                {PinoutType.PowerSupply, pinoutWindow.powerSupplyTab},
                {PinoutType.Digital, pinoutWindow.digitalTab},
                {PinoutType.DmmResistance, pinoutWindow.dmmTab},
                {PinoutType.DmmDcVoltage, pinoutWindow.dmmTab},
                {PinoutType.DmmAcVoltage, pinoutWindow.dmmTab},
                {PinoutType.DmmDcCurrent, pinoutWindow.dmmTab},
                {PinoutType.DmmCurrentAmp, pinoutWindow.dmmTab},
                {PinoutType.DmmDiode, pinoutWindow.dmmTab},
                {PinoutType.DmmDirectVoltage, pinoutWindow.dmmTab},
                {PinoutType.DmmTemperature, pinoutWindow.dmmTab},
            };
            instrumentNameForTabItem = new Dictionary<TabItem, string>
            {
                {pinoutWindow.digitalTab, "GPIO"},
                {pinoutWindow.fgenTab, "FGEN"}, 
                {pinoutWindow.msoTab, "MSO"}, 
                {pinoutWindow.powerSupplyTab, "VPS"}, 
                {pinoutWindow.dmmTab, "DMM"}
            };
        }

        void RegisterEvents()
        {
            foreach (IRegisterEventCommand eventCommand in registerEventCommands)
                eventCommand.RegisterEvent();
        }

        void LoadInitialTabContents()
        {
            pinoutWindow.msoTab.Content = pinoutWindow.GetPinoutInstrumentView(PinoutType.Oscilloscope);
            pinoutWindow.fgenTab.Content = pinoutWindow.GetPinoutInstrumentView(PinoutType.FunctionGenerator);
            pinoutWindow.digitalTab.Content = pinoutWindow.GetPinoutInstrumentView(PinoutType.Digital);
            pinoutWindow.powerSupplyTab.Content = pinoutWindow.GetPinoutInstrumentView(PinoutType.PowerSupply);
            pinoutWindow.dmmTab.Content = pinoutWindow.GetPinoutInstrumentView(activeDmmPinoutType);
        }
    }
}
