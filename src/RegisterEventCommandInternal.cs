/*
 * A static factory for IRegisterEventCommand objects, each holding a subscribe lambda and an
 * unsubscribe lambda for one event on one source object: configuration storage window, main
 * window, settings views, enum pickers, the waveform file dialog strategy, device selector or
 * instrument controller. The lambdas close over the source and handler, so the same delegate is
 * later removed that was added, which is what lets the unsubscribe lambda match. These methods
 * invoke neither lambda; when the subscription actually happens depends on RegisterEventCommand.
 * Only CreateDeviceSelectedEventCommand checks its arguments, so the other methods accept a null
 * source and fail only when a lambda later dereferences it.
 */
namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using NationalInstruments.Controls;
    using NationalInstruments.SoftFrontPanel.Controls;

    internal static class RegisterEventCommandInternal
    {
        /// <summary>
        /// Each Configuration* method here follows one pattern, differing only in which
        /// ConfigurationStorageWindow event the lambdas add to and remove from.
        /// </summary>
        public static IRegisterEventCommand CreateConfigurationChangedValidationEventCommand(ConfigurationStorageWindow configurationStorageWindow, EventHandler handler)
        {
            return new NationalInstruments.SoftFrontPanel.Controls.RegisterEventCommand(
                () => configurationStorageWindow.ConfigurationValidationChanged += handler,
                () => configurationStorageWindow.ConfigurationValidationChanged -= handler);
        }

        public static IRegisterEventCommand CreateConfigurationCreateOverwriteChangedEventCommand(ConfigurationStorageWindow configurationStorageWindow, EventHandler handler)
        {
            return new NationalInstruments.SoftFrontPanel.Controls.RegisterEventCommand(
                () => configurationStorageWindow.CreateOverwriteChanged += handler,
                () => configurationStorageWindow.CreateOverwriteChanged -= handler);
        }

        public static IRegisterEventCommand CreateConfigurationRenameVisibilityChangedEventCommand(ConfigurationStorageWindow configurationStorageWindow, EventHandler handler)
        {
            return new NationalInstruments.SoftFrontPanel.Controls.RegisterEventCommand(
                () => configurationStorageWindow.ConfigurationRenameVisibilityChanged += handler,
                () => configurationStorageWindow.ConfigurationRenameVisibilityChanged -= handler);
        }

        public static IRegisterEventCommand CreateConfigurationRenamedEventCommand(ConfigurationStorageWindow configurationStorageWindow, EventHandler handler)
        {
            return new NationalInstruments.SoftFrontPanel.Controls.RegisterEventCommand(
                () => configurationStorageWindow.ConfigurationRenamed += handler,
                () => configurationStorageWindow.ConfigurationRenamed -= handler);
        }

        public static IRegisterEventCommand CreateConfigurationChosenEventCommand(ConfigurationStorageWindow configurationStorageWindow, EventHandler handler)
        {
            return new NationalInstruments.SoftFrontPanel.Controls.RegisterEventCommand(
                () => configurationStorageWindow.ConfigurationChosen += handler,
                () => configurationStorageWindow.ConfigurationChosen -= handler);
        }

        /// <summary>
        /// The handler is a SelectionChangedEventHandler, so subscribers receive selection-changed
        /// arguments rather than plain EventArgs.
        /// </summary>
        public static IRegisterEventCommand CreateTriggerPatternChangedEventCommand(MsoPatternTriggerSettingsView control, SelectionChangedEventHandler handler)
        {
            return new NationalInstruments.SoftFrontPanel.Controls.RegisterEventCommand(
                () => control.TriggerPatternChanged += handler,
                () => control.TriggerPatternChanged -= handler);
        }

        /// <summary>
        /// Both text box events of MsoDigitalSettingsView, including the key-down one, are declared
        /// with RoutedEventHandler, so handlers receive RoutedEventArgs.
        /// </summary>
        public static IRegisterEventCommand CreateNameTextBoxLostFocusEventCommand(MsoDigitalSettingsView element, RoutedEventHandler handler)
        {
            return new NationalInstruments.SoftFrontPanel.Controls.RegisterEventCommand(
                () => element.NameTextBoxLostFocus += handler,
                () => element.NameTextBoxLostFocus -= handler);
        }

        public static IRegisterEventCommand CreateNameTextBoxKeyDownEventCommand(MsoDigitalSettingsView element, RoutedEventHandler handler)
        {
            return new NationalInstruments.SoftFrontPanel.Controls.RegisterEventCommand(
                () => element.NameTextBoxKeyDown += handler,
                () => element.NameTextBoxKeyDown -= handler);
        }

        /// <summary>
        /// This method and the four below cover MainWindow lifecycle and placement events, each
        /// using the delegate type its event declares.
        /// </summary>
        public static IRegisterEventCommand CreateClosedEventCommand(MainWindow window, EventHandler handler)
        {
            return new NationalInstruments.SoftFrontPanel.Controls.RegisterEventCommand(
                () => window.Closed += handler,
                () => window.Closed -= handler);
        }

        public static IRegisterEventCommand CreateSizeChangedEventCommand(MainWindow window, SizeChangedEventHandler handler)
        {
            return new NationalInstruments.SoftFrontPanel.Controls.RegisterEventCommand(
                () => window.SizeChanged += handler,
                () => window.SizeChanged -= handler);
        }

        public static IRegisterEventCommand CreateLocationChangedEventCommand(MainWindow window, EventHandler handler)
        {
            return new NationalInstruments.SoftFrontPanel.Controls.RegisterEventCommand(
                () => window.LocationChanged += handler,
                () => window.LocationChanged -= handler);
        }

        public static IRegisterEventCommand CreateStateChangedEventCommand(MainWindow window, EventHandler handler)
        {
            return new NationalInstruments.SoftFrontPanel.Controls.RegisterEventCommand(
                () => window.StateChanged += handler,
                () => window.StateChanged -= handler);
        }

        public static IRegisterEventCommand CreateLoadedEventCommand(MainWindow window, RoutedEventHandler handler)
        {
            return new NationalInstruments.SoftFrontPanel.Controls.RegisterEventCommand(
                () => window.Loaded += handler,
                () => window.Loaded -= handler);
        }

        /// <summary>
        /// TEnumType is inferred from the picker argument, so callers usually omit it; the
        /// handler's ValueChangedEventArgs carry old and new values of that same enum type.
        /// </summary>
        public static IRegisterEventCommand CreateValueChangedEventCommand<TEnumType>(EnumListPicker<TEnumType> view, EventHandler<ValueChangedEventArgs<TEnumType>> handler)
            where TEnumType : struct, IConvertible
        {
            return new NationalInstruments.SoftFrontPanel.Controls.RegisterEventCommand(
                () => view.ValueChanged += handler,
                () => view.ValueChanged -= handler);
        }

        public static IRegisterEventCommand CreateConfigurationRenameRejectedEventCommand(ConfigurationStorageWindow configurationStorageWindow, EventHandler handler)
        {
            return new NationalInstruments.SoftFrontPanel.Controls.RegisterEventCommand(
                () => configurationStorageWindow.ConfigurationRenameRejected += handler,
                () => configurationStorageWindow.ConfigurationRenameRejected -= handler);
        }

        /// <summary>
        /// A DependencyPropertyChangedEventHandler gives subscribers the old and new values of the
        /// property that changed.
        /// </summary>
        public static IRegisterEventCommand CreateCheckboxIsCheckedChangedEventCommand(AdvancedChannelSettingsInformation advancedSettingsInformation, DependencyPropertyChangedEventHandler handler)
        {
            return new NationalInstruments.SoftFrontPanel.Controls.RegisterEventCommand(
                () => advancedSettingsInformation.CheckboxIsCheckedChanged += handler,
                () => advancedSettingsInformation.CheckboxIsCheckedChanged -= handler);
        }

        /// <summary>
        /// SelectArbWaveformFileDialogStrategy.ShowDialog raises this event with the previous and
        /// newly chosen paths after the user confirms a file.
        /// </summary>
        internal static IRegisterEventCommand CreateArbitraryWaveformFileChangedEventCommand(SelectArbWaveformFileDialogStrategy strategy, EventHandler<ValueChangedEventArgs<string>> handler)
        {
            return new RegisterEventCommand(() => strategy.ArbitraryWaveformFileChanged += handler, () => strategy.ArbitraryWaveformFileChanged -= handler);
        }

        internal static IRegisterEventCommand CreateDeviceSelectedEventCommand(DeviceSelector deviceSelector, EventHandler handler)
        {
            // Checking here makes a null argument fail when the command is created rather than
            // later, when the subscribe lambda runs.
            Verifier.VerifyArgumentIsNotNull(deviceSelector, "deviceSelector");
            Verifier.VerifyArgumentIsNotNull(handler, "handler");

            return new RegisterEventCommand(
                () => deviceSelector.DeviceSelected += handler,
                () => deviceSelector.DeviceSelected -= handler);
        }

        /// <summary>
        /// The source is typed as the IInstrumentController interface, so any implementation's
        /// InstrumentErrored event can be wrapped.
        /// </summary>
        internal static IRegisterEventCommand CreateInstrumentErroredEventCommand(IInstrumentController instrumentController, EventHandler handler)
        {
            return new NationalInstruments.SoftFrontPanel.Controls.RegisterEventCommand(
                () => instrumentController.InstrumentErrored += handler,
                () => instrumentController.InstrumentErrored -= handler);
        }
    }
}
