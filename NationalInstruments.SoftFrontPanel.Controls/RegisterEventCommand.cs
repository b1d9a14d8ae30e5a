/*
 * Turns each event subscription into an object that can be switched on and off. A command holds a
 * matched pair of actions that add and remove one handler, plus a flag that lets each action run
 * only when the state actually changes. The factory methods build such pairs for framework,
 * library and program controls. Each captures the source and the handler, so the removal finds
 * exactly the subscription that was added. CreateEventRegistrar bundles commands so that a caller
 * can subscribe or unsubscribe all of them with one call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Primitives;

namespace NationalInstruments.SoftFrontPanel.Controls
{
    /// <summary>
    /// Subscribes a handler to an event on <see cref="RegisterEvent"/> and unsubscribes it on
    /// <see cref="UnregisterEvent"/>; the factory methods make one for each event the UI listens to.
    /// </summary>
    public sealed class RegisterEventCommand : IRegisterEventCommand
    {
        private readonly Action register;
        private readonly Action unregister;
        /// <summary>
        /// True between a RegisterEvent and the next UnregisterEvent. It starts false, so nothing
        /// is subscribed until RegisterEvent runs.
        /// </summary>
        private bool isRegistered;

        public RegisterEventCommand(Action register, Action unregister)
        {
            this.register = register;
            this.unregister = unregister;
        }

        public void RegisterEvent()
        {
            // Repeated calls do nothing, so a handler is never attached twice and then fired twice
            // per event. The flag is set before the action runs, so a call made while it runs, or
            // after it threw, also does nothing.
            if (!isRegistered)
            {
                isRegistered = true;
                register();
            }
        }

        public void UnregisterEvent()
        {
            // Unregistering a command that was never registered, or unregistering it twice, is a
            // no-op, so callers can unsubscribe unconditionally.
            if (isRegistered)
            {
                isRegistered = false;
                unregister();
            }
        }

        /// <summary>Makes a registrar that switches the given commands off and on together.</summary>
        public static IEventRegistrar CreateEventRegistrar(IEnumerable<IRegisterEventCommand> commands)
        {
            // ToList enumerates the sequence once, now. A lazy query is therefore not re-run, and
            // later changes to the source collection do not affect the registrar.
            return new CommandsRegistrar(commands.ToList());
        }

        public static IRegisterEventCommand CreateClickEventCommand(ButtonBase button, RoutedEventHandler handler)
        {
            // Both lambdas use the same captured button and handler, so the -= removes the very
            // subscription the += made.
            return new RegisterEventCommand(() => button.Click += handler, () => button.Click -= handler);
        }

        public static IRegisterEventCommand CreateClickEventCommand(MenuItem menuItem, RoutedEventHandler handler)
        {
            return new RegisterEventCommand(() => menuItem.Click += handler, () => menuItem.Click -= handler);
        }

        public static IRegisterEventCommand CreateClickCheckBoxEventCommand(CheckBox checkBox, RoutedEventHandler handler)
        {
            // A CheckBox Click comes from user interaction, unlike Checked and Unchecked below.
            // Those follow every change of IsChecked, including changes made in code or by
            // binding.
            return new RegisterEventCommand(() => checkBox.Click += handler, () => checkBox.Click -= handler);
        }

        public static IRegisterEventCommand CreateCheckedEventCommand(ToggleButton button, RoutedEventHandler handler)
        {
            // Checked and Unchecked are separate events, so reacting to both states needs one
            // command for each.
            return new RegisterEventCommand(() => button.Checked += handler, () => button.Checked -= handler);
        }

        public static IRegisterEventCommand CreateUncheckedEventCommand(ToggleButton button, RoutedEventHandler handler)
        {
            return new RegisterEventCommand(() => button.Unchecked += handler, () => button.Unchecked -= handler);
        }

        public static IRegisterEventCommand CreateSelectionChangedEventCommand(Selector selector, SelectionChangedEventHandler handler)
        {
            // SelectionChanged is a bubbling routed event, so a selector also sees it from
            // selectors nested inside its items.
            return new RegisterEventCommand(() => selector.SelectionChanged += handler, () => selector.SelectionChanged -= handler);
        }

        public static IRegisterEventCommand CreateTextChangedEventCommand(TextBoxBase textBox, TextChangedEventHandler handler)
        {
            // TextChanged fires for every edit, including text set in code.
            return new RegisterEventCommand(() => textBox.TextChanged += handler, () => textBox.TextChanged -= handler);
        }

        public static IRegisterEventCommand CreateLostFocusEventCommand(UIElement element, RoutedEventHandler handler)
        {
            return new RegisterEventCommand(() => element.LostFocus += handler, () => element.LostFocus -= handler);
        }

        public static IRegisterEventCommand CreateKeyDownEventCommand(UIElement element, KeyEventHandler handler)
        {
            // KeyDown and KeyUp start at the element with keyboard focus and bubble up, so an
            // ancestor also gets keys typed into its children.
            return new RegisterEventCommand(() => element.KeyDown += handler, () => element.KeyDown -= handler);
        }

        public static IRegisterEventCommand CreateKeyUpEventCommand(UIElement element, KeyEventHandler handler)
        {
            return new RegisterEventCommand(() => element.KeyUp += handler, () => element.KeyUp -= handler);
        }

        /// <summary>Calls <paramref name="handler"/> when the Enter key is released in <paramref name="element"/>.</summary>
        public static IRegisterEventCommand CreateEnterKeyUpEventCommand(UIElement element, EventHandler handler)
        {
            // The Enter filter is wrapped in its own delegate and stored, so the same wrapper
            // object is both added and removed. Only Enter reaches the handler, which receives the
            // key arguments as plain EventArgs.
            KeyEventHandler onKeyUp = (sender, e) =>
            {
                if (e.Key == Key.Enter)
                {
                    handler(sender, e);
                }
            };
            return new RegisterEventCommand(() => element.KeyUp += onKeyUp, () => element.KeyUp -= onKeyUp);
        }

        public static IRegisterEventCommand CreateLeftMouseDownEventCommand(UIElement element, MouseButtonEventHandler handler)
        {
            // MouseLeftButtonDown covers only the left button. The MouseUp command below fires for
            // any button, so its handler sees every button.
            return new RegisterEventCommand(() => element.MouseLeftButtonDown += handler, () => element.MouseLeftButtonDown -= handler);
        }

        public static IRegisterEventCommand CreateRightMouseDownEventCommand(UIElement element, MouseButtonEventHandler handler)
        {
            return new RegisterEventCommand(() => element.MouseRightButtonDown += handler, () => element.MouseRightButtonDown -= handler);
        }

        public static IRegisterEventCommand CreateMouseUpEventCommand(UIElement element, MouseButtonEventHandler handler)
        {
            return new RegisterEventCommand(() => element.MouseUp += handler, () => element.MouseUp -= handler);
        }

        public static IRegisterEventCommand CreateMouseMoveEventCommand(UIElement element, MouseEventHandler handler)
        {
            return new RegisterEventCommand(() => element.MouseMove += handler, () => element.MouseMove -= handler);
        }

        public static IRegisterEventCommand CreateMouseLeaveEventCommand(UIElement element, MouseEventHandler handler)
        {
            return new RegisterEventCommand(() => element.MouseLeave += handler, () => element.MouseLeave -= handler);
        }

        public static IRegisterEventCommand CreateScrollWheelEventCommand(UIElement element, MouseWheelEventHandler handler)
        {
            return new RegisterEventCommand(() => element.MouseWheel += handler, () => element.MouseWheel -= handler);
        }

        public static IRegisterEventCommand CreateIsVisibleChangedEventCommand(UIElement element, DependencyPropertyChangedEventHandler handler)
        {
            // IsVisibleChanged follows effective visibility, so it also fires when an ancestor is
            // hidden or shown.
            return new RegisterEventCommand(() => element.IsVisibleChanged += handler, () => element.IsVisibleChanged -= handler);
        }

        public static IRegisterEventCommand CreateLayoutUpdatedEventCommand(UIElement element, EventHandler handler)
        {
            // LayoutUpdated is raised after layout passes anywhere on the element's dispatcher,
            // not only for this element, so the handler can run often.
            return new RegisterEventCommand(() => element.LayoutUpdated += handler, () => element.LayoutUpdated -= handler);
        }

        public static IRegisterEventCommand CreateResizeEventCommand(FrameworkElement element, SizeChangedEventHandler handler)
        {
            return new RegisterEventCommand(() => element.SizeChanged += handler, () => element.SizeChanged -= handler);
        }

        public static IRegisterEventCommand CreateClosedEventCommand(Window window, EventHandler handler)
        {
            // Window and Popup each have their own Closed event, hence two overloads with the same
            // name.
            return new RegisterEventCommand(() => window.Closed += handler, () => window.Closed -= handler);
        }

        public static IRegisterEventCommand CreateClosedEventCommand(Popup popup, EventHandler handler)
        {
            return new RegisterEventCommand(() => popup.Closed += handler, () => popup.Closed -= handler);
        }

        public static IRegisterEventCommand CreateOpenedEventCommand(Popup popup, EventHandler handler)
        {
            return new RegisterEventCommand(() => popup.Opened += handler, () => popup.Opened -= handler);
        }

        public static IRegisterEventCommand CreateOnCloseOverrideCommand(SettingsWindow window, EventHandler handler)
        {
            return new RegisterEventCommand(() => window.CloseOverride += handler, () => window.CloseOverride -= handler);
        }

        public static IRegisterEventCommand CreateCollectionChangedEventCommand<T>(ObservableCollection<T> collection, NotifyCollectionChangedEventHandler handler)
        {
            // Generic over the element type, so any ObservableCollection can be watched. The
            // handler sees adds, removes, moves, replaces and resets.
            return new RegisterEventCommand(() => collection.CollectionChanged += handler, () => collection.CollectionChanged -= handler);
        }

        public static IRegisterEventCommand CreateAdvancedSettingsOpenedCommand(SettingsAreaControl control, EventHandler handler)
        {
            // Pairs with the SettingsAreaControl events, which are raised after its settings
            // window is shown and after that window has closed.
            return new RegisterEventCommand(() => control.AdvancedSettingsOpened += handler, () => control.AdvancedSettingsOpened -= handler);
        }

        public static IRegisterEventCommand CreateAdvancedSettingsClosedCommand(SettingsAreaControl control, EventHandler handler)
        {
            return new RegisterEventCommand(() => control.AdvancedSettingsClosed += handler, () => control.AdvancedSettingsClosed -= handler);
        }

        public static IRegisterEventCommand CreateValueChangedEventCommand(DigitControl control, EventHandler<ValueChangedEventArgs<double>> handler)
        {
            // There are two overloads for two control types whose ValueChanged events share the
            // same argument type.
            return new RegisterEventCommand(() => control.ValueChanged += handler, () => control.ValueChanged -= handler);
        }

        public static IRegisterEventCommand CreateValueChangedEventCommand(NumericControl<double, double> control, EventHandler<ValueChangedEventArgs<double>> handler)
        {
            return new RegisterEventCommand(() => control.ValueChanged += handler, () => control.ValueChanged -= handler);
        }

        public static IRegisterEventCommand CreateVoltageValueChangedEventCommand(VpsChannelControl control, EventHandler<ValueChangedEventArgs<double>> handler)
        {
            // The voltage and current setpoints of the same control raise separate events, so each
            // needs its own command.
            return new RegisterEventCommand(() => control.VoltageSetpointValueChanged += handler, () => control.VoltageSetpointValueChanged -= handler);
        }

        public static IRegisterEventCommand CreateAmperageValueChangedEventCommand(VpsChannelControl control, EventHandler<ValueChangedEventArgs<double>> handler)
        {
            return new RegisterEventCommand(() => control.AmperageSetpointValueChanged += handler, () => control.AmperageSetpointValueChanged -= handler);
        }

        public static IRegisterEventCommand CreateStateChangedEventCommand(GpioLineControl control, EventHandler<ValueChangedEventArgs<GpioLineState>> handler)
        {
            return new RegisterEventCommand(() => control.StateChanged += handler, () => control.StateChanged -= handler);
        }

        public static IRegisterEventCommand CreateAmplitudeChangedEventCommand(AmplitudeOffsetControl control, EventHandler handler)
        {
            // Amplitude, offset and the linked flag each have their own event on the same control.
            return new RegisterEventCommand(() => control.AmplitudeChanged += handler, () => control.AmplitudeChanged -= handler);
        }

        public static IRegisterEventCommand CreateOffsetChangedEventCommand(AmplitudeOffsetControl control, EventHandler handler)
        {
            return new RegisterEventCommand(() => control.OffsetChanged += handler, () => control.OffsetChanged -= handler);
        }

        public static IRegisterEventCommand CreateLinkedChangedEventCommand(AmplitudeOffsetControl control, EventHandler handler)
        {
            return new RegisterEventCommand(() => control.LinkedChanged += handler, () => control.LinkedChanged -= handler);
        }

        public static IRegisterEventCommand CreateChangeStartedEventCommand(Handle handle, EventHandler handler)
        {
            return new RegisterEventCommand(() => handle.ChangeStarted += handler, () => handle.ChangeStarted -= handler);
        }

        public static IRegisterEventCommand CreatePositionChangedEventCommand(Handle handle, EventHandler<ValueChangedEventArgs<double>> handler)
        {
            return new RegisterEventCommand(() => handle.PositionChanged += handler, () => handle.PositionChanged -= handler);
        }

        public static IRegisterEventCommand CreateChangeCompletedEventCommand(Handle handle, EventHandler handler)
        {
            return new RegisterEventCommand(() => handle.ChangeCompleted += handler, () => handle.ChangeCompleted -= handler);
        }

        public static IRegisterEventCommand CreateDoubleClickEventCommand(Control control, MouseButtonEventHandler handler)
        {
            // MouseDoubleClick exists on Control, not on UIElement, hence the narrower parameter
            // type.
            return new RegisterEventCommand(() => control.MouseDoubleClick += handler, () => control.MouseDoubleClick -= handler);
        }

        /// <summary>
        /// Applies one switch to a fixed list of commands, in list order for both registering and
        /// unregistering.
        /// </summary>
        private sealed class CommandsRegistrar : IEventRegistrar
        {
            private readonly IList<IRegisterEventCommand> commands;

            internal CommandsRegistrar(IList<IRegisterEventCommand> commands)
            {
                this.commands = commands;
            }

            public void RegisterEvents()
            {
                foreach (IRegisterEventCommand command in commands)
                {
                    // Commands that are already registered ignore the call, so RegisterEvents can
                    // be repeated without adding duplicate handlers.
                    command.RegisterEvent();
                }
            }

            public void UnregisterEvents()
            {
                foreach (IRegisterEventCommand command in commands)
                {
                    // Each command skips the call if it is not registered, so unregistering a
                    // partly registered group is harmless.
                    command.UnregisterEvent();
                }
            }
        }
    }
}
