/*
 * Builds the labelled actions and text lines of the debug tools window. The actions cover help
 * text and device information shown in message boxes, stopping and starting the device, and
 * reporting a chosen smart capture status; the text lines give version and environment details.
 * Each method returns a lazy sequence, so nothing runs until the window enumerates it and invokes
 * an action.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// Creates the rows of the debug tools window.
    /// </summary>
    internal static class DebugTestUtility
    {
        private const string DebugToolsTitle = "Debug Tools";

        internal static IEnumerable<NamedAction> CreateDebugShowInstructionsActions()
        {
            yield return new NamedAction("How To Use", () => MessageBox.Show(
                "Information lists the software and device in use. Tools act on the device and the view. " +
                "Show Messages opens each message the application can show. " +
                "Smart Capture Statuses shows each smart capture status in the toolbar.",
                DebugToolsTitle));
        }

        internal static IEnumerable<NamedAction> CreateDebugShowMessageActions(IDevice device)
        {
            IDeviceInformation information = device.Information;
            yield return new NamedAction("Device Information", () => MessageBox.Show(
                string.Join(Environment.NewLine, information.Name, information.ProductType, information.SerialNumber, information.FirmwareVersion),
                DebugToolsTitle));
        }

        internal static IEnumerable<NamedAction> CreateDebugSmartCaptureActions()
        {
            // Each MsoCaptureStatus value gets one action, labelled with its name. Invoking it
            // sends that status to the capture manager's observer as if the capture manager had
            // reported it, and does nothing when no observer is set.
            return Enum.GetValues(typeof(MsoCaptureStatus)).Cast<MsoCaptureStatus>().Select(status => new NamedAction(
                status.ToString(),
                () => CaptureManager.Instance.Observer?.OnCaptureStatusChanged(CaptureManager.Instance, status)));
        }

        internal static IEnumerable<NamedAction> CreateDebugToolsActions(IDevice device)
        {
            yield return new NamedAction("Stop Device", () => device.Stop());
            yield return new NamedAction("Start Device", () => device.Start());
        }

        internal static IEnumerable<string> CreateDebugInformationText()
        {
            // The version is that of the executing assembly, the one that contains this class.
            yield return "Version " + Assembly.GetExecutingAssembly().GetName().Version;
            yield return RuntimeInformation.OSDescription;
            yield return RuntimeInformation.FrameworkDescription;
            yield return "Culture " + CultureInfo.CurrentUICulture.Name;
            yield return "Render mode " + App.RenderMode;
        }
    }
}
