/*
 * Creates one controller for each loopback instrument of the device and docks each one's view
 * under the GPIO view in the window's GPIO placeholder.
 * CreateLoopbackInstrumentControllersInternal must run before InitializeLoopbackViewsInternal,
 * which finds the controllers in InstrumentControllers.
 */
using System.Linq;
using System.Windows.Controls;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    partial class WindowController
    {
        /// <summary>Creates a controller for the device's loopback instrument, when it has one.</summary>
        private void CreateLoopbackInstrumentControllersInternal()
        {
            // Adds one controller per loopback instrument, and none when the device has none.
            InstrumentControllers.AddRange(device.LoopbackInstruments.Select(loopback => new LoopbackInstrumentController(loopback)));
        }

        /// <summary>Shows the loopback view below the GPIO view.</summary>
        private void InitializeLoopbackViewsInternal()
        {
            foreach (var loopback in InstrumentControllers.OfType<LoopbackInstrumentController>())
            {
                var gpioView = window.GpioPlaceholder.Child;
                // The GPIO view is detached first, because a WPF element may have only one parent.
                window.GpioPlaceholder.Child = null;
                var panel = new DockPanel();
                DockPanel.SetDock(loopback.Container, Dock.Bottom);
                panel.Children.Add(loopback.Container);
                // Added last, so it fills the space above the docked loopback view. With several
                // loopbacks, each pass wraps the previous panel, putting the last loopback at the
                // very bottom.
                panel.Children.Add(gpioView);
                window.GpioPlaceholder.Child = panel;
            }
        }
    }
}
