/*
 * Binds the first channel of a function generator to a WPF front panel, in both directions. The
 * base controller asks this class to wire up controls, build the advanced-settings menu items, and
 * collect attribute actions and event commands. Model changes reach the view through the attribute
 * actions, each of which redraws the controls that depend on the attribute that changed. User
 * input travels back through the event handlers, which write attributes and then push them to
 * hardware, either right away through UpdateHardwareWithAction or later through
 * ScheduleHardwareUpdateAfterDelay. CollectAdvancedSettingsMenuItems has to run before
 * CollectMainAttributesAndEventsLists, because the second registers clicks on menu items that only
 * the first creates.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Numerics;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;
using NationalInstruments.SoftFrontPanel.Resources;
using Button = NationalInstruments.SoftFrontPanel.Controls.Button;
using NationalInstruments.Controls.Primitives;
using ToggleButton = System.Windows.Controls.Primitives.ToggleButton;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal sealed class FGenInstrumentController : InstrumentController<IFGenInstrument>
    {
        #region Control update vertical height constants

        /// <summary>
        /// VisibilityForControl compares the view's height with these thresholds and shows a
        /// control only when the height is at least its threshold. For example, at a height of 420
        /// the standard amplitude/offset slider (350) and the arbitrary output-range slider (410)
        /// can show, while the firmware message (475) and the arbitrary waveform details (550) stay
        /// collapsed.
        /// </summary>
        private const double HeightToShowStandardWaveformsSuperSlider = 350;
        private const double HeightToShowArbWaveformDetails = 550;
        private const double HeightToShowFirmwareUpgradeMessage = 475;
        private const double HeightToShowArbWaveformSuperSlider = 410;

        #endregion Control update vertical height constants

        #region Constant fields

        /// <summary>
        /// Every model read and write in this controller indexes Instrument.Channels with this
        /// value, so only this one channel is ever displayed or driven.
        /// </summary>
        private const int SupportedChannelIndex = 0;
        /// <summary>
        /// Built in the constructor from the parent window. OnBrowseForWaveformButtonClicked shows
        /// its dialog, and its file-changed event is registered to OnArbWaveformFileChanged.
        /// </summary>
        private readonly SelectArbWaveformFileDialogStrategy _waveformFileDialogStrategy;
        /// <summary>
        /// The one view instance for the life of the controller. Every control reference below is
        /// taken from it.
        /// </summary>
        private readonly FGenInstrumentView _view = new FGenInstrumentView();
        /// <summary>
        /// Backing collection for the arbitrary waveform combo box. UpdateArbAvailableWaveforms
        /// passes this same instance to AttributeUtility on every refresh.
        /// </summary>
        private readonly ObservableCollection<GroupedEnum<int>> _availableWaveformsCollection = new ObservableCollection<GroupedEnum<int>>();
        /// <summary>
        /// Maps each waveform toggle button to the waveform type it selects.
        /// UpdateWaveformFromModel reads it to check the matching button, and WaveformChanged reads
        /// it to find which type to write into the model.
        /// </summary>
        private readonly IDictionary<ToggleButton, FGenWaveformType> _buttonMapping = new Dictionary<ToggleButton, FGenWaveformType>();

        #endregion Constant fields

        #region System.Windows.Control variables

        /// <summary>
        /// A menu item used for changing the Output Filter of the FGen.
        /// </summary>
        private MenuItem _filterMenuItem = null;

        /// <summary>
        /// The menu items used for triggering self calibration.
        /// </summary>
        private MenuItem _selfCalibrateMenuItem = null;

        /// <summary>
        /// Progress window shown while doing a calibration.
        /// </summary>
        private ModalProgressWindow _progressWindow = null;

        #endregion System.Windows.Control variables

        #region Constructors

        /// <summary>
        /// FGenInstrumentController constructor.
        /// </summary>
        /// <param name="instrument">Instrument associated with the instrument controller.</param>
        /// <param name="window">Instrument controller's parent window.</param>
        internal FGenInstrumentController(IFGenInstrument instrument, Window window) : base(instrument)
        {
            // The window is checked before it is handed to the file-dialog strategy.
            Verifier.VerifyArgumentIsNotNull(window, "window");
            _waveformFileDialogStrategy = new SelectArbWaveformFileDialogStrategy(window);
        }

        #endregion Constructors

        #region Overridden properties and methods

        /// <summary>
        /// Gets the FGen instrument view.
        /// </summary>
        public override InstrumentView InstrumentView
        {
            // Each read wraps the same _view in a new InstrumentView object, so callers always
            // reach the same underlying controls.
            get { return new InstrumentView(_view); }
        }

        /// <summary>
        /// Gets the visibility of the maximize button.
        /// </summary>
        public override Visibility MaximizeButtonVisibility
        {
            get { return Visibility.Collapsed; }
        }

        /// <summary>
        /// Gets the visibility of the advanced settings menu.
        /// </summary>
        public override Visibility AdvancedSettingsMenuVisibility
        {
            get { return Visibility.Visible; }
        }

        /// <summary>
        /// Initializes the controls in the FGen instrument view.
        /// </summary>
        public override void InitializeComponentsInternal()
        {
            // Clearing first means a repeated initialization starts from an empty map and the
            // mapping always holds exactly the five buttons below.
            _buttonMapping.Clear();
            _buttonMapping.AddRange(new Dictionary<ToggleButton, FGenWaveformType>()
            {
                {_view.SineButton, FGenWaveformType.Sine},
                {_view.SquareButton, FGenWaveformType.Square},
                {_view.TriangleButton, FGenWaveformType.Triangle},
                {_view.DCVoltageButton, FGenWaveformType.DCVoltage},
                {_view.ArbWaveformButton, FGenWaveformType.ArbitraryWaveform}
            });

            // The arbitrary waveform group is checked with Verifier before its voltage limits and
            // sample rate are read. This assumes the channel exposes arbitrary waveform support.
            var arbitraryWaveform = FGenChannel.ArbitraryWaveform;
            Verifier.VerifyValueIsNotNull(arbitraryWaveform, "arbitraryWaveform");
            // The output-range slider can move only within the instrument's minimum to maximum
            // output voltage. The same range is what the slider's amplitude and offset are later
            // converted against in OnArbWaveformOutputRangeChanged.
            _view.ArbWaveformOutputRangeControl.FullRange = new Range<double>(
                arbitraryWaveform.MinimumInstrumentOutputVoltage,
                arbitraryWaveform.MaximumInstrumentOutputVoltage);
            AttributeUtility.InitializeControlFromModel(_view.SampleRateDigitControl, arbitraryWaveform.SampleRate);

            // Initialize the frequency digit control with the known frequency range for the given front panel device.
            // This prevents the control from being enabled when the window is first shown, but the frequency range
            // attributes have not been setup yet.
            AttributeUtility.InitializeControlFromModel(_view.FrequencyControl, FGenChannel.Frequency);
        }

        /// <summary>
        /// Collect all items for the FGen's advanced settings menu
        /// </summary>
        /// <returns>All items for the FGen's advanced settings menu</returns>
        protected override ReadOnlyCollection<Control> CollectAdvancedSettingsMenuItems()
        {
            // Items are added in display order: the output filter toggle, a separator, the
            // self-calibrate item with its own separator only when the channel has a SelfCalibrate
            // attribute, and finally the output impedance pinout item.
            var extraAdvancedMenuItems = new List<Control>();

            // Output filter
            _filterMenuItem = new MenuItem()
                {
                    Header = Strings.OutputFilter,
                    IsCheckable = true
                };
            extraAdvancedMenuItems.Add(_filterMenuItem);

            extraAdvancedMenuItems.Add(new Separator());

            // Calibrate
            _selfCalibrateMenuItem = new MenuItem { Header = Strings.FGenSelfCalibrate };

            if (FGenChannel.SelfCalibrate != null)
            {
                extraAdvancedMenuItems.Add(_selfCalibrateMenuItem);
                extraAdvancedMenuItems.Add(new Separator());
            }

            // Sets the initial enabled state and progress-window state now that
            // _selfCalibrateMenuItem exists. Later changes arrive through the SelfCalibrate
            // attribute action.
            UpdateSelfCalibrationMenuEnabled();

            // This item has no handler in this class. Its click goes through
            // WindowController.PinoutCommand, with OutputImpedance as the parameter.
            var pinoutMenuItem = new MenuItem
            {
                Command = WindowController.PinoutCommand,
                Header = Strings.OutputImpedance,
                CommandParameter = PinoutType.OutputImpedance
            };

            extraAdvancedMenuItems.Add(pinoutMenuItem);

            return new ReadOnlyCollection<Control>(extraAdvancedMenuItems);
        }

        /// <summary>
        /// Collect all the lists of attributes, commands and events associated with the instrument's main controls.
        /// </summary>
        /// <param name="attributeActionList">A collection of attributes and their update actions that
        /// are associated with the instrument's main controls, to be polulated and returned.</param>
        /// <param name="eventCommandList">A collection of events and their handlers that are associated with
        /// the instrument's main controls, to be polulated and returned.</param>
        protected override void CollectMainAttributesAndEventsLists(out AttributeActionList attributeActionList, out EventCommandList eventCommandList)
        {
            attributeActionList = new AttributeActionList();
            eventCommandList = new EventCommandList(false);

            // Every lambda below closes over this one channel object, so each action reads current
            // values from the same attributes.
            var target = Instrument.Channels[SupportedChannelIndex];

            // A change in Enabled refreshes nearly the whole main panel: the start button, the
            // waveform buttons, the amplitude/offset controls, frequency, and the
            // duty-cycle/symmetry control.
            attributeActionList.Add(target.Enabled, () =>
            {
                AttributeUtility.UpdateControlFromModel(_view.StartButton, target.Enabled);
                // The start button stays enabled only if the model allows it and one of three
                // things is true: it is already on, so it can always be stopped; the waveform is
                // not arbitrary; or arbitrary data is available. For example, with arbitrary
                // selected, the generator stopped and no data loaded, the button is disabled.
                _view.StartButton.IsEnabled = _view.StartButton.IsEnabled
                    && ((_view.StartButton.IsChecked ?? false) || target.WaveformType.CurrentValue != FGenWaveformType.ArbitraryWaveform || target.ArbitraryWaveform.Data.Available);

                UpdateWaveformFromModel(target.WaveformType);

                AttributeUtility.UpdateControlFromModel(_view.AmplitudeOffsetControl, target.Amplitude, target.VoltageMode, target.DCOffset, target.WaveformType);
                AttributeUtility.UpdateControlFromModel(_view.FrequencyControl, target.Frequency);
                AttributeUtility.UpdateControlFromModel(_view.AmplitudeControl, target.Amplitude);
                AttributeUtility.UpdateControlFromModel(_view.DCOffsetControl, target.DCOffset);
                AttributeUtility.UpdateControlFromModel(_view.DutyCycleControl, target.DutyCycle);

                // Triangle waves show Symmetry in the shared duty-cycle control, and every other
                // waveform shows DutyCycle. The second argument is the attribute the helper falls
                // back on when deciding whether to skip the update.
                if (target.WaveformType.CurrentValue == FGenWaveformType.Triangle)
                {
                    UpdateDutyCycleSymmetryFromModel(target.Symmetry, target.DutyCycle, Strings.Symmetry);
                }
                else
                {
                    UpdateDutyCycleSymmetryFromModel(target.DutyCycle, target.Symmetry, Strings.DutyCycle);
                }
            });

            attributeActionList.Add(target.WaveformType, () =>
            {
                // A change of waveform type also fades the arbitrary-waveform controls in or out
                // and re-evaluates the Load button and the firmware-upgrade message.
                var waveformTypeModel = target.WaveformType;
                UpdateWaveformFromModel(waveformTypeModel);
                UpdateArbControlsContainerVisibility(waveformTypeModel.CurrentValue);

                // The update frequency, amplitude and dutycycle/symmetry need to be called
                // because switching wave forms changes the allowed values
                AttributeUtility.UpdateControlFromModel(_view.FrequencyControl, target.Frequency);
                AttributeUtility.UpdateControlFromModel(_view.AmplitudeControl, target.Amplitude);
                AttributeUtility.UpdateControlFromModel(_view.AmplitudeOffsetControl, target.Amplitude, target.VoltageMode, target.DCOffset, waveformTypeModel);
                // Both orders are called on purpose. The helper returns immediately for whichever
                // attribute is unavailable while the other is available. So if DutyCycle is
                // unavailable and Symmetry is available, the first call does nothing and the
                // second draws Symmetry with the Symmetry label.
                UpdateDutyCycleSymmetryFromModel(target.DutyCycle, target.Symmetry, Strings.DutyCycle);
                UpdateDutyCycleSymmetryFromModel(target.Symmetry, target.DutyCycle, Strings.Symmetry);
                // Loading a waveform file is allowed only when the waveform type can be controlled
                // and arbitrary is the selected type.
                _view.LoadWaveformFileButton.IsEnabled = AttributeUtility.IsAttributeControllable(waveformTypeModel) && waveformTypeModel.CurrentValue == FGenWaveformType.ArbitraryWaveform;
                UpdateArbitraryWaveformNeedFirmwareUpgradeMessages(this.FGenChannel);
            });

            attributeActionList.Add(target.Frequency, () =>
            {
                AttributeUtility.UpdateControlFromModel(_view.FrequencyControl, target.Frequency);
            });

            attributeActionList.Add(target.Amplitude, () =>
            {
                // While the user is interacting with the combined amplitude/offset control, model
                // updates skip it so they do not overwrite it mid-interaction. The separate
                // amplitude numeric below is still updated.
                if (!_view.AmplitudeOffsetControl.IsInUserInteraction)
                {
                    AttributeUtility.UpdateControlFromModel(_view.AmplitudeOffsetControl, target.Amplitude, target.VoltageMode, target.DCOffset, target.WaveformType);
                }

                AttributeUtility.UpdateControlFromModel(_view.AmplitudeControl, target.Amplitude);
                Tooltip.SetTitle(_view.AmplitudeControl, Strings.FGenAmplitudeTipTitle);
                Tooltip.SetDescription(_view.AmplitudeControl, Strings.FGenAmplitudeTipDescription);
            });

            // The combined control shows amplitude and offset according to the voltage mode, so a
            // mode change redraws it from all four attributes.
            attributeActionList.Add(target.VoltageMode, () =>
            {
                AttributeUtility.UpdateControlFromModel(_view.AmplitudeOffsetControl, target.Amplitude, target.VoltageMode, target.DCOffset, target.WaveformType);
            });

            attributeActionList.Add(target.DCOffset, () =>
            {
                // Same rule as for amplitude: the combined control is left alone while the user is
                // interacting with it, and the plain DC offset numeric is always redrawn.
                if (!_view.AmplitudeOffsetControl.IsInUserInteraction)
                {
                    AttributeUtility.UpdateControlFromModel(_view.AmplitudeOffsetControl, target.Amplitude, target.VoltageMode, target.DCOffset, target.WaveformType);
                }

                AttributeUtility.UpdateControlFromModel(_view.DCOffsetControl, target.DCOffset);
            });

            // DutyCycle and Symmetry share one control. Each one's action passes itself as the
            // active attribute, and the early-return rule in the helper sorts out which one is
            // shown.
            attributeActionList.Add(target.DutyCycle, () =>
            {
                UpdateDutyCycleSymmetryFromModel(target.DutyCycle, target.Symmetry, Strings.DutyCycle);
            });

            attributeActionList.Add(target.Symmetry, () =>
            {
                UpdateDutyCycleSymmetryFromModel(target.Symmetry, target.DutyCycle, Strings.Symmetry);
            });

            // Arbitrary-waveform bindings are registered only when the channel exposes an
            // ArbitraryWaveform group. Without one, the arbitrary controls receive neither model
            // updates nor input handlers.
            var arbitraryWaveform = target.ArbitraryWaveform;

            if (arbitraryWaveform != null)
            {
                eventCommandList.Add(RegisterEventCommand.CreateClickEventCommand(_view.LoadWaveformFileButton, OnBrowseForWaveformButtonClicked));

                eventCommandList.Add(RegisterEventCommandInternal.CreateArbitraryWaveformFileChangedEventCommand(_waveformFileDialogStrategy, OnArbWaveformFileChanged));

                // The source maximum and minimum each redraw their own readout and then
                // re-evaluate the output-range control mode, because that mode depends on both
                // values.
                attributeActionList.Add(
                    arbitraryWaveform.WaveformSourceMaximum,
                    () =>
                    {
                        UpdateArbWaveformSourceMaximum(
                            arbitraryWaveform.WaveformSourceMaximum,
                            arbitraryWaveform.CanUpdateProperties);
                        UpdateArbWaveformOutputRangeControlMode(
                            arbitraryWaveform.WaveformSourceMinimum,
                            arbitraryWaveform.WaveformSourceMaximum);
                    });

                attributeActionList.Add(
                    arbitraryWaveform.WaveformSourceMinimum,
                    () =>
                    {
                        UpdateArbWaveformSourceMinimum(
                            arbitraryWaveform.WaveformSourceMinimum,
                            arbitraryWaveform.CanUpdateProperties);
                        UpdateArbWaveformOutputRangeControlMode(
                            arbitraryWaveform.WaveformSourceMinimum,
                            arbitraryWaveform.WaveformSourceMaximum);
                    });

                attributeActionList.Add(
                    arbitraryWaveform.WaveformSize,
                    () =>
                    {
                        UpdateArbWaveformSize(
                            arbitraryWaveform.WaveformSize,
                            arbitraryWaveform.CanUpdateProperties);
                    });

                // Amplitude, offset and linked changes on the arbitrary output-range slider all go
                // to one handler, which turns the slider's amplitude and offset into a
                // minimum/maximum pair.
                eventCommandList.Add(RegisterEventCommand.CreateAmplitudeChangedEventCommand(_view.ArbWaveformOutputRangeControl, OnArbWaveformOutputRangeChanged));
                eventCommandList.Add(RegisterEventCommand.CreateOffsetChangedEventCommand(_view.ArbWaveformOutputRangeControl, OnArbWaveformOutputRangeChanged));
                eventCommandList.Add(RegisterEventCommand.CreateLinkedChangedEventCommand(_view.ArbWaveformOutputRangeControl, OnArbWaveformOutputRangeChanged));

                // The maximum and minimum redraw the slider from both bounds, because its
                // amplitude and offset are each derived from the pair.
                attributeActionList.Add(
                    arbitraryWaveform.WaveformOutputMaximum,
                    () =>
                    {
                        UpdateArbWaveformOutputRange(
                            arbitraryWaveform.WaveformOutputMinimum,
                            arbitraryWaveform.WaveformOutputMaximum,
                            arbitraryWaveform.CanUpdateProperties);
                    });

                attributeActionList.Add(
                    arbitraryWaveform.WaveformOutputMinimum,
                    () =>
                    {
                        UpdateArbWaveformOutputRange(
                            arbitraryWaveform.WaveformOutputMinimum,
                            arbitraryWaveform.WaveformOutputMaximum,
                            arbitraryWaveform.CanUpdateProperties);
                    });

                // Every arbitrary readout takes CanUpdateProperties into account, through enabled
                // state or placeholder text. When that flag changes, all of them are redrawn and
                // the firmware message and control visibility are re-evaluated.
                attributeActionList.Add(
                    arbitraryWaveform.CanUpdateProperties,
                    () =>
                    {
                        UpdateArbSampleRate(arbitraryWaveform.SampleRate, arbitraryWaveform.CanUpdateProperties);
                        UpdateArbGain(arbitraryWaveform.Gain, arbitraryWaveform.CanUpdateProperties);
                        UpdateArbOffset(arbitraryWaveform.Offset, arbitraryWaveform.CanUpdateProperties);
                        UpdateArbWaveformSize(arbitraryWaveform.WaveformSize, arbitraryWaveform.CanUpdateProperties);
                        UpdateArbWaveformSourceMaximum(arbitraryWaveform.WaveformSourceMaximum, arbitraryWaveform.CanUpdateProperties);
                        UpdateArbWaveformSourceMinimum(arbitraryWaveform.WaveformSourceMinimum, arbitraryWaveform.CanUpdateProperties);
                        UpdateArbWaveformOutputRange(arbitraryWaveform.WaveformOutputMinimum, arbitraryWaveform.WaveformOutputMaximum, arbitraryWaveform.CanUpdateProperties);
                        UpdateArbitraryWaveformNeedFirmwareUpgradeMessages(this.FGenChannel);
                    });

                // The list of names and the selected index both feed the combo box, so a change to
                // either redraws it from both.
                attributeActionList.Add(
                    arbitraryWaveform.AvailableWaveforms,
                    () =>
                    {
                        UpdateArbAvailableWaveforms(arbitraryWaveform.AvailableWaveforms,
                                                    arbitraryWaveform.OutputIndex);
                    });

                attributeActionList.Add(
                    arbitraryWaveform.OutputIndex,
                    () =>
                    {
                        UpdateArbAvailableWaveforms(arbitraryWaveform.AvailableWaveforms,
                                                    arbitraryWaveform.OutputIndex);
                    });

                eventCommandList.Add(RegisterEventCommand.CreateSelectionChangedEventCommand(_view.AvailableWaveformsControl, OnOutputWaveformChanged));

                // Each arbitrary numeric gets a model-to-view action paired with a view-to-model
                // handler. Gain and offset are clamped in their handlers; the sample rate is
                // written as entered.
                attributeActionList.Add(arbitraryWaveform.SampleRate, () => UpdateArbSampleRate(arbitraryWaveform.SampleRate, arbitraryWaveform.CanUpdateProperties));

                eventCommandList.Add(RegisterEventCommand.CreateValueChangedEventCommand(_view.SampleRateDigitControl, OnSampleRateValueChanged));

                attributeActionList.Add(arbitraryWaveform.Gain, () => UpdateArbGain(arbitraryWaveform.Gain, arbitraryWaveform.CanUpdateProperties));

                eventCommandList.Add(RegisterEventCommand.CreateValueChangedEventCommand(_view.GainControl, OnGainValueChanged));

                attributeActionList.Add(arbitraryWaveform.Offset, () => UpdateArbOffset(arbitraryWaveform.Offset, arbitraryWaveform.CanUpdateProperties));

                eventCommandList.Add(RegisterEventCommand.CreateValueChangedEventCommand(_view.OffsetControl, OnOffsetValueChanged));

                // The reload attribute only sets whether the reload button is enabled. Clicking
                // the button writes the attribute back in OnReloadWaveformClick.
                attributeActionList.Add(arbitraryWaveform.ReloadWaveform, () => UpdateArbReloadWaveform(arbitraryWaveform.ReloadWaveform));

                eventCommandList.Add(RegisterEventCommand.CreateClickEventCommand(_view.ReloadWaveformButton, OnReloadWaveformClick));

                attributeActionList.Add(
                    arbitraryWaveform.WaveformFileName,
                    () =>
                    {
                        UpdateArbWaveformFileName(arbitraryWaveform.WaveformFileName);
                    });
            }

            attributeActionList.Add(target.FilterEnabled, () => UpdateChannelFilter(target.FilterEnabled));

            // The method group is passed directly, so self-calibration changes re-evaluate both
            // the progress window and the menu item's enabled state.
            attributeActionList.Add(target.SelfCalibrate, UpdateSelfCalibrationMenuEnabled);

            // All five waveform buttons share WaveformChanged, which looks up the sender in
            // _buttonMapping. Only Checked is registered, so unchecking a button writes nothing.
            eventCommandList.Add(RegisterEventCommand.CreateCheckedEventCommand(_view.SineButton, WaveformChanged));

            eventCommandList.Add(RegisterEventCommand.CreateCheckedEventCommand(_view.SquareButton, WaveformChanged));

            eventCommandList.Add(RegisterEventCommand.CreateCheckedEventCommand(_view.TriangleButton, WaveformChanged));

            eventCommandList.Add(RegisterEventCommand.CreateCheckedEventCommand(_view.DCVoltageButton, WaveformChanged));

            eventCommandList.Add(RegisterEventCommand.CreateCheckedEventCommand(_view.ArbWaveformButton, WaveformChanged));

            eventCommandList.Add(RegisterEventCommand.CreateClickEventCommand(_view.StartButton, this.StartClick));

            eventCommandList.Add(RegisterEventCommand.CreateValueChangedEventCommand(_view.FrequencyControl, FrequencyChanged));

            eventCommandList.Add(RegisterEventCommand.CreateAmplitudeChangedEventCommand(_view.AmplitudeOffsetControl, this.AmplitudeOffsetChanged));

            eventCommandList.Add(RegisterEventCommand.CreateOffsetChangedEventCommand(_view.AmplitudeOffsetControl, this.AmplitudeOffsetChanged));

            eventCommandList.Add(RegisterEventCommand.CreateLinkedChangedEventCommand(_view.AmplitudeOffsetControl, this.AmplitudeOffsetChanged));

            eventCommandList.Add(RegisterEventCommand.CreateValueChangedEventCommand(_view.AmplitudeControl, AmplitudeChanged));

            eventCommandList.Add(RegisterEventCommand.CreateValueChangedEventCommand(_view.DCOffsetControl, DCOffsetChanged));

            eventCommandList.Add(RegisterEventCommand.CreateValueChangedEventCommand(_view.DutyCycleControl, DutyCycleChanged));

            // The view's size changes drive which of the height-dependent controls are visible.
            eventCommandList.Add(RegisterEventCommand.CreateResizeEventCommand(_view, OnFgenViewSizeChanged));

            // Both menu items are assigned only in CollectAdvancedSettingsMenuItems, so that
            // method must have run before this registration. The self-calibrate handler is
            // registered even when that item was not added to the menu.
            eventCommandList.Add(RegisterEventCommand.CreateClickEventCommand(_filterMenuItem, OnChannelFilterChanged));

            eventCommandList.Add(RegisterEventCommand.CreateClickEventCommand(_selfCalibrateMenuItem, OnSelfCalibrateClicked));
        }

        #endregion Overridden properties and methods

        #region Private properties and methods

        /// <summary>
        /// Reads the channel again on every access instead of caching it, which matches the
        /// captured target above as long as the channel list does not change.
        /// </summary>
        private IFGenChannel FGenChannel
        {
            get { return Instrument.Channels[SupportedChannelIndex]; }
        }

        /// <summary>
        /// Self-calibration can be started only when its attribute can be controlled and is not
        /// already true, that is, when no calibration is running.
        /// </summary>
        private bool CanSelfCalibrate
        {
            get
            {
                var selfCalibrate = FGenChannel.SelfCalibrate;

                return AttributeUtility.IsAttributeControllable(selfCalibrate) && !selfCalibrate.CurrentValue;
            }
        }

        /// <summary>
        /// This getter has a side effect. When calibration is not allowed, it shows a message box
        /// before returning false, so each read that fails shows the message once.
        /// </summary>
        private bool CanStillSelfCalibrate
        {
            get
            {
                var canSelfCalibrate = CanSelfCalibrate;
                if (!canSelfCalibrate)
                {
                    SkinnedMessageBox.Show(ControlExtensions.GetParentWindow(_view), Strings.InstrumentInUseByLVShort,
                        Strings.FGenSelfCalibrateCancelled, MessageBoxButton.OK, useTitleCase: true);
                }

                return canSelfCalibrate;
            }
        }

        /// <summary>
        /// Helper method for updating attributes upon a control's value changed event.
        /// </summary>
        /// <param name="sender">The control associated with the attribute.</param>
        /// <param name="attribute">The attribute to update.</param>
        private void UpdateAttributeHelper(object sender, IDoubleAttribute attribute)
        {
            // For an attribute that cannot be controlled, the method writes nothing, records no
            // analytics and schedules no hardware update.
            if (!AttributeUtility.IsAttributeControllable(attribute))
            {
                return;
            }

            SfpAnalytics.Instance.UsedFgen();
            // The sender may be a DigitControl or a NumericTextBox<double>. For any other type no
            // model value is written, but analytics and the scheduled hardware update still
            // happen.
            var digitControl = sender as DigitControl;
            if (digitControl != null)
            {
                AttributeUtility.UpdateModelFromControl(attribute, digitControl);
            }
            else
            {
                var textBox = sender as NumericTextBox<double>;
                if (textBox != null)
                {
                    AttributeUtility.UpdateModelFromControl(attribute, textBox);
                }
            }

            // The model is written immediately, but the push to hardware goes through
            // ScheduleHardwareUpdateAfterDelay instead of UpdateHardwareWithAction.
            ScheduleHardwareUpdateAfterDelay();
        }

        /// <summary>
        /// Helper method for updating the amplitude, DC offset, and voltage mode attributes upon amplitude/offset
        ///   control's value changed event.
        /// </summary>
        /// <param name="control">The control associated with the amplitude, DC offset, and voltage mode attributes.</param>
        /// <param name="amplitude">The amplitude attribute.</param>
        /// <param name="voltageMode">The voltage mode attribute.</param>
        /// <param name="offset">The DC offset attribute.</param>
        private void UpdateAttributeHelper(AmplitudeOffsetControl control, IDoubleAttribute amplitude, IEnumAttribute<VoltageMode> voltageMode, IDoubleAttribute offset)
        {
            // The method returns only when none of the three attributes can be controlled. If any
            // one of them can, all three are passed to the combined model update.
            if (!AttributeUtility.IsAttributeControllable(amplitude) &&
                !AttributeUtility.IsAttributeControllable(voltageMode) &&
                !AttributeUtility.IsAttributeControllable(offset))
            {
                return;
            }

            AttributeUtility.UpdateModelFromControl(amplitude, voltageMode, offset, control);

            this.Instrument.Refresh();

            ScheduleHardwareUpdateAfterDelay();
        }

        private void OnFgenViewSizeChanged(object sender, SizeChangedEventArgs sizeChangedEventArgs)
        {
            // The standard amplitude/offset slider is shown only at 350 or more. The
            // arbitrary-waveform controls are measured against their own thresholds using the same
            // height.
            var containerHeight = sizeChangedEventArgs.NewSize.Height;
            _view.AmplitudeOffsetControl.Visibility = VisibilityForControl(containerHeight, HeightToShowStandardWaveformsSuperSlider);

            UpdateArbHidableControlsVisibility(this.FGenChannel, containerHeight);
        }

        private void UpdateWaveformFromModel(IEnumAttribute<FGenWaveformType> attribute)
        {
            // A null or unavailable waveform attribute leaves the buttons untouched. Otherwise
            // each button is enabled when the attribute can be drawn, and checked only when its
            // mapped type equals the current value, so at most one button ends up checked.
            if (attribute != null && attribute.Available)
            {
                foreach (var entry in _buttonMapping)
                {
                    var button = entry.Key;
                    var waveformType = entry.Value;

                    button.IsEnabled = AttributeUtility.IsAttributeDrawable(attribute);
                    button.IsChecked = attribute.CurrentValue == waveformType;
                }
            }
        }

        private void UpdateDutyCycleSymmetryFromModel(IDoubleAttribute activeAttribute, IDoubleAttribute inactiveAttribute, string labelContents)
        {
            // Returns early only when the active attribute exists but is unavailable while the
            // inactive one exists and is available. In that case the call for the other attribute
            // is the one that draws the control.
            if ((((activeAttribute != null) && !activeAttribute.Available) && (inactiveAttribute != null) && inactiveAttribute.Available))
                return;

            AttributeUtility.UpdateControlFromModel(_view.DutyCycleControl, activeAttribute);
            if (AttributeUtility.IsAttributeDrawable(activeAttribute))
            {
                _view.DutyCycleSymmetryLabel.Text = labelContents;
                string tooltipDescription = null;
                string tooltipTitle = null;
                // The tooltip is chosen by comparing the attribute with the channel's Symmetry
                // attribute by identity, not from labelContents.
                if (activeAttribute == Instrument.Channels[SupportedChannelIndex].Symmetry)
                {
                    tooltipDescription = Strings.TooltipFGenSymmetry;
                    tooltipTitle = Strings.Symmetry;
                }
                else
                {
                    tooltipDescription = Strings.TooltipFGenDutyCycle;
                    tooltipTitle = Strings.DutyCycle;
                }
                Tooltip.SetDescription(_view.DutyCycleControl, tooltipDescription);
                Tooltip.SetTitle(_view.DutyCycleControl, tooltipTitle);
            }
            else
            {
                // If neither attribute can be drawn, the label goes back to "duty cycle". If only
                // the inactive one can be drawn, the label is left as it is.
                if (!AttributeUtility.IsAttributeDrawable(inactiveAttribute))
                {
                    _view.DutyCycleSymmetryLabel.Text = Strings.DutyCycle;
                }
            }
        }

        private void UpdateChannelFilter(IBooleanAttribute channelFilter)
        {
            Verifier.VerifyArgumentIsNotNull(channelFilter, "channelFilter");

            // The check mark follows the model value, and the item is clickable only while the
            // filter attribute can be controlled.
            _filterMenuItem.IsChecked = channelFilter.CurrentValue;

            _filterMenuItem.IsEnabled = AttributeUtility.IsAttributeControllable(channelFilter);
        }

        private void UpdateSelfCalibrationMenuEnabled()
        {
            // A null SelfCalibrate attribute counts as not calibrating. While the attribute is
            // true, the modal progress window is shown; once it turns false, the window is closed.
            var isCalibrating = FGenChannel.SelfCalibrate != null && FGenChannel.SelfCalibrate.CurrentValue;

            ShowOrHideCalibrationProgress(isCalibrating);
            _selfCalibrateMenuItem.IsEnabled = CanSelfCalibrate;
        }

        private void AmplitudeOffsetChanged(object sender, EventArgs e)
        {
            // The combined control writes amplitude, voltage mode and DC offset together, so all
            // three attributes of the supported channel are passed along.
            IFGenChannel target = Instrument.Channels[SupportedChannelIndex];

            UpdateAttributeHelper(sender as AmplitudeOffsetControl, target.Amplitude, target.VoltageMode, target.DCOffset);
        }

        private void AmplitudeChanged(object sender, EventArgs e)
        {
            // Before the model is written, the amplitude entered in the numeric is coerced by
            // AmplitudeOffsetControl.CoerceAmplitude, using the current DC offset and the combined
            // control's full range. The value written to the model is therefore the coerced one.
            _view.AmplitudeControl.Value = AmplitudeOffsetControl.CoerceAmplitude(_view.AmplitudeControl.Value,
                                                                                  _view.DCOffsetControl.Value,
                                                                                  _view.AmplitudeOffsetControl.FullRange);
            UpdateAttributeHelper(sender, Instrument.Channels[SupportedChannelIndex].Amplitude);
        }

        private void DCOffsetChanged(object sender, EventArgs e)
        {
            // The offset is coerced against the amplitude only when amplitude can be drawn.
            // Otherwise the offset entered is written as is.
            if (AttributeUtility.IsAttributeDrawable(Instrument.Channels[SupportedChannelIndex].Amplitude))
            {
                _view.DCOffsetControl.Value = AmplitudeOffsetControl.CoerceOffset(_view.AmplitudeControl.Value,
                                                                                  _view.DCOffsetControl.Value,
                                                                                  _view.AmplitudeOffsetControl.FullRange);
            }

            UpdateAttributeHelper(sender, Instrument.Channels[SupportedChannelIndex].DCOffset);
        }

        private void FrequencyChanged(object sender, EventArgs e)
        {
            UpdateAttributeHelper(sender, Instrument.Channels[SupportedChannelIndex].Frequency);
        }

        private void DutyCycleChanged(object sender, EventArgs e)
        {
            // The shared control writes both DutyCycle and Symmetry. The helper skips whichever
            // cannot be controlled, and a hardware update is scheduled once for each attribute
            // that was written.
            UpdateAttributeHelper(sender, Instrument.Channels[SupportedChannelIndex].DutyCycle);
            UpdateAttributeHelper(sender, Instrument.Channels[SupportedChannelIndex].Symmetry);
        }

        private void OnChannelFilterChanged(object sender, RoutedEventArgs e)
        {
            // Marking the click handled keeps it from travelling further up the menu tree.
            e.Handled = true;
            var menuItem = (MenuItem)sender;
            var channel = FGenChannel;
            Verifier.VerifyValueIsNotNull(channel, "channel");
            // The new filter state is taken from the menu item's checked state and written inside
            // a hardware action, rather than through the delayed update used for numeric input.
            Instrument.UpdateHardwareWithAction(() => channel.FilterEnabled.CurrentValue = menuItem.IsChecked, false);
        }

        private void OnSelfCalibrateClicked(object sender, RoutedEventArgs e)
        {
            e.Handled = true;

            // The user first confirms a caution dialog. Permission is then checked before the
            // hardware action and again inside it, so the attribute is set to true only if
            // calibration is still allowed when the write actually happens.
            var warning = SkinnedMessageBox.Show(
                ControlExtensions.GetParentWindow(_view),
                Strings.FGenSelfCalibrateCautionMessage,
                Strings.FGenSelfCalibrateCautionTitle,
                MessageBoxButton.OKCancel,
                Strings.FGenSelfCalibrateCautionButton,
                Strings.Cancel,
                false
            );

            if (warning == MessageBoxResult.OK && CanStillSelfCalibrate)
            {
                Instrument.UpdateHardwareWithAction(() =>
                {
                    if (CanStillSelfCalibrate)
                    {
                        FGenChannel.SelfCalibrate.CurrentValue = true;
                    }
                }, false);
            }
        }

        private void OnArbWaveformFileChanged(object sender, ValueChangedEventArgs<string> valueChangedEventArgs)
        {
            // The path comes from the dialog strategy's value-changed event. The instrument loads
            // the file into the supported channel inside a hardware action.
            var filePath = valueChangedEventArgs.NewValue;
            Instrument.UpdateHardwareWithAction(() =>
            {
                Instrument.LoadArbitraryWaveform(SupportedChannelIndex, filePath);
            }, false);

            SfpAnalytics.Instance.UsedFgen();
        }

        private void OnArbWaveformOutputRangeChanged(object sender, EventArgs e)
        {
            // The sender is cast directly, so this handler assumes it is registered only on an
            // AmplitudeOffsetControl, as it is for the arbitrary output-range slider.
            var waveformRangeController = (AmplitudeOffsetControl)sender;

            // Get the attribute we're going to update.
            var arbitraryWaveform = this.FGenChannel.ArbitraryWaveform;
            Verifier.VerifyValueIsNotNull(arbitraryWaveform, "arbitraryWaveform");

            // The slider's amplitude and offset are read when the delayed action runs, not when
            // the event fires, so a burst of drags ends up with the latest position. Amplitude is
            // peak to peak: an amplitude of 4 with an offset of 1 gives a range of -1 to 3.
            this.ScheduleHardwareUpdateAfterDelay(() => this.Instrument.UpdateHardwareWithAction(() =>
            {
                var newOffset = waveformRangeController.Offset;
                var newMaximum = waveformRangeController.Amplitude / 2.0;

                arbitraryWaveform.UpdateOutputRange(newOffset - newMaximum, newOffset + newMaximum);
            },
            false));

            SfpAnalytics.Instance.UsedFgen();
        }

        private void OnGainValueChanged(object sender, ValueChangedEventArgs<double> valueChangedEventArgs)
        {
            var arbitraryWaveform = this.FGenChannel.ArbitraryWaveform;
            Verifier.VerifyValueIsNotNull(arbitraryWaveform, "arbitraryWaveform");

            // The new value is captured from the event arguments, while the limits are read when
            // the action runs.
            this.ScheduleHardwareUpdateAfterDelay(() => this.Instrument.UpdateHardwareWithAction(() =>
            {
                var gain = arbitraryWaveform.Gain;
                // Clamps the requested gain to the attribute's current limits. For example, with a
                // minimum of 0, a maximum of 1 and a request of 1.5, the gain written is 1.
                var coercedValue = Math.Min(gain.Maximum, Math.Max(valueChangedEventArgs.NewValue, gain.Minimum));

                arbitraryWaveform.Gain.CurrentValue = coercedValue;
            },
            false));

            SfpAnalytics.Instance.UsedFgen();
        }

        private void OnBrowseForWaveformButtonClicked(object sender, RoutedEventArgs routedEventArgs)
        {
            // The supported file formats are refreshed from the instrument before each showing, so
            // the dialog filter always matches the instrument's current list.
            _waveformFileDialogStrategy.UpdateSupportedDataFormats(Instrument.ArbitraryWaveformDataFormats);
            _waveformFileDialogStrategy.ShowDialog();
        }

        private void OnOffsetValueChanged(object sender, ValueChangedEventArgs<double> valueChangedEventArgs)
        {
            var arbitraryWaveform = FGenChannel.ArbitraryWaveform;
            Verifier.VerifyValueIsNotNull(arbitraryWaveform, "arbitraryWaveform");

            // Clamped the same way as gain: the requested offset is limited to the attribute's
            // minimum and maximum at the time the action runs.
            this.ScheduleHardwareUpdateAfterDelay(() => this.Instrument.UpdateHardwareWithAction(() =>
            {
                var offset = arbitraryWaveform.Offset;
                var coercedValue = Math.Min(offset.Maximum, Math.Max(valueChangedEventArgs.NewValue, offset.Minimum));

                arbitraryWaveform.Offset.CurrentValue = coercedValue;
            },
            false));

            SfpAnalytics.Instance.UsedFgen();
        }

        private void OnOutputWaveformChanged(object sender, SelectionChangedEventArgs selectionChangedEventArgs)
        {
            var outputWaveform = (ComboBox)sender;

            var arbitraryWaveform = FGenChannel.ArbitraryWaveform;
            Verifier.VerifyValueIsNotNull(arbitraryWaveform, "arbitraryWaveform");

            // The combo box's selected index is passed straight to the waveform group as the
            // output waveform.
            Instrument.UpdateHardwareWithAction(() =>
            {
                arbitraryWaveform.UpdateOutputWaveform(outputWaveform.SelectedIndex);
            }, false);

            SfpAnalytics.Instance.UsedFgen();
        }

        private void OnReloadWaveformClick(object sender, EventArgs e)
        {
            var arbitraryWaveform = FGenChannel.ArbitraryWaveform;
            Verifier.VerifyValueIsNotNull(arbitraryWaveform, "arbitraryWaveform");

            // Reloading is requested by setting the attribute to true; the model handles the rest.
            Instrument.UpdateHardwareWithAction(() =>
            {
                arbitraryWaveform.ReloadWaveform.CurrentValue = true;
            }, false);

            SfpAnalytics.Instance.UsedFgen();
        }

        private void OnSampleRateValueChanged(object sender, ValueChangedEventArgs<double> valueChangedEventArgs)
        {
            var arbitraryWaveform = FGenChannel.ArbitraryWaveform;
            Verifier.VerifyValueIsNotNull(arbitraryWaveform, "arbitraryWaveform");

            // Unlike gain and offset, the sample rate is written without clamping. Its range is
            // applied to the control itself in UpdateArbSampleRate.
            this.ScheduleHardwareUpdateAfterDelay(() => this.Instrument.UpdateHardwareWithAction(() =>
            {
                arbitraryWaveform.SampleRate.CurrentValue = valueChangedEventArgs.NewValue;
            },
            false));

            SfpAnalytics.Instance.UsedFgen();
        }

        private void UpdateArbAvailableWaveforms(IStringArrayAttribute availableWaveforms, IIntegerAttribute outputIndex)
        {
            var arbitraryWaveform = FGenChannel.ArbitraryWaveform;
            Verifier.VerifyValueIsNotNull(arbitraryWaveform, "arbitraryWaveform");
            // The waveform group's GetGroupFromWaveformIndex is passed along to assign each
            // waveform index to a group in the combo box.
            AttributeUtility.UpdateControlFromModel(_view.AvailableWaveformsControl, availableWaveforms, outputIndex, _availableWaveformsCollection, arbitraryWaveform.GetGroupFromWaveformIndex);
        }

        private void UpdateArbControlsContainerVisibility(FGenWaveformType waveformType)
        {
            var waveformControlsContainer = _view.ArbWaveformControlsGrid;
            // Switching to arbitrary makes the grid visible before fading it in to full opacity.
            // Switching away fades it to zero and collapses it only when the fade completes, so it
            // stays on screen during the fade but takes no space afterwards.
            var endOpacity = 0.0;

            if (waveformType == FGenWaveformType.ArbitraryWaveform)
            {
                endOpacity = 1.0;
                waveformControlsContainer.Visibility = Visibility.Visible;
            }

            // The fade length comes from the application's "GlobalMediumTransitionDuration"
            // resource.
            var duration = ((Duration)(Application.Current.Resources["GlobalMediumTransitionDuration"]));
            var visibilityAnimation = new DoubleAnimation(endOpacity, duration);

            if (waveformType != FGenWaveformType.ArbitraryWaveform)
            {
                visibilityAnimation.Completed += (sender, args) => waveformControlsContainer.Visibility = Visibility.Collapsed;
            }
            waveformControlsContainer.BeginAnimation(FrameworkElement.OpacityProperty, visibilityAnimation);
        }

        private void UpdateArbGain(IDoubleAttribute gainAttribute, IBooleanAttribute canUpdateGain)
        {
            // Gain is shown in a digit picker whose enabled state also requires that the arbitrary
            // properties can be updated.
            UpdateArbDoubleAttribute(_view.GainControl, gainAttribute, canUpdateGain);
        }

        private void UpdateArbHidableControlsVisibility(IFGenChannel channel, double containerViewHeight)
        {
            // All three arbitrary elements are collapsed unless the channel exists, arbitrary is
            // selected and the waveform group exists. In that case the details follow the 550
            // threshold. The output-range slider (410) is used when properties can be updated and
            // the firmware message (475) when they cannot, so those two are never visible
            // together.
            var detailsContainerVisibility = Visibility.Collapsed;
            var firmwareUpgradeMessageVisibility = Visibility.Collapsed;
            var superSliderVisibility = Visibility.Collapsed;
            if (channel != null)
            {
                var arbitraryWaveform = channel.ArbitraryWaveform;

                if (channel.WaveformType.CurrentValue == FGenWaveformType.ArbitraryWaveform && arbitraryWaveform != null)
                {
                    detailsContainerVisibility = VisibilityForControl(containerViewHeight, HeightToShowArbWaveformDetails);
                    if (arbitraryWaveform.CanUpdateProperties.CurrentValue)
                    {
                        superSliderVisibility = VisibilityForControl(containerViewHeight, HeightToShowArbWaveformSuperSlider);
                    }
                    else
                    {
                        firmwareUpgradeMessageVisibility = VisibilityForControl(containerViewHeight, HeightToShowFirmwareUpgradeMessage);
                    }
                }
            }

            _view.ArbWaveformSourceDetailsContainer.Visibility = detailsContainerVisibility;
            _view.ArbitraryWaveformNeedFirmwareUpgradeLabel.Visibility = firmwareUpgradeMessageVisibility;
            _view.ArbWaveformOutputRangeControl.Visibility = superSliderVisibility;
        }

        private void UpdateArbWaveformOutputRange(IDoubleAttribute minimum, IDoubleAttribute maximum, IBooleanAttribute canUpdateOutputRange)
        {
            Verifier.VerifyArgumentIsNotNull(minimum, "minimum");
            Verifier.VerifyArgumentIsNotNull(maximum, "maximum");
            Verifier.VerifyArgumentIsNotNull(canUpdateOutputRange, "canUpdateOutputRange");

            // The slider is moved only when the properties can be updated and both bounds can be
            // drawn. A minimum of -1 and a maximum of 3 give an amplitude of 4 and an offset of -1
            // + 4 / 2 = 1, which is the reverse of OnArbWaveformOutputRangeChanged.
            if (canUpdateOutputRange.CurrentValue && AttributeUtility.IsAttributeDrawable(minimum) && AttributeUtility.IsAttributeDrawable(maximum))
            {
                var amplitude = maximum.CurrentValue - minimum.CurrentValue;
                _view.ArbWaveformOutputRangeControl.Amplitude = amplitude;
                _view.ArbWaveformOutputRangeControl.Offset = minimum.CurrentValue + amplitude / 2.0;
            }

            // Visibility is re-evaluated against the view's current actual height, because the
            // flag that chooses between the slider and the firmware message may have changed.
            UpdateArbHidableControlsVisibility(this.FGenChannel, _view.ActualHeight);
        }

        private void UpdateArbWaveformOutputRangeControlMode(IDoubleAttribute minimum, IDoubleAttribute maximum)
        {
            Verifier.VerifyArgumentIsNotNull(minimum, "minimum");
            Verifier.VerifyArgumentIsNotNull(maximum, "maximum");

            if (AttributeUtility.IsAttributeDrawable(minimum) && AttributeUtility.IsAttributeDrawable(maximum))
            {
                // Equal source bounds make the slider read-only; any difference makes it editable.
                // For example, a minimum and maximum of 0 give ReadOnly.
                var mode = minimum.CurrentValue == maximum.CurrentValue ? AmplitudeOffsetControlMode.ReadOnly : AmplitudeOffsetControlMode.ReadWrite;
                _view.ArbWaveformOutputRangeControl.Mode = mode;
            }
        }

        private void UpdateArbOffset(IDoubleAttribute offsetAttribute, IBooleanAttribute canUpdateOffset)
        {
            // Same rule as gain: the control is enabled only if the model allows it and the
            // arbitrary properties can be updated.
            UpdateArbDoubleAttribute(_view.OffsetControl, offsetAttribute, canUpdateOffset);
        }

        private void UpdateArbReloadWaveform(IBooleanAttribute reloadWaveform)
        {
            _view.ReloadWaveformButton.IsEnabled = AttributeUtility.IsAttributeControllable(reloadWaveform);
        }

        private void UpdateArbSampleRate(IDoubleAttribute sampleRateAttribute, IBooleanAttribute canUpdateSampleRate)
        {
            Verifier.VerifyArgumentIsNotNull(sampleRateAttribute, "sampleRateAttribute");
            Verifier.VerifyArgumentIsNotNull(canUpdateSampleRate, "canUpdateSampleRate");

            var sampleRateDigitControl = _view.SampleRateDigitControl;

            AttributeUtility.UpdateControlFromModel(sampleRateDigitControl, sampleRateAttribute);
            // The control stays enabled only if the model update left it enabled and the
            // properties can be updated. CheckRange is then applied to the value just drawn.
            sampleRateDigitControl.IsEnabled = sampleRateDigitControl.IsEnabled && canUpdateSampleRate.CurrentValue;
            sampleRateDigitControl.CheckRange();
            var monitorMode = Instrument.InstrumentMode.CurrentValue;
            // The control takes mouse input in Interactive mode, and in InteractiveWatch mode only
            // when the properties cannot be updated. In every other mode it ignores hits.
            sampleRateDigitControl.IsHitTestVisible = monitorMode == MonitorMode.Interactive
                                                      || (monitorMode == MonitorMode.InteractiveWatch && !canUpdateSampleRate.CurrentValue);
        }

        private void UpdateArbWaveformSourceMaximum(IDoubleAttribute maximum, IBooleanAttribute canUpdateMaximum)
        {
            UpdateArbDoubleAttribute(_view.WaveformMaximum, _view.WaveformMaximumUnits, maximum, canUpdateMaximum);
        }

        private void UpdateArbWaveformSourceMinimum(IDoubleAttribute minimum, IBooleanAttribute canUpdateMinimum)
        {
            UpdateArbDoubleAttribute(_view.WaveformMinimum, _view.WaveformMinimumUnits, minimum, canUpdateMinimum);
        }

        private void UpdateArbWaveformSize(IIntegerAttribute waveformSize, IBooleanAttribute canUpdateWaveformSize)
        {
            Verifier.VerifyArgumentIsNotNull(waveformSize, "waveformSize");
            Verifier.VerifyArgumentIsNotNull(canUpdateWaveformSize, "canUpdateWaveformSize");

            var waveformSizeControl = _view.WaveformSize;
            var waveformSizeUnits = _view.WaveformSizeUnits;

            // When the size cannot be updated, a placeholder from AttributeUtility replaces the
            // number and the units are cleared.
            if (canUpdateWaveformSize.CurrentValue)
            {
                AttributeUtility.UpdateControlFromModel(waveformSizeControl, waveformSizeUnits, waveformSize);
            }
            else
            {
                waveformSizeControl.Text = AttributeUtility.CreateNullValueString(6, 0);
                waveformSizeUnits.Text = string.Empty;
            }
        }

        private void UpdateArbWaveformFileName(IStringAttribute waveformFileName)
        {
            // If the file name cannot be drawn, the previous text stays in place. The file-name
            // tooltip is refreshed either way.
            if (AttributeUtility.IsAttributeDrawable(waveformFileName))
            {
                _view.WaveformDataFileName.Text = waveformFileName.CurrentValue;
            }
            _view.UpdateFileNameTooltip();
        }

        private void UpdateArbitraryWaveformNeedFirmwareUpgradeMessages(IFGenChannel channel)
        {
            Verifier.VerifyArgumentIsNotNull(channel, "channel");
            // The tooltip starts empty, so it is cleared whenever arbitrary is not selected or its
            // properties can be updated.
            var tooltipText = string.Empty;
            if (channel.WaveformType.CurrentValue == FGenWaveformType.ArbitraryWaveform)
            {
                var arbitraryWaveform = channel.ArbitraryWaveform;
                Verifier.VerifyValueIsNotNull(arbitraryWaveform, "arbitraryWaveform");
                if (!arbitraryWaveform.CanUpdateProperties.CurrentValue)
                {
                    var sourceType = arbitraryWaveform.WaveformFileName;
                    // The message names the source either as the API waveform, when the file name
                    // equals that string and can be drawn, or as the previous waveform in every
                    // other case. Both the tooltip and the label text are formatted with that
                    // choice.
                    var waveformSourceLabelContents = AttributeUtility.IsAttributeDrawable(sourceType) && sourceType.CurrentValue.Equals(Strings.APIWaveform)
                        ? Strings.APIWaveform
                        : Strings.PreviousWaveform;
                    tooltipText = string.Format(Strings.ArbitraryWaveformNeedFirmwareUpgradeTooltip, waveformSourceLabelContents);
                    _view.ArbitraryWaveformNeedFirmwareUpgradeLabel.Text = string.Format(Strings.ArbitraryWaveformNeedFirmwareUpgrade, waveformSourceLabelContents);
                }
            }
            Tooltip.SetDescription(_view.ArbWaveformSourceDetailsContainer, tooltipText);

            UpdateArbHidableControlsVisibility(this.FGenChannel, _view.ActualHeight);
        }

        private void WaveformChanged(object sender, EventArgs e)
        {
            var instrument = this.Instrument;
            var channel = instrument.Channels[SupportedChannelIndex];
            var waveformAttribute = channel.WaveformType;
            // When the waveform type cannot be controlled, a checked button changes nothing in the
            // model.
            if (!AttributeUtility.IsAttributeControllable(waveformAttribute))
            {
                return;
            }
            var button = (ToggleButton)sender;
            // The sender must be one of the five buttons in _buttonMapping; the type it maps to is
            // written to the model immediately, and hardware is updated later.
            channel.WaveformType.CurrentValue = _buttonMapping[button];

            SfpAnalytics.Instance.UpdatedFgenWaveformType(channel.WaveformType.CurrentValue);

            ScheduleHardwareUpdateAfterDelay();
        }

        private void StartClick(object sender, EventArgs e)
        {
            var buttonSender = (ToggleButton)sender;
            // WPF toggles a ToggleButton before raising Click, so this is the new state: true
            // means the user just switched the generator on. That state is written to Enabled.
            var buttonWasChecked = buttonSender.IsChecked ?? false;
            // EnableDisableHelper itself calls UpdateHardwareWithAction, so the write to Enabled
            // runs inside a nested hardware action.
            this.Instrument.UpdateHardwareWithAction(() => this.EnableDisableHelper(buttonWasChecked), false);
            if (buttonWasChecked)
            {
                // Only log analytics when the user is starting the signal generator, not when they stop it
                var waveformType = this.FGenChannel.WaveformType.CurrentValue;
                SfpAnalytics.Instance.UpdatedFgenWaveformType(waveformType);
            }
        }

        private void ShowOrHideCalibrationProgress(bool showProgress)
        {
            // The window is created only once per calibration. ShowDialog is queued through the
            // dispatcher so the caller returns before the modal loop begins, and the field is
            // reset to null once the dialog returns.
            if (showProgress && _progressWindow == null)
            {
                _progressWindow = new ModalProgressWindow(Strings.FGenSelfCalibrate, Strings.FGenPerformingCalibration) { Owner = ControlExtensions.GetParentWindow(_view) };
                // While calibrating, this handler cancels any attempt to close the window, so the
                // user cannot dismiss it.
                _progressWindow.Closing += ModalProgressWindow.AlwaysCancelDialogClose;
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => { _progressWindow.ShowDialog(); _progressWindow = null; }));
            }
            else if (!showProgress && _progressWindow != null)
            {
                // To close the window, the cancelling handler is removed first and then
                // DialogResult is set, which ends ShowDialog and lets the queued callback clear
                // the field.
                _progressWindow.Closing -= ModalProgressWindow.AlwaysCancelDialogClose;
                _progressWindow.DialogResult = true;
            }
        }

        private void EnableDisableHelper(bool value)
        {
            // The supported channel's Enabled attribute is set to the requested state inside a
            // hardware action.
            Instrument.UpdateHardwareWithAction(() => Instrument.Channels[SupportedChannelIndex].Enabled.CurrentValue = value, false);
        }

        /// <summary>
        /// Helper method for updating arbitrary waveform double attributes.
        /// </summary>
        /// <param name="control">The control associated with the arbitrary waveform attribute.</param>
        /// <param name="doubleAttribute">The arbitrary waveform attribute.</param>
        /// <param name="canUpdateAttribute">The boolean attribute specifying whether the attributes can be updated.</param>
        private static void UpdateArbDoubleAttribute(DigitPicker control, IDoubleAttribute doubleAttribute, IBooleanAttribute canUpdateAttribute)
        {
            Verifier.VerifyArgumentIsNotNull(control, "control");
            Verifier.VerifyArgumentIsNotNull(doubleAttribute, "doubleAttribute");
            Verifier.VerifyArgumentIsNotNull(canUpdateAttribute, "canUpdateAttribute");

            // The model update decides the control's own enabled state. The second line can only
            // turn it off further, when the properties cannot be updated.
            AttributeUtility.UpdateControlFromModel(control, doubleAttribute);
            control.IsEnabled = control.IsEnabled && canUpdateAttribute.CurrentValue;
        }

        /// <summary>
        /// Helper method for updating arbitrary waveform double attributes.
        /// </summary>
        /// <param name="control">The control associated with the arbitrary waveform attribute.</param>
        /// <param name="unitsControl">The control associated with the arbitrary waveform attribute's units.</param>
        /// <param name="doubleAttribute">The arbitrary waveform attribute.</param>
        /// <param name="canUpdateAttribute">The boolean attribute specifying whether the attributes can be updated.</param>
        private static void UpdateArbDoubleAttribute(TextBlock control, TextBlock unitsControl, IDoubleAttribute doubleAttribute, IBooleanAttribute canUpdateAttribute)
        {
            Verifier.VerifyArgumentIsNotNull(control, "control");
            Verifier.VerifyArgumentIsNotNull(unitsControl, "unitsControl");
            Verifier.VerifyArgumentIsNotNull(doubleAttribute, "doubleAttribute");
            Verifier.VerifyArgumentIsNotNull(canUpdateAttribute, "canUpdateAttribute");

            // When the properties can be updated, the value and units are shown if available and
            // left blank otherwise. When they cannot, AttributeUtility's placeholder replaces the
            // value and the units are cleared.
            if (canUpdateAttribute.CurrentValue)
            {
                control.Text = doubleAttribute.Available ? doubleAttribute.FormattedValue : string.Empty;
                unitsControl.Text = doubleAttribute.Available ? doubleAttribute.FormattedUnits : string.Empty;
            }
            else
            {
                control.Text = AttributeUtility.CreateNullValueString(3, 2);
                unitsControl.Text = string.Empty;
            }
        }

        private static Visibility VisibilityForControl(double containerViewHeight, double minimumHeightToShowControl)
        {
            var visibilityToShow = Visibility.Collapsed;
            // The comparison is inclusive, so a height exactly equal to the threshold shows the
            // control.
            if (containerViewHeight >= minimumHeightToShowControl)
            {
                visibilityToShow = Visibility.Visible;
            }

            return visibilityToShow;
        }

        #endregion Private properties and methods
    }
}
