/*
 * Carries two modes down the element tree. Setting MonitorMode or MsoTimeMode on a container is
 * inherited by every descendant that does not set its own value, so templates and bindings can
 * read it from any element. A change of the monitor mode also reaches each SettingsAreaControl
 * that inherits it, and OnMonitorModeEntered may then close that area's settings window.
 */
using System.Windows;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.Controls
{
    /// <summary>
    /// Attached, inherited properties that tell every element of an instrument's view the instrument's
    /// monitor mode and the oscilloscope's time mode, so styles and controls can follow them.
    /// </summary>
    public static class InstrumentModeBehavior
    {
        public static readonly DependencyProperty MonitorModeProperty = DependencyProperty.RegisterAttached(
            "MonitorMode", typeof(MonitorMode), typeof(InstrumentModeBehavior),
            new FrameworkPropertyMetadata(default(MonitorMode), FrameworkPropertyMetadataOptions.Inherits, OnMonitorModeChanged));

        public static readonly DependencyProperty MsoTimeModeProperty = DependencyProperty.RegisterAttached(
            "MsoTimeMode", typeof(MsoTimeMode), typeof(InstrumentModeBehavior),
            new FrameworkPropertyMetadata(default(MsoTimeMode), FrameworkPropertyMetadataOptions.Inherits));

        public static MonitorMode GetMonitorMode(DependencyObject element)
        {
            return (MonitorMode)element.GetValue(MonitorModeProperty);
        }

        public static void SetMonitorMode(DependencyObject element, MonitorMode value)
        {
            element.SetValue(MonitorModeProperty, value);
        }

        public static MsoTimeMode GetMsoTimeMode(DependencyObject element)
        {
            return (MsoTimeMode)element.GetValue(MsoTimeModeProperty);
        }

        public static void SetMsoTimeMode(DependencyObject element, MsoTimeMode value)
        {
            element.SetValue(MsoTimeModeProperty, value);
        }

        private static void OnMonitorModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var settingsArea = d as SettingsAreaControl;
            // The callback runs on each element whose inherited value changes. Only settings areas
            // act on it, and only when the new mode is Remote; any other mode leaves an open
            // settings window alone.
            if (settingsArea != null && (MonitorMode)e.NewValue == MonitorMode.Remote)
            {
                settingsArea.OnMonitorModeEntered();
            }
        }
    }
}
