using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using NationalInstruments.SoftFrontPanel.Model;
using NationalInstruments.SoftFrontPanel.UserInterface;

namespace NationalInstruments.SoftFrontPanel
{
    /// <summary>Calls of the user interface that the controllers and the model name in other words.</summary>
    internal static class MsoControllerExtensions
    {
        /// <summary>Schedules <paramref name="updateAction"/> as a hardware update, keeping averaging and persistence.</summary>
        public static void ScheduleHardwareUpdateAfterDelay(this MsoInstrumentController controller, Action updateAction) =>
            controller.ScheduleHardwareUpdateAfterDelay(updateAction, false, false);

        /// <summary>Updates the hardware; the settings are written at once, so there is no yielding to interrupt.</summary>
        public static void UpdateHardwareWithAction(this IInstrument instrument, Action action, bool interruptYielding) =>
            instrument.UpdateHardwareWithAction(action);

        /// <summary>
        /// Updates the hardware: a change to signal clears averaging, a forced update clears persistence, and with the
        /// driver suspended nothing is written to a missing instrument.
        /// </summary>
        public static void UpdateHardwareWithAction(this IMsoInstrument instrument, Action action, bool shouldSignalChange, bool forceUpdate, bool suspendDriver) =>
            instrument.UpdateHardwareWithAction(action, shouldSignalChange, forceUpdate, suspendDriver);

        /// <summary>Returns <paramref name="first"/> followed by <paramref name="second"/> when there is one.</summary>
        public static IEnumerable<T> ConcatIfNotNull<T>(this IEnumerable<T> first, IEnumerable<T> second) =>
            second == null ? first : first.Concat(second);
    }

    /// <summary>
    /// Only the averaging and persistence flags reach the instrument. interruptYielding is accepted
    /// so callers can pass it, but it changes nothing here.
    /// </summary>
    internal static class MsoInstrumentYieldingExtensions
    {
        /// <summary>Updates the hardware, clearing averaging and persistence as asked; settings are written at once, so there is no yielding to interrupt.</summary>
        public static void UpdateHardwareWithAction(this IMsoInstrument instrument, Action action, bool clearAveraging, bool clearPersistence, bool interruptYielding) =>
            instrument.UpdateHardwareWithAction(action, clearAveraging, clearPersistence);
    }
}

namespace NationalInstruments.SoftFrontPanel.Controls.Extensions
{
    /// <summary><see cref="AttributeUtility"/> helpers called as extensions.</summary>
    internal static class AttributeExtensions
    {
        /// <summary>
        /// A pure forwarder, so the rule for what counts as drawable lives only in
        /// AttributeUtility.
        /// </summary>
        public static bool IsAttributeDrawable(this IAttribute attribute) => AttributeUtility.IsAttributeDrawable(attribute);

        /// <summary>
        /// A pure forwarder; the DPI rule lives only in AttributeUtility.
        /// </summary>
        public static void CoerceWidthForDpi(this FrameworkElement element) => AttributeUtility.CoerceWidthForDpi(element);
    }
}
