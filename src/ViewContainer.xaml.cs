/*
 * Hosts one instrument UserControl in the Data child slot with an instrument name label, and lets
 * one container take over another's control, name and advanced settings menu. The constructor
 * flags choose the monitor-mode icon padding and whether the name alignment view is bound or
 * simply collapsed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using NationalInstruments.SoftFrontPanel.Controls;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    ///   Interaction logic for viewcontainer.xaml
    /// </summary>
    public partial class ViewContainer : UserControl
    {
        private static readonly Thickness MonitorModeIconBorderDefaultPadding = new Thickness(0, 0, 5, 0);
        private static readonly Thickness MonitorModeIconBorderEmptyPadding = new Thickness(0);

        public ViewContainer(bool decreaseInstrumentToolbarSpacing = false, bool decreaseMonitorModeIconPadding = false)
        {
            InitializeComponent();

            // Empty padding removes the default 5-unit right gap beside the monitor-mode icon.
            MonitorModeIconBorder.Padding = decreaseMonitorModeIconPadding
                ? MonitorModeIconBorderEmptyPadding
                : MonitorModeIconBorderDefaultPadding;

            if (decreaseInstrumentToolbarSpacing)
            {
                // When the padding is decreased the controller value is Visible, otherwise
                // Collapsed; the monitor value is Visible either way.
                var controllerValue = decreaseMonitorModeIconPadding ? Visibility.Visible : Visibility.Collapsed;
                var monitorBinding = new MonitorBinding {MonitorValue = Visibility.Visible, ControllerValue = controllerValue};
                BindingOperations.SetBinding(InstrumentNameAlignmentView, VisibilityProperty, monitorBinding);
            }
            else
            {
                InstrumentNameAlignmentView.Visibility = Visibility.Collapsed;
            }
        }

        public void ClearContent()
        {
            Data.Child = null;
        }

        public void SetContent(UserControl control)
        {
            Data.Child = control;
        }

        public void SetContent(UserControl control, String instrumentName)
        {
            SetContent(control);
            InstrumentName.Text = instrumentName;
        }

        public void SwapContent(ViewContainer otherContainer)
        {
            var otherControl = (UserControl) otherContainer.Data.Child;
            var otherName = otherContainer.InstrumentName.Text;
            // The control must be detached from the other container first, because a WPF element
            // can have only one parent at a time.
            otherContainer.ClearContent();
            SetContent(otherControl, otherName);

            AdvancedSettingsMenu.Visibility = otherContainer.AdvancedSettingsMenu.Visibility;

            // Each item is taken from index 0 and removed before it is added here, so it has only
            // one owner at a time and the original order is kept.
            while (otherContainer.AdvancedSettingsMenu.Items.Count != 0)
            {
                var item = otherContainer.AdvancedSettingsMenu.Items.GetItemAt(0);
                otherContainer.AdvancedSettingsMenu.Items.Remove(item);
                AdvancedSettingsMenu.Items.Add(item);
            }
        }
    }
}
