/*
 * Drives the oscilloscope acquisition controls of an MSO view by building an Acquisition menu,
 * keeping its check marks in step with the instrument, and writing user choices back.
 * CollectAdvancedSettingsMenuItems creates checkable entries and records them in two lists, which
 * CollectMainAttributesAndEventsLists later reads to wire model-change actions and click commands.
 * So the menu must be built before the main lists are collected, or no click commands are
 * registered. Sample-mode changes, averaging-mode changes and digital phosphor intensity go to the
 * instrument, and model changes come back through UpdateAcquisitionSettingsFromModel and the
 * intensity control update.
 */
namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using NationalInstruments.SoftFrontPanel.Controls;
    using NationalInstruments.SoftFrontPanel.Model;
    using NationalInstruments.SoftFrontPanel.Resources;

    /// <summary>
    /// A feature controller for the <see cref="IMsoAcquisitionFeature"/> feature.
    /// </summary>
    /// <seealso cref="NationalInstruments.SoftFrontPanel.UserInterface.FeatureController{NationalInstruments.SoftFrontPanel.Model.IMsoInstrument}" />
    internal sealed class MsoAcquisitionFeatureController : FeatureController<IMsoInstrument>
    {
        /// <summary>
        /// Number of values passed along with DigitalPhosphorGamma when filling the phosphor
        /// intensity control.
        /// </summary>
        private const int IntensityValueCount = 21;

        /// <summary>
        /// Replaced on each call to CollectAdvancedSettingsMenuItems; it is the one menu returned
        /// to the advanced settings menu.
        /// </summary>
        private MenuItem acquisitionMenuItem;

        /// <summary>
        /// Entries are added here and never removed. The click wiring and check-state updates walk
        /// these lists, so they must hold the entries of the menu that is shown.
        /// </summary>
        private readonly IList<MenuItem> sampleModeMenuItems = new List<MenuItem>();
        private readonly IList<MenuItem> averagingModeMenuItems = new List<MenuItem>();
        
        /// <summary>
        /// Initializes a new instance of the <see cref="MsoAcquisitionFeatureController"/> class.
        /// </summary>
        /// <param name="controller">The controller.</param>
        /// <param name="view">The view.</param>
        public MsoAcquisitionFeatureController(InstrumentController<IMsoInstrument> controller, MsoInstrumentView view)
            : base(controller)
        {
            this.View = view;
        }

        /// <summary>
        /// Gets the view.
        /// </summary>
        public MsoInstrumentView View { get; private set; }

        /// <summary>
        /// Collects a set of controls to be added to the advanced settings menu.
        /// </summary>
        /// <returns>The controls to be added to the advanced settings menu.</returns>
        public override ReadOnlyCollection<Control> CollectAdvancedSettingsMenuItems()
        {
            this.acquisitionMenuItem = new MenuItem()
            {
                Header = Strings.Acquisition,
            };

            // Each supported sample mode becomes a checkable entry whose Tag holds the enum key.
            // The handlers cast Tag back to MsoSampleMode, so Tag must stay that type.
            IEnumAttribute<MsoSampleMode> sampleMode = this.Instrument.Scope.AcquisitionSettings.SampleMode;
            foreach (KeyValuePair<MsoSampleMode, string> model in sampleMode.SupportedEnumValuePairs)
            {
                // Averaging will be automatically enabled once the user
                // selects an averaging mode from the Averaging menu.
                if (model.Key != MsoSampleMode.Averaging)
                {
                    // Averaging never gets an entry of its own, so while the mode is Averaging
                    // none of these entries is checked.
                    CustomMenuItem entry = new CustomMenuItem()
                    {
                        Header = model.Value,
                        Tag = model.Key,
                        IsCheckable = true,
                    };

                    this.acquisitionMenuItem.Items.Add(entry);
                    this.sampleModeMenuItems.Add(entry);
                }             
            }

            // The separator divides sample-mode entries above from averaging-mode entries below.
            // Only the entries in the two lists carry handlers.
            this.acquisitionMenuItem.Items.Add(new Separator());
      
            // The averaging entries are added even when the sample mode is not Averaging. Clicking
            // one switches the sample mode to Averaging (see OnChangeAveragingMode).
            IEnumAttribute<AveragingMode> averaging = this.Instrument.Scope.AcquisitionSettings.AveragingMode;
            foreach (KeyValuePair<AveragingMode, string> model in averaging.SupportedEnumValuePairs)
            {
                CustomMenuItem entry = new CustomMenuItem()
                {
                    Header = model.Value,
                    Tag = model.Key,
                    IsCheckable = true,
                };

                this.acquisitionMenuItem.Items.Add(entry);
                this.averagingModeMenuItems.Add(entry);
            }

            return new ReadOnlyCollection<Control>(new Control[] { this.acquisitionMenuItem });
        }

        /// <summary>
        /// Initializes the UI components.
        /// </summary>
        public override void InitializeComponentsInternal()
        {
        }
      
        /// <summary>
        /// Collects main attributes and events lists.
        /// </summary>
        /// <param name="attributeActionList">The attribute action list.</param>
        /// <param name="eventCommandList">The event command list.</param>
        protected override void CollectMainAttributesAndEventsLists(out AttributeActionList attributeActionList, out EventCommandList eventCommandList)
        {
            attributeActionList = new AttributeActionList();
            eventCommandList = new EventCommandList(false);

            IAcquisitionSettings acquisitionSettings = this.Instrument.Scope.AcquisitionSettings;
            // With no acquisition settings, both lists go back empty, so no actions or commands
            // are registered.
            if (acquisitionSettings == null)
            {
                return;
            }

            attributeActionList.Add(
                acquisitionSettings.SampleMode,
                () =>
                    {
                        this.UpdateAcquisitionSettingsFromModel();
                    });
            // A second action on the same SampleMode attribute passes every entry, averaging
            // entries included, to AttributeUtility together with the SampleMode attribute.
            attributeActionList.Add(
                acquisitionSettings.SampleMode,
                () =>
                    {
                        foreach (MenuItem entry in this.sampleModeMenuItems.Concat(this.averagingModeMenuItems))
                        {
                            AttributeUtility.UpdateControlFromModel(entry, acquisitionSettings.SampleMode);
                        }
                    });

            // A change to the averaging mode alone needs the same recomputation, because the
            // averaging check marks depend on both attributes.
            attributeActionList.Add(
                acquisitionSettings.AveragingMode,
                () =>
                    {
                        this.UpdateAcquisitionSettingsFromModel();
                    });

            // Reads the lists filled by CollectAdvancedSettingsMenuItems. If that method has not
            // run yet, these loops add nothing.
            foreach (MenuItem entry in this.sampleModeMenuItems)
            {
                eventCommandList.Add(RegisterEventCommand.CreateClickEventCommand(entry, this.OnChangeSampleMode));
            }

            foreach (MenuItem entry in this.averagingModeMenuItems)
            {
                eventCommandList.Add(RegisterEventCommand.CreateClickEventCommand(entry, this.OnChangeAveragingMode));
            }

            attributeActionList.Add(
                acquisitionSettings.DigitalPhosphorGamma, 
                () =>
                {
                    AttributeUtility.UpdateControlFromModel(this.View.PhosphorIntensityControl, acquisitionSettings.DigitalPhosphorGamma, IntensityValueCount, false);
                });

            // A selection change in the intensity control writes the chosen value back to the
            // model (OnChangePhosphorIntensity).
            eventCommandList.Add(RegisterEventCommand.CreateSelectionChangedEventCommand(this.View.PhosphorIntensityControl, this.OnChangePhosphorIntensity));
        }
      
        /// <summary>
        /// Collects the general attributes and events lists.
        /// </summary>
        /// <param name="attributeActionList">The attribute action list.</param>
        /// <param name="eventCommandList">The event command list.</param>
        protected override void CollectSettingsAttributesAndEventsLists(out AttributeActionList attributeActionList, out EventCommandList eventCommandList)
        {
            attributeActionList = new AttributeActionList();
            eventCommandList = new EventCommandList(false);
        }

        /// <summary>
        /// Recomputes every check mark and the phosphor area from the two current attribute values.
        /// </summary>
        private void UpdateAcquisitionSettingsFromModel()
        {
            MsoSampleMode mso = this.Instrument.Scope.AcquisitionSettings.SampleMode.CurrentValue;
            AveragingMode avgMode = this.Instrument.Scope.AcquisitionSettings.AveragingMode.CurrentValue;

            // Exactly one sample-mode entry is checked when the mode has one. For Averaging, which
            // has no entry, all of them are cleared.
            foreach (MenuItem entry in this.sampleModeMenuItems)
            {
                MsoSampleMode modeType = (MsoSampleMode)entry.Tag;
                entry.IsChecked = mso == modeType;
            }

            foreach (MenuItem entry in this.averagingModeMenuItems)
            {
                AveragingMode modeType = (AveragingMode)entry.Tag;
                // An averaging entry is checked only if the sample mode is Averaging and its Tag
                // matches. For example, with mode DigitalPhosphor every averaging entry is
                // unchecked, whatever the stored averaging mode is.
                entry.IsChecked = mso == MsoSampleMode.Averaging && avgMode == modeType;
            }

            // The phosphor settings area is shown only in DigitalPhosphor mode and collapsed for
            // every other mode.
            bool digitalPhosphor = mso == MsoSampleMode.DigitalPhosphor;
            this.View.DigitalPhosphorSettingsArea.Visibility = digitalPhosphor ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Sends the clicked entry's mode to the instrument through UpdateHardwareWithAction. The
        /// check marks are then updated by the SampleMode attribute actions, not here.
        /// </summary>
        private void OnChangeSampleMode(object sender, System.Windows.RoutedEventArgs e)
        {
            MenuItem entry = (MenuItem)sender;
            MsoSampleMode sampleMode = (MsoSampleMode)entry.Tag;
            this.Instrument.UpdateHardwareWithAction(
                delegate
                    {
                        this.Instrument.UpdateScopeSampleMode(sampleMode);
                    },
                true,
                true,
                false);
        }

        private void OnChangeAveragingMode(object sender, System.Windows.RoutedEventArgs e)
        {
            MenuItem entry = (MenuItem)sender;
            AveragingMode averagingMode = (AveragingMode)entry.Tag;
            // Both steps run in one action: first the sample mode is set to Averaging, then the
            // averaging mode is stored. That way a single click both enables averaging and picks
            // its kind.
            System.Action action = delegate
                                       {
                                           this.Instrument.UpdateScopeSampleMode(MsoSampleMode.Averaging);
                                           this.Instrument.Scope.AcquisitionSettings.AveragingMode.CurrentValue = averagingMode;
                                       };
            this.Instrument.UpdateHardwareWithAction(action, true, true, false);
        }

        private void OnChangePhosphorIntensity(object sender, SelectionChangedEventArgs e)
        {
            // The unboxing cast needs SelectedValue to hold a boxed long; any other type, or null,
            // throws. Unlike the menu handlers, the value is written directly and then Refresh is
            // called, without UpdateHardwareWithAction.
            long intensity = (long)this.View.PhosphorIntensityControl.SelectedValue;
            this.Instrument.Scope.AcquisitionSettings.DigitalPhosphorGamma.CurrentValue = intensity;
            this.Instrument.Refresh();
        }
    }
}
