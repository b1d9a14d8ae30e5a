/*
 * Builds and drives the GPIO instrument panel: a view with eight line controls plus an
 * advanced-settings menu holding a reset item, an output submenu with one checkable item per line,
 * an optional external-trigger submenu and a pinout item. CollectAdvancedSettingsMenuItems must
 * run before CollectMainAttributesAndEventsLists, because the latter reads the menu fields it
 * creates. Attribute actions copy model changes into the controls and menus, while click and
 * state-changed handlers push user changes to the hardware through UpdateHardwareWithAction. A
 * control's position in viewControls, an item's position in the output submenu and a line's index
 * in the first channel's Lines are what link them.
 */
using NationalInstruments.Controls;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;
using NationalInstruments.SoftFrontPanel.Resources;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// Controls the behavior of the UI for the GPIO instrument.
    /// </summary>
    internal class GpioInstrumentController : InstrumentController<IGpioInstrument>
    {
        private readonly GpioInstrumentView view = new GpioInstrumentView();
        private IList<GpioLineControl> viewControls;
        private MenuItem resetMenuItem;
        private MenuItem triggerMenuItem;
        private MenuItem pinoutMenuItem;
        private MenuItem outputMenuItem;

        /// <summary>
        /// Initializes a new instance of the <see cref="GpioInstrumentController"/> class.
        /// </summary>
        /// <param name="instrument">The GPIO instrument to control.</param>
        public GpioInstrumentController(IGpioInstrument instrument)
            : base(instrument)
        {
        }

        /// <inheritdoc />
        public override InstrumentView InstrumentView
        {
            // Each read wraps the same single view instance in a new InstrumentView.
            get { return new InstrumentView(this.view); }
        }

        /// <inheritdoc />
        public override Visibility MaximizeButtonVisibility
        {
            get { return Visibility.Collapsed; }
        }

        /// <inheritdoc />
        public override Visibility AdvancedSettingsMenuVisibility
        {
            get { return Visibility.Visible; }
        }

        /// <inheritdoc />
        protected override bool DecreaseInstrumentToolbarSpacing
        {
            get { return true; }
        }

        /// <inheritdoc />
        public override void InitializeComponentsInternal()
        {
            // The list order Line0 to Line7 is the index mapping used everywhere else, and the
            // attribute loop indexes this list by line number, so it relies on the first channel
            // having no more than these eight lines.
            this.viewControls = new List<GpioLineControl>
            {
                this.view.Line0,
                this.view.Line1,
                this.view.Line2,
                this.view.Line3,
                this.view.Line4,
                this.view.Line5,
                this.view.Line6,
                this.view.Line7
            };
        }

        /// <inheritdoc />
        protected override ReadOnlyCollection<Control> CollectAdvancedSettingsMenuItems()
        {
            // The finished menu order is reset, output submenu, then an optional separator and
            // trigger submenu, then a separator and the pinout item.
            List<Control> result = new List<Control>();

            // reset
            this.resetMenuItem = new MenuItem()
            {
                Header = Strings.SetAllToInput
            };

            result.Add(this.resetMenuItem);

            // output
            this.outputMenuItem = new MenuItem()
            {
                Header = Strings.SetLinesToOutput
            };

            result.Add(this.outputMenuItem);

            // Each line gets a checkable item whose header is the line's index within its channel,
            // so an eight-line channel yields items 0 to 7.
            foreach (IGpioChannel channel in this.Instrument.Channels)
            {
                foreach (IGpioLine line in channel.Lines)
                {
                    var item = new MenuItem()
                    {
                        Header = channel.Lines.IndexOf(line),
                        IsCheckable = true
                    };
                    // The item's position in the submenu is later turned back into a line index by
                    // OnDirectionChanged and UpdateControl.
                    this.outputMenuItem.Items.Add(item);
                }
            }

            // signal source
            if (this.Instrument.SignalSource != null)
            {
                // The trigger section is built only when the instrument exposes a signal source;
                // otherwise triggerMenuItem stays null and later code checks for that.
                result.Add(new Separator());
                this.triggerMenuItem = new MenuItem()
                {
                    Header = Strings.ExternalTrigger
                };

                foreach (var item in this.Instrument.SignalSource.SupportedEnumValuePairs)
                {
                    // Because only one signal source may be used
                    // at a time, we don't expose enumType of 'None'.
                    if (item.Key == BncTriggerSignalSource.None)
                    {
                        continue;
                    }

                    // The enum key kept in Tag is cast back by OnSignalSource and by the
                    // SignalSource attribute action.
                    var menuItem = new CustomMenuItem()
                    {
                        Header = item.Value,
                        Tag = item.Key,
                        IsCheckable = true
                    };

                    this.triggerMenuItem.Items.Add(menuItem);
                }

                result.Add(this.triggerMenuItem);
            }

            // pinout
            result.Add(new Separator());

            // No header is set here; clicking runs WindowController.PinoutCommand with GpioPinout
            // as its parameter.
            this.pinoutMenuItem = new MenuItem()
            {
                Command = WindowController.PinoutCommand,
                CommandParameter = PinoutType.GpioPinout
            };

            result.Add(this.pinoutMenuItem);

            return new ReadOnlyCollection<Control>(result);
        }

        /// <inheritdoc />
        protected override void CollectMainAttributesAndEventsLists(out AttributeActionList attributeActionList, out EventCommandList eventCommandList)
        {
            attributeActionList = new AttributeActionList();
            eventCommandList = new EventCommandList(false);

            //
            // AttributeActions
            //

            // Enabled
            IBooleanAttribute gpioEnabledAttribute = this.Instrument.Channels[0].Enabled;
            // Whenever the first channel's Enabled attribute changes, UpdateEnabled re-applies it
            // to the reset, output and trigger items.
            attributeActionList.Add(gpioEnabledAttribute, () => this.UpdateEnabled(this.Instrument.Channels[0].Enabled));

            // Only the first channel's lines get actions, matching the eight controls in
            // viewControls.
            int gpioLineCount = this.Instrument.Channels[0].Lines.Count;
            for (int i = 0; i < gpioLineCount; i++)
            {
                // We need local variables in the scope of loop iterations so our anonymous lambda functions use the local
                // variable instead of the loop counter.
                GpioLineControl control = this.viewControls[i];
                IGpioLine gpioLine = this.Instrument.Channels[0].Lines[i];
                IBooleanAttribute channelEnabled = this.Instrument.Channels[0].Enabled;

                // A state change refreshes the control and records analytics with the line count.
                attributeActionList.Add(
                    gpioLine.State,
                    () =>
                    {
                        this.UpdateControl(control, gpioLine, channelEnabled);
                        SfpAnalytics.Instance.GpioLineStateChanged(gpioLineCount);
                    });

                // Direction also triggers a refresh, because it decides the control's Input or
                // Output state and the submenu checkmark.
                attributeActionList.Add(gpioLine.Direction, () => { this.UpdateControl(control, gpioLine, channelEnabled); });
            }

            // signal source
            if (this.Instrument.SignalSource != null)
            {
                // Checks only the trigger item whose Tag equals the current value; since None has
                // no item, a value of None leaves every item unchecked.
                attributeActionList.Add(
                    this.Instrument.SignalSource,
                    () =>
                        {
                            foreach (object item in this.triggerMenuItem.Items)
                            {
                                MenuItem menuItem = (MenuItem)item;
                                BncTriggerSignalSource tagSource = (BncTriggerSignalSource)menuItem.Tag;
                                menuItem.IsChecked = this.Instrument.SignalSource.CurrentValue == tagSource;
                            }
                        });
            }

            //
            // EventCommands
            //

            // reset
            eventCommandList.Add(RegisterEventCommand.CreateClickEventCommand(
                this.resetMenuItem,
                this.OnReset));

            // signal source
            if (this.triggerMenuItem != null)
            {
                // triggerMenuItem is null when the instrument has no signal source, so no trigger
                // clicks are registered then.
                foreach (object item in this.triggerMenuItem.Items)
                {
                    MenuItem menuItem = (MenuItem)item;
                    eventCommandList.Add(RegisterEventCommand.CreateClickEventCommand(
                        menuItem,
                        this.OnSignalSource));
                }
            }

            // output
            foreach (object item in this.outputMenuItem.Items)
            {
                MenuItem menuItem = (MenuItem)item;
                eventCommandList.Add(RegisterEventCommand.CreateClickEventCommand(
                    menuItem,
                    this.OnDirectionChanged));
            }

            foreach (GpioLineControl lineControl in this.viewControls)
            {
                eventCommandList.Add(RegisterEventCommand.CreateStateChangedEventCommand(
                    lineControl,
                    this.OnStateChanged));
            }
        }

        private void OnDirectionChanged(object sender, EventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            // The clicked item's position in the submenu is taken as the line index in the first
            // channel.
            int lineIndex = this.outputMenuItem.Items.IndexOf(sender);

            IGpioLine line = this.Instrument.Channels[0].Lines[lineIndex];
            bool isOutputEnabled = line.Direction.CurrentValue == GpioLineDirection.Input;

            GpioLineDirection direction = isOutputEnabled ? GpioLineDirection.Output : GpioLineDirection.Input;

            this.Instrument.UpdateHardwareWithAction(() =>
            {
                line.Direction.CurrentValue = direction;
                line.State.CurrentValue = false; // reset state every time the direction changes
            }, skipIfInstrumentMissing: false);

            SfpAnalytics.Instance.UsedGpio();
        }

        /// <summary>
        /// Writes the control's new boolean value to the matching line's State.
        /// </summary>
        private void OnStateChanged(object sender, ValueChangedEventArgs<GpioLineState> valueChangedEventArgs)
        {
            GpioLineControl lineControl = (GpioLineControl)sender;
            int lineIndex = this.viewControls.IndexOf(lineControl);

            IGpioLine gpioLine = this.Instrument.Channels[0].Lines[lineIndex];
            // The value is read from the control before the action is queued, so the lambda
            // captures what the user set rather than reading the control later.
            bool state = lineControl.Value;

            this.Instrument.UpdateHardwareWithAction(
                () => { gpioLine.State.CurrentValue = state; },
                skipIfInstrumentMissing: false);

            SfpAnalytics.Instance.UsedGpio();
        }

        /// <summary>
        /// Refreshes one line's control and its output menu item from the model. Enablement comes
        /// from whether the Direction attribute is drawable, and the control's state is Output or
        /// Input according to the direction.
        /// </summary>
        private void UpdateControl(GpioLineControl control, IGpioLine gpioLine, IBooleanAttribute channelEnabled)
        {
            Verifier.VerifyArgumentIsNotNull(channelEnabled, "channelEnabled");

            var enabled = AttributeUtility.IsAttributeDrawable(gpioLine.Direction);
            var isOutputEnabled = gpioLine.Direction.CurrentValue == GpioLineDirection.Output;
            var logicalState = gpioLine.State.CurrentValue;
            var state = isOutputEnabled ? GpioLineState.Output : GpioLineState.Input;

            this.UpdateControl(control, enabled, logicalState, state);

            MenuItem menuItem = (MenuItem)this.outputMenuItem.Items[this.viewControls.IndexOf(control)];
            // The control's State was assigned just above, so the checkmark mirrors the line's
            // direction.
            menuItem.IsChecked = control.State != GpioLineState.Input ? true : false;
            // The item is also disabled when the channel's Enabled attribute is not controllable,
            // even if the line itself is drawable.
            menuItem.IsEnabled = enabled && AttributeUtility.IsAttributeControllable(channelEnabled);
        }

        private void UpdateControl(GpioLineControl control, bool enabled, bool value, GpioLineState state)
        {
            control.IsEnabled = enabled;
            control.Value = value;
            control.State = state;
        }

        /// <summary>
        /// Applies the channel's Enabled attribute to the reset item and to every output and
        /// trigger item, but not to the submenu parents or the pinout item.
        /// </summary>
        private void UpdateEnabled(IBooleanAttribute gpioEnabledAttribute)
        {
            AttributeUtility.UpdateControlFromModel(this.resetMenuItem, gpioEnabledAttribute);

            foreach (var item in this.outputMenuItem.Items)
            {
                MenuItem menuItem = (MenuItem)item;
                AttributeUtility.UpdateControlFromModel(menuItem, gpioEnabledAttribute);
            }

            if (this.triggerMenuItem != null)
            {
                foreach (var item in this.triggerMenuItem.Items)
                {
                    MenuItem menuItem = (MenuItem)item;
                    AttributeUtility.UpdateControlFromModel(menuItem, gpioEnabledAttribute);
                }
            }
        }

        private void OnReset(object sender, RoutedEventArgs e)
        {
            // Marking the routed event handled stops it from travelling further up the menu tree.
            e.Handled = true;

            this.Instrument.UpdateHardwareWithAction(
                () =>
                {
                    // Every line of the first channel is set to Input with state false inside a
                    // single hardware update.
                    foreach (IGpioLine line in this.Instrument.Channels.First().Lines)
                    {
                        line.Direction.CurrentValue = GpioLineDirection.Input;
                        line.State.CurrentValue = false;
                    }
                },
                skipIfInstrumentMissing: false);

            SfpAnalytics.Instance.UsedGpio();
        }

        private void OnSignalSource(object sender, RoutedEventArgs e)
        {
            e.Handled = true;

            this.Instrument.UpdateHardwareWithAction(
                () =>
                {
                    // Tag holds the BncTriggerSignalSource assigned when the trigger submenu was
                    // built.
                    MenuItem menuItem = (MenuItem)sender;
                    BncTriggerSignalSource value = (BncTriggerSignalSource)menuItem.Tag;

                    this.Instrument.SignalSource.CurrentValue = value;
                },
                skipIfInstrumentMissing: false);

            SfpAnalytics.Instance.UsedGpio();
        }
    }
}
