/*
 * Top-level controller for the MSO instrument window. The constructor builds the view, creates one
 * feature controller per instrument area and adds each to a single composite controller.
 * Initialization, error handling, advanced menu items and the main attribute and event lists are
 * then delegated to that composite. This class adds only a display time-mode action and an error
 * handler that disables the settings areas. Software bus observers are attached at the end of
 * construction and detached in Close. Attribute change batches are bracketed by begin and end
 * notifications to registered feature attribute observers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal class MsoInstrumentController : InstrumentController<IMsoInstrument>
    {
        #region Fields

        /// <summary>
        /// Collected during construction: one area per analog channel, plus the miscellaneous
        /// channels, cursors, digital, triggers and measurements areas. The instrument-error
        /// command disables the settings view of each area in this list.
        /// </summary>
        readonly IList<SettingsAreaControl> msoSettingsAreas = new List<SettingsAreaControl>();
        readonly Window mainWindow;
        /// <summary>
        /// Every feature controller created in the constructor is added here. The order of the Add
        /// calls is the order in which they are held.
        /// </summary>
        readonly CompositeFeatureController compositeController = new CompositeFeatureController();
        readonly MsoLogicAnalyzerFeatureController logicAnalyzerFeatureController;
        readonly MsoCursorsFeatureController cursorFeatureController;
        readonly ISoftwareBusController softwareBusGraphController;
        /// <summary>
        /// Filled only through RegisterFeatureAttributeObserver. Each observer is notified before
        /// and after every attribute change batch.
        /// </summary>
        readonly IList<IFeatureAttributeObserver> featureAttributeObservers = new List<IFeatureAttributeObserver>();
        /// <summary>
        /// Reassigned each time the advanced settings menu is collected.
        /// </summary>
        MenuItem pinoutMenuItem;
        readonly InstrumentView instrumentView;
        readonly MsoInstrumentView msoInstrumentView;

        #endregion

        #region Construction
        internal MsoInstrumentController(IMsoInstrument instrument, Window window, 
            Action loadDefaultConfiguration, IFileImportExportHelper fileImportExportHelper)
            : base(instrument)
        {
            mainWindow = window;

            msoInstrumentView = new MsoInstrumentView();

            instrumentView = new InstrumentView(msoInstrumentView);

            var graphFeatureController = new MsoGraphFeatureController(this, msoInstrumentView);
            // The graph controller is created first. Its software bus graph controller is passed
            // to the logic analyzer controller and used in the observer registrations at the end
            // of the constructor.
            softwareBusGraphController = graphFeatureController.SoftwareBusGraphController;
            PanInformation = graphFeatureController.PanInformation;
            compositeController.Add(graphFeatureController);

            var analogChannelStackPanel = msoInstrumentView.AnalogChannelSettingsAreaStackpanel;
            var separatorStyle = (Style)Application.Current.Resources["BeveledSeparator"];

            // Adds one separator and one settings area per analog channel. Area names are
            // zero-based but brush keys are one-based. For example, with four channels the areas
            // are Ch0SettingsArea through Ch3SettingsArea, and they use brushes Ch1MainBrush
            // through Ch4MainBrush.
            for (var ch = 0; ch < Instrument.Scope.AnalogChannels.Count; ++ch)
            {
                var separatorBorder = new Border
                {
                    Style = separatorStyle
                };
                analogChannelStackPanel.Children.Add(separatorBorder);

                var channelSettings = new SettingsAreaControl
                {
                    Name = String.Format("Ch{0}SettingsArea", ch)
                };
                analogChannelStackPanel.Children.Add(channelSettings);
                msoSettingsAreas.Add(channelSettings);

                var analogChannelController = new MsoAnalogChannelFeatureController(
                                            this, 
                                            msoInstrumentView, 
                                            Instrument.Scope.AnalogChannels[ch], 
                                            (SolidColorBrush)msoInstrumentView.Resources[String.Format("Ch{0}MainBrush", ch + 1)], 
                                            channelSettings);
                compositeController.Add(analogChannelController);
            }

            // A single miscellaneous channels view is shared by the reference and math channel
            // controllers. Its settings area joins the list that is disabled on error.
            var miscellaneousChannelsView = new MiscellaneousChannelsView();
            msoInstrumentView.MiscellaneousChannelsSettingsArea.Content = miscellaneousChannelsView;
            msoSettingsAreas.Add(msoInstrumentView.MiscellaneousChannelsSettingsArea);

            var compositeReferenceChannelController = new CompositeReferenceChannelFeatureController(
                                                      this, msoInstrumentView,
                                                      Instrument.Scope.AnalogReferenceChannels,
                                                      miscellaneousChannelsView, fileImportExportHelper);
            compositeController.Add(compositeReferenceChannelController);
            var compositeMathChannelController = new CompositeMathChannelFeatureController(
                                                 this, msoInstrumentView, Instrument.Scope.AnalogFftChannels, 
                                                 Instrument.Scope.AnalogMathChannels, miscellaneousChannelsView);
            compositeController.Add(compositeMathChannelController);

            // Only the first XY channel gets a controller, so XYChannels needs at least one entry
            // or this indexing throws.
            var xyChannelController = new XYChannelFeatureController(this, Instrument.Scope.XYChannels[0], 
                                                                     msoInstrumentView.XYSettingsContentControl);
            compositeController.Add(xyChannelController);

            // Reference channel controllers come first, followed by math channel controllers. The
            // combined list is handed to the controller for the shared miscellaneous settings
            // area.
            var miscellaneousChannelFeatureControllers =
                compositeReferenceChannelController.MiscellaneousChannelFeatureControllers.ToList();
            miscellaneousChannelFeatureControllers.AddRange(
                compositeMathChannelController.MiscellaneousChannelFeatureControllers);

            var miscellaneousChannelsSettingsController =
                new MiscellaneousChannelsSettingsController(this, msoInstrumentView.MiscellaneousChannelsSettingsArea,
                                                            miscellaneousChannelFeatureControllers);
            compositeController.Add(miscellaneousChannelsSettingsController);

            cursorFeatureController = new MsoCursorsFeatureController(this, msoInstrumentView, msoInstrumentView.CursorsSettingsArea);
            compositeController.Add(cursorFeatureController);
            msoSettingsAreas.Add(msoInstrumentView.CursorsSettingsArea);

            logicAnalyzerFeatureController = new MsoLogicAnalyzerFeatureController(this, msoInstrumentView, msoInstrumentView.DigitalSettingsArea, softwareBusGraphController);
            compositeController.Add(logicAnalyzerFeatureController);
            msoSettingsAreas.Add(msoInstrumentView.DigitalSettingsArea);

            var runFeatureController = new MsoRunFeatureController(this, msoInstrumentView, window, loadDefaultConfiguration);
            compositeController.Add(runFeatureController);

            var horizontalFeatureController = new MsoHorizontalFeatureController(this, msoInstrumentView);
            compositeController.Add(horizontalFeatureController);

            var triggerFeatureController = new MsoTriggerFeatureController(this, msoInstrumentView, msoInstrumentView.TriggersSettingsArea);
            compositeController.Add(triggerFeatureController);
            msoSettingsAreas.Add(msoInstrumentView.TriggersSettingsArea);

            var measurementsFeatureController = new MsoMeasurementsFeatureController(this, msoInstrumentView, msoInstrumentView.MeasurementsSettingsArea);
            compositeController.Add(measurementsFeatureController);
            msoSettingsAreas.Add(msoInstrumentView.MeasurementsSettingsArea);

            var acquisitionFeatureController = new MsoAcquisitionFeatureController(this, msoInstrumentView);
            compositeController.Add(acquisitionFeatureController);

            var displayFeatureController = new MsoDisplayFeatureController(this, msoInstrumentView);
            compositeController.Add(displayFeatureController);

            // Both observers are registered only after every controller exists. Close detaches
            // them in the same order.
            logicAnalyzerFeatureController.RegisterSoftwareBusObserver(softwareBusGraphController);
            logicAnalyzerFeatureController.RegisterSoftwareBusObserver(cursorFeatureController);
        }
        #endregion Construction

        #region Properties

        public override Visibility MaximizeButtonVisibility => Visibility.Visible;

        public override Visibility AdvancedSettingsMenuVisibility => Visibility.Visible;

        internal IPanInformation PanInformation { get; private set; }

        #endregion

        #region WindowController overrides

        public override void Close()
        {
            // Base closing runs before the two software bus observers are detached from the logic
            // analyzer controller.
            base.Close();
            logicAnalyzerFeatureController.UnregisterSoftwareBusObserver(softwareBusGraphController);
            logicAnalyzerFeatureController.UnregisterSoftwareBusObserver(cursorFeatureController);
        }

        protected override ReadOnlyCollection<Control> CollectAdvancedSettingsMenuItems()
        {
            // The composite's items come first, then a separator and an MSO pinout item. Each call
            // creates a new pinout MenuItem and overwrites the field.
            var menuItems = compositeController.CollectAdvancedSettingsMenuItems().ToList();
            menuItems.Add(new Separator());
            pinoutMenuItem = new MenuItem { Command = WindowController.PinoutCommand, CommandParameter = PinoutType.Mso };
            menuItems.Add(pinoutMenuItem);
            return new ReadOnlyCollection<Control>(menuItems);
        }

        #endregion

        void AddAttributeActionsInternal(AttributeActionList attributeActions)
        {
            // Whenever the display time mode attribute changes, the window container is switched
            // to the matching MSO time-mode behavior.
            attributeActions.Add(Instrument.DisplaySettings.TimeMode, () =>
                {
                    InstrumentModeBehavior.SetMsoTimeMode(Container, Instrument.DisplaySettings.TimeMode.CurrentValue);
                });
        }

        void AddEventCommandsInternal(EventCommandList eventCommands)
        {
            // When the instrument reports an error, the settings view of every collected area is
            // disabled. Re-enabling them is not handled in this class.
            eventCommands.Add(RegisterEventCommandInternal.CreateInstrumentErroredEventCommand(
                this, (sender, eventArgs) => msoSettingsAreas.ForEach(settingsAreaControl => 
                                                                         settingsAreaControl.SettingsView.IsEnabled = false)));
        }

        #region InstrumentController overrides
        public override InstrumentView InstrumentView => instrumentView;

        public override void InitializeComponentsInternal()
        {
            // Components are initialized across all feature controllers before any of their
            // handlers are initialized.
            compositeController.InitializeComponentsInternal();
            compositeController.InitializeHandlers();
        }

        public override void OnError(IInstrument instrument)
        {
            // Base error handling runs first; then every feature controller is notified through
            // the composite.
            base.OnError(instrument);
            compositeController.OnError(instrument);
        }

        public void ScheduleHardwareUpdateAfterDelay(Action updateAction, bool clearAveraging, bool clearPersistence)
        {
            // Wraps the action so that, when the delayed call runs, the hardware is updated with
            // the given averaging and persistence clearing flags. The delay itself comes from the
            // single-argument overload.
            ScheduleHardwareUpdateAfterDelay(() => Instrument.UpdateHardwareWithAction(updateAction, clearAveraging, clearPersistence));
        }

        public void RegisterFeatureAttributeObserver(IFeatureAttributeObserver observer)
        {
            featureAttributeObservers.Add(observer);
        }

        public override void OnChangeAttributes(IInstrument instrument,
                                                ReadOnlyCollection<IAttribute> attributes)
        {
            // Every observer gets Begin before base processing, and every observer gets End after
            // it. This happens once per call, so the whole attribute set is bracketed, not each
            // attribute.
            foreach (var featureAttributeObserver in featureAttributeObservers)
            {
                featureAttributeObserver.OnChangeAttributesBegin();
            }
            base.OnChangeAttributes(instrument, attributes);
            foreach (var featureAttributeObserver in featureAttributeObservers)
            {
                featureAttributeObserver.OnChangeAttributesEnd();
            }
        }

        public void FreezePersistence()
        {
            // Sets the freeze flag on the display settings model and then refreshes the
            // instrument.
            Instrument.DisplaySettings.FreezePersistence.CurrentValue = true;
            Instrument.Refresh();
        }

        #endregion InstrumentController overrides
        #region IFeatureController overrides
        protected override void CollectMainAttributesAndEventsLists(out AttributeActionList attributeActionList,
                                                                    out EventCommandList eventCommandList)
        {
            // Reuses the composite's lists instead of creating new ones. The time-mode action and
            // error command are added alongside the entries from every feature controller, so all
            // of them are registered as one set.
            attributeActionList = compositeController.MainAttributeActionList;
            eventCommandList = compositeController.MainEventCommandList;
            AddAttributeActionsInternal(attributeActionList);
            AddEventCommandsInternal(eventCommandList);
        }

        #endregion IFeatureController overrides
    }
}
