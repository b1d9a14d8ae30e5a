namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using NationalInstruments.Controls;
    using NationalInstruments.SoftFrontPanel.Controls;
    using NationalInstruments.SoftFrontPanel.Model;
    using NationalInstruments.SoftFrontPanel.Resources;
    using Range = NationalInstruments.Controls.Range;

    /// <summary>
    /// Represents an array of feature controllers that can be used to control the math and FFT channels on the instrument.
    /// </summary>
    internal partial class CompositeMathChannelFeatureController : CompositeMiscellaneousChannelsFeatureController
    {
        #region Fields

        /// <summary>
        /// Pair of settings group name, UI elements pairs.
        /// </summary>
        private readonly ChannelSettingsFrameworkElementVisibilityHelper channelSettingsVisibilityHelper;

        /// <summary>
        /// The FFT feature controller.
        /// </summary>
        private MsoAnalogFftChannelFeatureController fftFeatureController;

        /// <summary>
        /// The Math feature controller.
        /// </summary>
        private MsoAnalogMathChannelFeatureController mathFeatureController;

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the CompositeMathChannelController class.
        /// </summary>
        /// <param name="controller">The instrument controller.</param>
        /// <param name="msoInstrumentView">The msoInstrumentView.</param>
        /// <param name="fftChannels">The scope Fft channels.</param>
        /// <param name="mathChannels">The Math channels.</param>
        /// <param name="channelsView">The MiscellaneousChannelsView</param>
        internal CompositeMathChannelFeatureController(
            InstrumentController<IMsoInstrument> controller,
            MsoInstrumentView msoInstrumentView,
            ReadOnlyCollection<IMsoAnalogFftChannel> fftChannels,
            ReadOnlyCollection<IMsoAnalogMathChannel> mathChannels,
            MiscellaneousChannelsView channelsView)
        {
            // The helper is created first because each supported channel registers its area and
            // settings with it below.
            this.channelSettingsVisibilityHelper = new ChannelSettingsFrameworkElementVisibilityHelper(
                    channelsView.MathStackPanel,
                    channelsView.EnableMathToggleButton,
                    controller.Instrument);

            // Only the first FFT channel and the first math channel are used; any further channels
            // in either collection get no controller. An empty collection yields null, and the
            // matching UI area is then collapsed below.
            var fftChannel = fftChannels.FirstOrDefault();
            var mathChannel = mathChannels.FirstOrDefault();

            // This list collects controllers only for supported channels, math before FFT. It can
            // hold zero, one or two entries.
            IList<MiscellaneousChannelFeatureController> tempMiscellaneousChannelFeatureControllers = new List<MiscellaneousChannelFeatureController>();

            if (mathChannel == null)
            {
                // Math is not supported, so remove the UI.
                channelsView.ArithmeticChannelArea.Visibility = Visibility.Collapsed;
            }
            else
            {
                // The controller must exist before registration, because the helper is given its
                // AdvancedSettingsInformation.
                this.mathFeatureController = new MsoAnalogMathChannelFeatureController(
                    controller, msoInstrumentView, mathChannel, channelsView);
                tempMiscellaneousChannelFeatureControllers.Add(this.mathFeatureController);
                this.channelSettingsVisibilityHelper.AddChannelAndSettingsInformation(
                        mathChannel,
                        channelsView.ArithmeticChannelArea,
                        this.mathFeatureController.AdvancedSettingsInformation);
            }

            if (fftChannel == null)
            {
                // Fft is not supported, so remove the UI.
                channelsView.FftChannelArea.Visibility = Visibility.Collapsed;
            }
            else
            {
                // As with math, the controller is built before its settings information is handed
                // to the helper.
                this.fftFeatureController = new MsoAnalogFftChannelFeatureController(
                    controller, msoInstrumentView, fftChannel, channelsView);
                tempMiscellaneousChannelFeatureControllers.Add(this.fftFeatureController);
                this.channelSettingsVisibilityHelper.AddChannelAndSettingsInformation(
                        fftChannel,
                        channelsView.FftChannelArea,
                        this.fftFeatureController.AdvancedSettingsInformation);
            }

            // Controllers are added to the composite in the same order they were created, math
            // first.
            foreach (var miscellaneousChannelFeatureController in tempMiscellaneousChannelFeatureControllers)
            {
                this.Add(miscellaneousChannelFeatureController);
            }

            // This exposes the same list that was used to populate the composite. Unsupported
            // channels have no entry in it.
            this.MiscellaneousChannelFeatureControllers = tempMiscellaneousChannelFeatureControllers;
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// Gets the channel settings visibility helper representing the global visibility.
        /// </summary>
        internal override ChannelSettingsVisibilityHelper TopLevelChannelSettingsVisibilityHelper
        {
            get
            {
                // This returns the helper built over the math stack panel and enable toggle, with
                // every supported channel registered.
                return this.channelSettingsVisibilityHelper;
            }
        }

        /// <summary>
        /// Gets or sets the miscellaneous channel feature controllers controlling each miscellaneous channel.
        /// </summary>
        /// <value>The miscellaneous channel feature controllers.</value>
        internal IEnumerable<MiscellaneousChannelFeatureController> MiscellaneousChannelFeatureControllers
        {
            get;
            private set;
        }

        #endregion Properties

        /// <summary>
        /// Represents controller for a single coupled analog Math channel.
        /// </summary>
        internal sealed class MsoAnalogMathChannelFeatureController : MiscellaneousChannelFeatureController
        {
            #region Fields

            /// <summary>
            /// Description of the Control attribute.
            /// </summary>
            private readonly AdvancedChannelSettingsInformation advancedSettingsInformation;

            #region ZoomAndPan Fields

            /// <summary>
            /// The channel view for this instance.
            /// </summary>
            private readonly MiscellaneousChannelsView channelsView;

            /// <summary>
            /// The MsoMathChannelSettingsView for this instance.
            /// </summary>
            private readonly MsoAnalogMathChannelSettingsView analogMathChannelSettingsView = new MsoAnalogMathChannelSettingsView();

            /// <summary>
            /// The margin for the radio buttons.
            /// </summary>
            private readonly Thickness radioButtonMargin = new Thickness(0.0, 2.0, 20.0, 2.0);

            /// <summary>
            /// Initializes a new instance of the MsoAnalogMathChannelFeatureController class.
            /// </summary>
            /// <param name="controller">The instrument controller.</param>
            /// <param name="msoInstrumentView">The msoInstrumentView.</param>
            /// <param name="channel">The scope analog Math channel.</param>
            /// <param name="channelsView">The MiscellaneousChannelsView</param>
            internal MsoAnalogMathChannelFeatureController(
                InstrumentController<IMsoInstrument> controller,
                MsoInstrumentView msoInstrumentView,
                IMsoAnalogMathChannel channel,
                MiscellaneousChannelsView channelsView)
                : base(controller)
            {
                this.Channel = channel;
                this.MsoInstrumentView = msoInstrumentView;
                // The settings view is created by its field initializer, which runs before this
                // constructor body. It is therefore already set when passed here.
                this.advancedSettingsInformation = new AdvancedChannelSettingsInformation(
                    channel, this.analogMathChannelSettingsView, MiscellaneousChannelType.Math);
                this.channelsView = channelsView;
            }

            #endregion

            #region Properties

            /// <summary>
            /// Gets the analog channel.
            /// </summary>
            /// <value>The analog channel.</value>
            internal IMsoAnalogMathChannel Channel
            {
                get;
                private set;
            }

            /// <summary>
            /// Gets the MsoInstrumentView.
            /// </summary>
            /// <value>The MsoInstrumentView.</value>
            internal MsoInstrumentView MsoInstrumentView
            {
                get;
                private set;
            }

            /// <summary>
            /// Gets the advanced channel settings information.
            /// </summary>
            internal override AdvancedChannelSettingsInformation AdvancedSettingsInformation
            {
                get
                {
                    return this.advancedSettingsInformation;
                }
            }

            #endregion

            #region View Independent properties

            // These properties are not tied to the lifetime of the View, and are not tied to the Analog channel
            // instance, however are tied to the controller since they are created as references to the View during
            // construction.

            #region ZoomAndPan Properties

            /// <summary>
            /// Gets or sets the Math plot.
            /// </summary>
            private Plot MathPlot
            {
                get;
                set;
            }

            #endregion

            #endregion

            #endregion

            #region Public

            /// <summary>
            /// Creates menu items for this controller to be added to the Advanced Settings Menu.
            /// </summary>
            /// <returns>A collection of Advanced Settings Menu items.</returns>
            public override ReadOnlyCollection<Control> CollectAdvancedSettingsMenuItems()
            {
                // No menu items are contributed; callers receive null, not an empty collection.
                return null;
            }

            /// <summary>
            /// Initializes UI based on model.
            /// </summary>
            public override void InitializeComponentsInternal()
            {
                // The plot is located by name, formed from the enum value plus "Plot". First
                // throws InvalidOperationException if the mixed graph has no plot with that name.
                string mathPlotName = string.Format("{0}Plot", AnalogChannelName.Math);
                this.MathPlot = this.MsoInstrumentView.MixedGraph.Plots.First(mixedPlot => mixedPlot.Name == mathPlotName).AnalogPlot;

                // Source1
                AttributeUtility.UpdateControlFromModel(this.analogMathChannelSettingsView.Source1ComboBox, this.Channel.FirstSource);

                // Source2
                AttributeUtility.UpdateControlFromModel(this.analogMathChannelSettingsView.Source2ComboBox, this.Channel.SecondSource);

                // This fills in the name and operation controls in the settings view from the
                // current model.
                this.UpdateMenu(this.Channel);
            }

            #endregion

            #region Construct Lists for Attributes and Events

            /// <summary>
            /// Creates Attribute and event lists for main section.
            /// </summary>
            /// <param name="attributeActionList">the Attribute action list created.</param>
            /// <param name="eventCommandList">The event action list created.</param>
            protected override void CollectMainAttributesAndEventsLists(
                out AttributeActionList attributeActionList, out EventCommandList eventCommandList)
            {
                attributeActionList = new AttributeActionList();
                eventCommandList = new EventCommandList(false);
                attributeActionList.Add(
                    this.Channel.NameAlias,
                    () =>
                        AttributeUtility.UpdateControlFromModel(this.channelsView.ArithmeticAlias, this.Channel.NameAlias));
                attributeActionList.Add(
                    this.Channel.VoltsPerDivision,
                    () => this.channelsView.ArithmeticVoltsPerDivision.Text =
                        this.Channel.VoltsPerDivision.CurrentValueAsString);
                // The indicator depends on the operation and both source terminals, so a change to
                // any of the three triggers the same refresh.
                attributeActionList.Add(this.Channel.MathOperation, this.UpdateMathOperationIndicator);
                attributeActionList.Add(this.Channel.FirstSource.Terminal, this.UpdateMathOperationIndicator);
                attributeActionList.Add(this.Channel.SecondSource.Terminal, this.UpdateMathOperationIndicator);
            }

            /// <summary>
            /// Creates Attribute and event lists for settings section.
            /// </summary>
            /// <param name="attributeActionList">the Attribute action list created.</param>
            /// <param name="eventCommandList">The event action list created.</param>
            protected override void CollectSettingsAttributesAndEventsLists(
                out AttributeActionList attributeActionList, out EventCommandList eventCommandList)
            {
                attributeActionList = new AttributeActionList();
                eventCommandList = new EventCommandList(false);

                // Name Change
                eventCommandList.Add(
                    RegisterEventCommand.CreateLostFocusEventCommand(
                        this.analogMathChannelSettingsView.ChannelNameControl, this.OnMathChannelNameAliasChanged));
                // The settings name text is set straight from NameAlias.CurrentValue. The same
                // attribute is also bound through UpdateControlFromModel further down.
                attributeActionList.Add(
                    this.Channel.NameAlias,
                    () =>
                        this.analogMathChannelSettingsView.ChannelNameControl.Text =
                        this.Channel.NameAlias.CurrentValue);
                eventCommandList.Add(
                    RegisterEventCommand.CreateKeyDownEventCommand(
                        this.analogMathChannelSettingsView.ChannelNameControl, this.OnNameChanged));

                // Operation
                attributeActionList.Add(
                    this.Channel.MathOperation,
                    () => this.UpdateMathOperation());
                eventCommandList.Add(
                    RegisterEventCommand.CreateSelectionChangedEventCommand(
                        this.analogMathChannelSettingsView.ChannelOperationControl, this.OnOperationChanged));

                attributeActionList.Add(
                    this.Channel.VerticalUnits,
                    () => this.UpdateMathVerticalUnits(this.Channel));

                attributeActionList.Add(
                    this.Channel.NameAlias,
                    () =>
                    AttributeUtility.UpdateControlFromModel(
                        this.analogMathChannelSettingsView.ChannelNameControl,
                        this.Channel.NameAlias));

                attributeActionList.Add(
                    this.Channel.VoltsPerDivision,
                    () => AttributeUtility.UpdateControlFromModel(
                        this.analogMathChannelSettingsView.VoltsPerDivisionControl,
                        this.Channel.VoltsPerDivision,
                        false));
                // The offset is stored in divisions but shown in volts. The current value and both
                // bounds go through the same conversion, so the control's range and value stay in
                // the same units.
                attributeActionList.Add(
                    this.Channel.VerticalDivisionsOffset,
                    () =>
                    {
                        var value = this.Channel.ConvertDivisionsToVolts(this.Channel.VerticalDivisionsOffset.CurrentValue);
                        var min = this.Channel.ConvertDivisionsToVolts(this.Channel.VerticalDivisionsOffset.Minimum);
                        var max = this.Channel.ConvertDivisionsToVolts(this.Channel.VerticalDivisionsOffset.Maximum);
                        var dcOffset = this.analogMathChannelSettingsView.DCOffsetControl;
                        // The range is assigned before the value, so the new value is applied
                        // against bounds computed for the current scale rather than the previous
                        // ones.
                        dcOffset.Range = Range.Create(min, max);
                        dcOffset.Value = value;
                        // The offset control can only be edited while the offset attribute is
                        // drawable. Its value and range are still refreshed when it is not.
                        dcOffset.IsEnabled = AttributeUtility.IsAttributeDrawable(this.Channel.VerticalDivisionsOffset);
                    });

                eventCommandList.Add(
                    RegisterEventCommand.CreateSelectionChangedEventCommand(
                        this.analogMathChannelSettingsView.VoltsPerDivisionControl, this.OnVoltsPerDivisionChanged));
                eventCommandList.Add(
                    RegisterEventCommand.CreateValueChangedEventCommand(
                        this.analogMathChannelSettingsView.DCOffsetControl, this.OnDCOffsetChanged));

                attributeActionList.Add(
                    this.Channel.FirstSource.Terminal,
                    () => AttributeUtility.UpdateControlFromModel(this.analogMathChannelSettingsView.Source1ComboBox, this.Channel.FirstSource));
                attributeActionList.Add(
                    this.Channel.SecondSource.Terminal,
                    () => AttributeUtility.UpdateControlFromModel(this.analogMathChannelSettingsView.Source2ComboBox, this.Channel.SecondSource));
                eventCommandList.Add(
                    RegisterEventCommand.CreateSelectionChangedEventCommand(
                        this.analogMathChannelSettingsView.Source1ComboBox, this.OnSource1Changed));
                eventCommandList.Add(
                    RegisterEventCommand.CreateSelectionChangedEventCommand(
                        this.analogMathChannelSettingsView.Source2ComboBox, this.OnSource2Changed));

                // The shared advanced-settings actions are appended to the same list after the
                // channel-specific ones.
                this.advancedSettingsInformation.AddAttributeActions(attributeActionList);
            }

            #endregion

            #region UpdateGui

            /// <summary>
            /// Updates the Math operation visual indicator.
            /// </summary>
            private void UpdateMathOperationIndicator()
            {
                // The operator text comes from a dictionary lookup, so an operation with no entry
                // in the map throws KeyNotFoundException.
                string mathOperator = DeviceUtility.MathOperatorStringForMathOperation[this.Channel.MathOperation.CurrentValue];
                // The displayed names come from each source's channel Name, not from the Terminal
                // attribute the refresh is registered on.
                string firstTerminal = this.Channel.FirstSource.Channel.Name.CurrentValue;
                string secondTerminal = this.Channel.SecondSource.Channel.Name.CurrentValue;
                string mathFormat = Strings.ArithmeticOperationFormat;
                // The arguments are passed as first source, operator, second source, matching
                // indices 0, 1 and 2 of the format. The current culture is used for formatting.
                string mathOperation = string.Format(CultureInfo.CurrentCulture, mathFormat, firstTerminal, mathOperator, secondTerminal);

                this.channelsView.ArithmeticOperation.Text = mathOperation;
            }

            /// <summary>
            /// Handles the mathChannelNameAliasChanged event of the channel control.
            /// </summary>
            /// <param name="sender">The sender object.</param>
            /// <param name="routedEventArgs">The event args for this event.</param>
            private void OnMathChannelNameAliasChanged(object sender, RoutedEventArgs routedEventArgs)
            {
                var control = sender as TextBox;
                // The text is read now, when focus is lost, and captured by the lambda. The queued
                // hardware action writes this value even if the text box changes before the action
                // runs.
                var newName = control.Text;
                this.Instrument.UpdateHardwareWithAction(
                    () => this.Channel.NameAlias.CurrentValue = newName,
                    interruptYielding: false);
            }

            /// <summary>
            /// Updates the Source Terminal GUI to match the IAttribute.
            /// </summary>
            /// <param name="channel">The channel.</param>
            private void UpdateMenu(IMsoAnalogMathChannel channel)
            {
                AttributeUtility.UpdateControlFromModel(this.analogMathChannelSettingsView.ChannelNameControl, channel.NameAlias);
                // If the operation attribute is unavailable, the operation control is hidden
                // rather than disabled.
                AttributeUtility.UpdateControlFromModel(
                    this.analogMathChannelSettingsView.ChannelOperationControl,
                    channel.MathOperation,
                    UnavailableControlAction.Hide);
            }

            /// <summary>
            /// Updates the Math operation GUI.
            /// </summary>
            private void UpdateMathOperation()
            {
                // An unavailable operation hides the control, as it does in UpdateMenu.
                AttributeUtility.UpdateControlFromModel(
                    this.analogMathChannelSettingsView.ChannelOperationControl,
                    this.Channel.MathOperation,
                    UnavailableControlAction.Hide);
            }

            /// <summary>
            /// Updates Math channel vertical units.
            /// </summary>
            /// <param name="channel">The channel.</param>
            private void UpdateMathVerticalUnits(IMsoAnalogMathChannel channel)
            {
                AttributeUtility.UpdateControlFromModel(this.analogMathChannelSettingsView.VerticalOffsetUnitsLabel, channel.VerticalUnits, false);
            }

            #endregion

            #region EventHandlers

            /// <summary>
            /// Called when return key is pressed to complete change in text of name.
            /// </summary>
            /// <param name="sender">The object sending the event.</param>
            /// <param name="e">The event parameters.</param>
            private void OnNameChanged(object sender, KeyEventArgs e)
            {
                var textBox = sender as TextBox;
                // Only the Return key commits the name; all other keys leave the model untouched.
                // Losing focus commits through the separate handler.
                if (e.Key == Key.Return)
                {
                    this.Instrument.UpdateHardwareWithAction(
                        () =>
                        {
                            AttributeUtility.UpdateModelFromControl(this.Channel.NameAlias, textBox);
                            // Focus is cleared inside the queued action, after the alias has been
                            // written.
                            GrayspaceHelper.Instance.ClearFocus();
                        },
                        interruptYielding: false);
                }
            }

            /// <summary>
            /// Called when the volts per division of the analog channel is changed.
            /// </summary>
            /// <param name="sender">The object sending the event.</param>
            /// <param name="e">The event parameters.</param>
            private void OnVoltsPerDivisionChanged(object sender, SelectionChangedEventArgs e)
            {
                var voltsPerDivisionControl = sender as ItemPicker;
                // SelectedValue is an object. The cast throws InvalidCastException if the picker
                // holds something other than a VoltsPerDivision.
                var newVoltsPerDivision = (VoltsPerDivision)(object)voltsPerDivisionControl.SelectedValue;
                // The averaging and persistence flags are read when the event fires and passed
                // alongside the action.
                this.Instrument.UpdateHardwareWithAction(() => { this.Channel.UpdateVoltsPerDivision(newVoltsPerDivision); },
                                                         this.Channel.SupportsAveraging,
                                                         this.Channel.SupportsPersistence,
                                                         interruptYielding: false);
            }

            /// <summary>
            /// Called when the DC offset is changed.
            /// </summary>
            /// <param name="sender">The object sending the event.</param>
            /// <param name="e">The event parameters.</param>
            private void OnDCOffsetChanged(object sender, EventArgs e)
            {
                var offsetControl = sender as NumericTextBox<double>;
                // The volts-to-divisions conversion runs here, before the hardware action is
                // queued. It uses the channel's scale as it stands when the event fires, not when
                // the action executes.
                var divisions = this.Channel.ConvertVoltsToDivisions(offsetControl.Value);

                this.Instrument.UpdateHardwareWithAction(
                    () =>
                        {
                            this.Channel.UpdateVerticalDivisionsOffset(divisions);
                        },
                    this.Channel.SupportsAveraging,
                    this.Channel.SupportsPersistence,
                    interruptYielding: false);
            }

            /// <summary>
            /// An event handler for when either the analog Math operation has been changed.
            /// </summary>
            /// <param name="sender">The UI sender of the event.</param>
            /// <param name="e">The event arguments.</param>
            private void OnOperationChanged(object sender, EventArgs e)
            {
                // This is a direct cast, so a sender other than a ComboBox throws
                // InvalidCastException instead of producing null.
                ComboBox operationComboBox = (ComboBox)sender;
                this.Instrument.UpdateHardwareWithAction(
                    () =>
                        {
                            AttributeUtility.UpdateModelFromControl(this.Channel.MathOperation, operationComboBox);
                            // Choosing an operation also switches the channel on, unless the
                            // instrument reports Enabled as read-only. In that case the operation
                            // is still written.
                            if (this.Channel.Enabled.Access != AttributeAccess.ReadOnly)
                            {
                                this.Channel.Enabled.CurrentValue = true;
                            }

                            // The value reported to analytics is read back from the model after
                            // the update, not taken from the combo box.
                            SfpAnalytics.Instance.UpdatedMathChannel(this.Channel.MathOperation.CurrentValue);
                        },
                    this.Channel.SupportsAveraging,
                    this.Channel.SupportsPersistence,
                    interruptYielding: false);
            }

            /// <summary>
            /// Occurs when the source1 of channel changes.
            /// </summary>
            /// <param name="sender">The object sending the event.</param>
            /// <param name="e">The event parameters.</param>
            private void OnSource1Changed(object sender, EventArgs e)
            {
                this.OnSourceChanged(sender as ComboBox, this.Channel.FirstSource);
            }

            /// <summary>
            /// Occurs when the source2 of channel changes.
            /// </summary>
            /// <param name="sender">The object sending the event.</param>
            /// <param name="e">The event parameters.</param>
            private void OnSource2Changed(object sender, EventArgs e)
            {
                this.OnSourceChanged(sender as ComboBox, this.Channel.SecondSource);
            }

            /// <summary>
            /// Updates a source of the channel from its combo box.
            /// </summary>
            /// <param name="comboBox">The combo box containing the updated value.</param>
            /// <param name="source">The source to update.</param>
            private void OnSourceChanged(ComboBox comboBox, IAnalogChannelSource source)
            {
                // If the terminal is not controllable the selection is ignored and no hardware
                // update is queued.
                if (AttributeUtility.IsAttributeControllable(source.Terminal))
                {
                    this.Instrument.UpdateHardwareWithAction(
                        () =>
                        {
                            source.Terminal.CurrentValue = (AnalogChannelName)comboBox.SelectedValue;
                            // Selecting a source turns the channel on as part of the same hardware
                            // action.
                            this.Channel.Enabled.CurrentValue = true;
                        },
                        this.Channel.SupportsAveraging,
                        this.Channel.SupportsPersistence,
                        interruptYielding: false);
                }
            }

            #endregion
        }

        /// <summary>
        /// Represents controller for a single analog FFT channel.
        /// </summary>
        internal sealed partial class MsoAnalogFftChannelFeatureController : MiscellaneousChannelFeatureController
        {
            #region Fields

            /// <summary>
            /// All controls are 9 digits long.
            /// </summary>
            private const int DigitsToDisplayForDigitPicker = 9;

            private readonly MsoAnalogFftChannelSettingsView settingsView = new MsoAnalogFftChannelSettingsView();

            /// <summary>
            /// Description of the Control attribute.
            /// </summary>
            private readonly AdvancedChannelSettingsInformation advancedSettingsInformation;

            /// <summary>
            /// All fft windows.
            /// </summary>
            private readonly ObservableCollection<GroupedEnum<FftWindowType>> fftWindows = new ObservableCollection<GroupedEnum<FftWindowType>>();

            /// <summary>
            /// The channel for this instance.
            /// </summary>
            private readonly IMsoAnalogFftChannel channel;

            /// <summary>
            /// The msoInstrumentView for this instance.
            /// </summary>
            private readonly MsoInstrumentView msoInstrumentView;

            /// <summary>
            /// The channelsView for this instance.
            /// </summary>
            private readonly MiscellaneousChannelsView channelsView;

            #endregion

            #region Constructor

            /// <summary>
            /// Initializes a new instance of the MsoAnalogFftChannelFeatureController class.
            /// </summary>
            /// <param name="controller">The instrument controller.</param>
            /// <param name="msoInstrumentView">The msoInstrumentView.</param>
            /// <param name="channel">The scope analog FFT channel.</param>
            /// <param name="channelsView">The channelsView</param>
            internal MsoAnalogFftChannelFeatureController(
                InstrumentController<IMsoInstrument> controller,
                MsoInstrumentView msoInstrumentView,
                IMsoAnalogFftChannel channel,
                MiscellaneousChannelsView channelsView)
                : base(controller)
            {
                // The settings view field is initialized before the constructor body runs, so it
                // is available for the settings information.
                this.advancedSettingsInformation = new AdvancedChannelSettingsInformation(channel, settingsView, MiscellaneousChannelType.Math);
                this.channel = channel;
                this.msoInstrumentView = msoInstrumentView;
                this.channelsView = channelsView;
            }

            #endregion

            #region Properties

            /// <summary>
            /// Gets the advanced channel settings information.
            /// </summary>
            internal override AdvancedChannelSettingsInformation AdvancedSettingsInformation
            {
                get
                {
                    return this.advancedSettingsInformation;
                }
            }

            #region View Independent properties

            // These properties are not tied to the lifetime of the View, and are not tied to the Analog channel
            // instance, however are tied to the controller since they are created as references to the View during
            // construction.

            /// <summary>
            /// Gets or sets the FFT plot.
            /// </summary>
            private Plot FftPlot
            {
                get;
                set;
            }

            #endregion

            #endregion

            #region Public

            /// <summary>
            /// Creates menu items for this controller to be added to the Advanced Settings Menu.
            /// </summary>
            /// <returns>A collection of Advanced Settings Menu items.</returns>
            public override ReadOnlyCollection<Control> CollectAdvancedSettingsMenuItems()
            {
                // This controller adds no advanced menu items and returns null.
                return null;
            }

            /// <summary>
            /// Initializes UI based on model.
            /// </summary>
            public override void InitializeComponentsInternal()
            {
                // The FFT plot is found by the same naming rule. First throws if the graph has no
                // such plot.
                string mathPlotName = string.Format("{0}Plot", AnalogChannelName.Fft);
                this.FftPlot = this.msoInstrumentView.MixedGraph.Plots.First(mixedPlot => mixedPlot.Name == mathPlotName).AnalogPlot;
                // The FFT plot is bound to the graph's second axis. If that axis is not an
                // AxisDouble, the cast yields null.
                this.FftPlot.HorizontalScale = this.msoInstrumentView.MixedGraph.Axes[1] as AxisDouble;

                // Source
                this.UpdateControlFromModel(this.settingsView.SourceComboBox, this.channel.Source);

                var fftParameters = this.channel.FftParameters;
                // Center frequency and frequency-per-division are initialized from the model
                // before the update calls below refresh them.
                AttributeUtility.InitializeControlFromModel(this.settingsView.FftCenter, fftParameters.CenterFrequency);
                AttributeUtility.InitializeControlFromModel(this.settingsView.FftFrequencyPerDivision, fftParameters.FrequencyPerDivision);
                // The window list is filled through fftWindows, and each window name is mapped to
                // its group by GetGroupFromWindowName.
                AttributeUtility.UpdateControlFromModel(this.settingsView.FftWindowTypeComboBox, fftParameters.WindowType, this.fftWindows, fftParameters.GetGroupFromWindowName);
                AttributeUtility.UpdateControlFromModel(this.settingsView.FftCenter, fftParameters.CenterFrequency);
                AttributeUtility.UpdateControlFromModel(this.settingsView.FftFrequencyPerDivision, fftParameters.FrequencyPerDivision);

                AttributeUtility.UpdateControlFromModel(this.settingsView.ChannelNameControl, this.channel.NameAlias);

                var currentUICultureLanguage = LanguageUtility.CurrentUICultureLanguage;
                // French and German always get the shorter frequency label, whatever the operating
                // system. The Windows XP check is reached only for other languages.
                if (currentUICultureLanguage == Language.French || currentUICultureLanguage == Language.German)
                {
                    this.OverrideFrequencyPerDivLabel(Strings.Frequency);
                }
                else if (LanguageUtility.OperatingSystemIsWindowsXp)
                {
                    // Only on Windows XP, Simplified Chinese, Korean and Japanese use the short
                    // label. Every other language keeps the label from the view.
                    switch (currentUICultureLanguage)
                    {
                        case Language.ChineseSimplified:
                        case Language.Korean:
                        case Language.Japanese:
                            this.OverrideFrequencyPerDivLabel(Strings.FrequencyShort);
                            break;
                        default:
                            break;
                    }
                }
            }

            #endregion

            #region Construct Lists for Attributes and Events

            /// <summary>
            /// Creates Attribute and event lists for main section.
            /// </summary>
            /// <param name="attributeActionList">the Attribute action list created.</param>
            /// <param name="eventCommandList">The event action list created.</param>
            protected override void CollectMainAttributesAndEventsLists(
                out AttributeActionList attributeActionList, out EventCommandList eventCommandList)
            {
                attributeActionList = new AttributeActionList();
                eventCommandList = new EventCommandList(false);
                attributeActionList.Add(
                    this.channel.NameAlias,
                    () => AttributeUtility.UpdateControlFromModel(this.channelsView.FftAlias, this.channel.NameAlias));
                attributeActionList.Add(
                    this.channel.Source.Terminal,
                    () => AttributeUtility.UpdateControlFromModel(this.channelsView.FftSource, this.channel.Source.Terminal, false));
                // The main view shows the frequency-per-division using the attribute's LowerBound
                // field.
                attributeActionList.Add(
                    this.channel.FftParameters.FrequencyPerDivision,
                    () => AttributeUtility.UpdateControlFromModel(
                        this.channelsView.FftFrequencyPerDivision,
                        this.channel.FftParameters.FrequencyPerDivision,
                        NumericAttributeField.LowerBound));
                attributeActionList.Add(
                    this.channel.VoltsPerDivision,
                    () => AttributeUtility.UpdateControlFromModel(this.channelsView.FftVoltsPerDivision, this.channel.VoltsPerDivision, false));
                // The center frequency in the main view also uses the LowerBound field.
                attributeActionList.Add(
                    this.channel.FftParameters.CenterFrequency,
                    () => AttributeUtility.UpdateControlFromModel(
                        this.channelsView.FftCenterFrequency,
                        this.channel.FftParameters.CenterFrequency,
                        NumericAttributeField.LowerBound));
            }

            /// <summary>
            /// Creates Attribute and event lists for settings section.
            /// </summary>
            /// <param name="attributeActionList">the Attribute action list created.</param>
            /// <param name="eventCommandList">The event action list created.</param>
            protected override void CollectSettingsAttributesAndEventsLists(
                out AttributeActionList attributeActionList, out EventCommandList eventCommandList)
            {
                attributeActionList = new AttributeActionList();
                eventCommandList = new EventCommandList(false);
                // The advanced-settings actions are added to the list before any channel-specific
                // action.
                this.advancedSettingsInformation.AddAttributeActions(attributeActionList);

                // Name
                eventCommandList.Add(
                    RegisterEventCommand.CreateLostFocusEventCommand(
                        this.settingsView.ChannelNameControl, this.OnMathChannelNameAliasChanged));
                attributeActionList.Add(
                    this.channel.NameAlias,
                    () => this.settingsView.ChannelNameControl.Text = this.channel.NameAlias.CurrentValue);
                eventCommandList.Add(
                    RegisterEventCommand.CreateKeyDownEventCommand(
                        this.settingsView.ChannelNameControl, this.OnNameChanged));

                attributeActionList.Add(
                    this.channel.VerticalUnits,
                    () => this.UpdateMathVerticalUnits(this.channel));

                attributeActionList.Add(
                    this.channel.NameAlias,
                    () =>
                    AttributeUtility.UpdateControlFromModel(
                        this.settingsView.ChannelNameControl,
                        this.channel.NameAlias));

                attributeActionList.Add(
                    this.channel.VoltsPerDivision,
                    () => AttributeUtility.UpdateControlFromModel(this.settingsView.VoltsPerDivisionControl, this.channel.VoltsPerDivision, false));
                eventCommandList.Add(
                    RegisterEventCommand.CreateSelectionChangedEventCommand(
                        this.settingsView.VoltsPerDivisionControl, this.OnVoltsPerDivisionChanged));

                attributeActionList.Add(
                    this.channel.VerticalDivisionsOffset,
                    () =>
                    {
                        var value = this.channel.ConvertDivisionsToVolts(this.channel.VerticalDivisionsOffset.CurrentValue);
                        var min = this.channel.ConvertDivisionsToVolts(this.channel.VerticalDivisionsOffset.Minimum);
                        var max = this.channel.ConvertDivisionsToVolts(this.channel.VerticalDivisionsOffset.Maximum);
                        var dcOffset = this.settingsView.DCOffsetControl;
                        // The range is set before the value, so the value is applied against the
                        // bounds derived from the current scale.
                        dcOffset.Range = Range.Create(min, max);
                        dcOffset.Value = value;
                        dcOffset.IsEnabled = AttributeUtility.IsAttributeDrawable(this.channel.VerticalDivisionsOffset);
                    });
                eventCommandList.Add(
                    RegisterEventCommand.CreateValueChangedEventCommand(
                        this.settingsView.DCOffsetControl, this.OnDCOffsetChanged));

                // Source
                attributeActionList.Add(this.channel.Source.Terminal, () => this.UpdateControlFromModel(this.settingsView.SourceComboBox, this.channel.Source));
                eventCommandList.Add(
                    RegisterEventCommand.CreateSelectionChangedEventCommand(
                        this.settingsView.SourceComboBox, this.OnSourceChanged));

                ////Fft settings
                this.advancedSettingsInformation.AddAttributeActions(attributeActionList);
                attributeActionList.Add(this.channel.FftParameters.WindowType, this.UpdateFftWindowType);
                eventCommandList.Add(
                    RegisterEventCommand.CreateSelectionChangedEventCommand(
                        this.settingsView.FftWindowTypeComboBox, this.OnFftWindowTypeChanged));

                // Center frequency and frequency-per-division share a refresh, because the digit
                // widths of both pickers are kept equal.
                attributeActionList.Add(
                    this.channel.FftParameters.CenterFrequency,
                    () => this.UpdateFrequencyPerDivisionAndCenter());
                eventCommandList.Add(
                    RegisterEventCommand.CreateValueChangedEventCommand(
                        this.settingsView.FftCenter,
                        this.OnFftCenterFrequencyChanged));

                // Same refresh as the center frequency, so a change to either value realigns both
                // pickers.
                attributeActionList.Add(
                    this.channel.FftParameters.FrequencyPerDivision,
                    () => this.UpdateFrequencyPerDivisionAndCenter());
                eventCommandList.Add(
                    RegisterEventCommand.CreateValueChangedEventCommand(
                        this.settingsView.FftFrequencyPerDivision,
                        this.OnFftFrequencyPerDivChanged));
            }

            #endregion

            #region UpdateGui           
            
            /// <summary>
            /// Overrides Frequency Per Division Label.
            /// </summary>
            /// <param name="newString">The new label to Override With.</param>
            private void OverrideFrequencyPerDivLabel(string newString)
            {
                this.channelsView.FftFrequencyPerDivisionTitle.Text = newString;
                // Only the visible title is shortened; the tooltip keeps the full
                // frequency-per-division text.
                Tooltip.SetTitle(this.channelsView.FftFrequencyPerDivisionTitle, Strings.FrequencyPerDiv);
            }

            /// <summary>
            /// Updates Frequency and span based on changes to center frequency.
            /// </summary>
            private void UpdateFrequencyPerDivisionAndCenter()
            {
                // The model values are pushed to both controls before the digit counts are read.
                // The counts compared below are therefore the ones produced by the current values.
                AttributeUtility.UpdateControlFromModel(this.settingsView.FftCenter, this.channel.FftParameters.CenterFrequency);
                AttributeUtility.UpdateControlFromModel(this.settingsView.FftFrequencyPerDivision, this.channel.FftParameters.FrequencyPerDivision);
                
                // The center frequency and frequency-per-division digit pickers are given the same
                // number of digits so their values line up. For example, 6 and 9 digits become 9
                // for both. The width only ever grows to the larger of the two, never shrinks to
                // the smaller.
                var frequencyPerDivisionDigits = this.settingsView.FftFrequencyPerDivision.DigitsToDisplay;
                var centerFrequencyDigits = this.settingsView.FftCenter.DigitsToDisplay;
                var maxDigits = Math.Max(frequencyPerDivisionDigits, centerFrequencyDigits);
                this.settingsView.FftCenter.DigitsToDisplay = maxDigits;
                this.settingsView.FftFrequencyPerDivision.DigitsToDisplay = maxDigits;
            }

            #endregion

            #region EventHandlers

            /// <summary>
            /// Handles the mathChannelNameAliasChanged event of the channel control.
            /// </summary>
            /// <param name="sender">The sender object.</param>
            /// <param name="routedEventArgs">The event args for this event.</param>
            private void OnMathChannelNameAliasChanged(object sender, RoutedEventArgs routedEventArgs)
            {
                var control = sender as TextBox;
                var newName = control.Text;
                this.Instrument.UpdateHardwareWithAction(
                    () => this.channel.NameAlias.CurrentValue = newName,
                    false);
            }

            /// <summary>
            /// Called when return key is pressed to complete change in text of name.
            /// </summary>
            /// <param name="sender">The object sending the event.</param>
            /// <param name="e">The event parameters.</param>
            private void OnNameChanged(object sender, KeyEventArgs e)
            {
                var textBox = sender as TextBox;
                if (e.Key == Key.Return)
                {
                    this.Instrument.UpdateHardwareWithAction(
                        () =>
                        {
                            AttributeUtility.UpdateModelFromControl(this.channel.NameAlias, textBox);
                            // Focus is cleared only after the alias has been updated from the text
                            // box.
                            GrayspaceHelper.Instance.ClearFocus();
                        },
                        false);
                }
            }

            /// <summary>
            /// Called when the vertical sensitivity per division of the analog channel is changed.
            /// </summary>
            /// <param name="sender">The object sending the event.</param>
            /// <param name="e">The event parameters.</param>
            private void OnVoltsPerDivisionChanged(object sender, SelectionChangedEventArgs e)
            {
                var voltsPerDivisionControl = sender as ItemPicker;
                // SelectedValue must hold a VoltsPerDivision; any other type makes this cast
                // throw.
                var newVoltsPerDivision = (VoltsPerDivision)(object)voltsPerDivisionControl.SelectedValue;
                this.Instrument.UpdateHardwareWithAction(() => { this.channel.UpdateVoltsPerDivision(newVoltsPerDivision); },
                                                         this.channel.SupportsAveraging,
                                                         this.channel.SupportsPersistence,
                                                         false);
            }

            /// <summary>
            /// Called when the DC offset is changed.
            /// </summary>
            /// <param name="sender">The object sending the event.</param>
            /// <param name="e">The event parameters.</param>
            private void OnDCOffsetChanged(object sender, EventArgs e)
            {
                var offsetControl = sender as NumericTextBox<double>;
                // The conversion to divisions happens before queuing, so the scale in effect when
                // the value changed is the one applied.
                var divisions = this.channel.ConvertVoltsToDivisions(offsetControl.Value);

                this.Instrument.UpdateHardwareWithAction(
                    () =>
                        {
                            this.channel.UpdateVerticalDivisionsOffset(divisions);
                        },
                    this.channel.SupportsAveraging,
                    this.channel.SupportsPersistence,
                    false);
            }

            /// <summary>
            /// Called when the Source of the channel is changed.
            /// </summary>
            /// <param name="sender">The object sending the event.</param>
            /// <param name="e">The event parameters.</param>
            private void OnSourceChanged(object sender, EventArgs e)
            {
                var terminalComboBox = sender as ComboBox;
                var source = this.channel.Source;
                // The updater does not read its parameter. The new terminal is taken from the
                // combo box's SelectedValue when the action runs.
                Action<AnalogChannelName> updater = analogChannelName =>
                {
                    this.Instrument.UpdateHardwareWithAction(
                        () =>
                            {
                                source.Terminal.CurrentValue = (AnalogChannelName)terminalComboBox.SelectedValue;
                                // Changing the source also enables the FFT channel within the same
                                // hardware action.
                                this.channel.Enabled.CurrentValue = true;
                            },
                        this.channel.SupportsAveraging,
                        this.channel.SupportsPersistence,
                        false);
                };
                // AttributeUtility decides, from the source and the combo box, whether the updater
                // is invoked.
                AttributeUtility.UpdateModelFromControl(source, terminalComboBox, updater);
            }

            /// <summary>
            /// Called when Fft window type is changed.
            /// </summary>
            /// <param name="sender">The object sending the event.</param>
            /// <param name="e">The event arguments.</param>
            private void OnFftWindowTypeChanged(object sender, EventArgs e)
            {
                var windowType = sender as ComboBox;
                this.Instrument.UpdateHardwareWithAction(
                () =>
                {
                    // The window type is written to the model inside the hardware action, along
                    // with the channel's averaging and persistence flags.
                    AttributeUtility.UpdateModelFromControl(this.channel.FftParameters.WindowType, windowType);
                },
                this.channel.SupportsAveraging,
                this.channel.SupportsPersistence,
                false);
            }

            /// <summary>
            /// Called when Fft center frequency is changed.
            /// </summary>
            /// <param name="sender">The object sending the event.</param>
            /// <param name="e">The event arguments.</param>
            private void OnFftCenterFrequencyChanged(object sender, EventArgs e)
            {
                var center = sender as DigitControl;

                // ScheduleHardwareUpdateAfterDelay exists only on MsoInstrumentController, hence
                // the cast. A different controller type gives null here.
                MsoInstrumentController controller = this.InstrumentController as MsoInstrumentController;
                // Center frequency and frequency-per-division changes are scheduled after a delay,
                // unlike the other settings, which are passed straight to
                // UpdateHardwareWithAction.
                controller.ScheduleHardwareUpdateAfterDelay(
                    () => AttributeUtility.UpdateModelFromControl(this.channel.FftParameters.CenterFrequency, center),
                    this.channel.SupportsAveraging,
                    this.channel.SupportsPersistence);
            }

            /// <summary>
            /// Called when Fft span is changed.
            /// </summary>
            /// <param name="sender">The object sending the event.</param>
            /// <param name="e">The event arguments.</param>
            private void OnFftFrequencyPerDivChanged(object sender, EventArgs e)
            {
                var span = sender as DigitControl;

                // Same scheduling as the center frequency. The cast yields null if the controller
                // is not an MsoInstrumentController.
                MsoInstrumentController controller = this.InstrumentController as MsoInstrumentController;
                controller.ScheduleHardwareUpdateAfterDelay(
                    () => AttributeUtility.UpdateModelFromControl(this.channel.FftParameters.FrequencyPerDivision, span),
                    this.channel.SupportsAveraging,
                    this.channel.SupportsPersistence);
            }

            #endregion

            /// <summary>
            /// Updates spectral channel vertical units.
            /// </summary>
            /// <param name="channel">The channel.</param>
            private void UpdateMathVerticalUnits(IMsoAnalogFftChannel channel)
            {
                AttributeUtility.UpdateControlFromModel(this.settingsView.VerticalOffsetUnitsLabel, channel.VerticalUnits, false);
            }

            /// <summary>
            /// Updates the source terminal gui.
            /// </summary>
            /// <param name="comboBox">The combo box to update.</param>
            /// <param name="sourceTerminal">The attribute to link the value of the controls to.</param>
            private void UpdateControlFromModel(ComboBox comboBox, IAnalogChannelSource sourceTerminal)
            {
                // This is a thin wrapper so the source combo box is refreshed the same way during
                // initialization and from the attribute action.
                AttributeUtility.UpdateControlFromModel(comboBox, sourceTerminal);
            }
        }
    }
}
