/*
 * Builds and shows a single debug tools window whose rows come from DebugTestUtility action lists,
 * plus crash, digit picker warning and diagnostics toggle actions added here. ShowWindow gathers
 * the lists, groups them into PanelSection objects, and stacks each section's title and rows into
 * a scrolling panel. Clickable rows become buttons made by CreateButtonWithAction, which records
 * analytics before running the action; non-clickable rows become gray text blocks. The static
 * window field is shared across calls, so a new window is built only when none exists or the
 * previous one is no longer visible.
 */
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;
using NationalInstruments.SoftFrontPanel.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Button = System.Windows.Controls.Button;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
   internal static class DebugToolsWindowUtility
   {
      // These methods help set up all of our tests that we use to generate debug tools, as well as registering our gestures.
      // In the interest of not clutching the MsoInstrumentController, we opted to have them all in a wrapper function and return it.
      private static Window window;

      internal static void ShowWindow(IDevice device, MsoInstrumentView msoInstrumentView, DigitPicker digitPicker)
      {
         // When the stored window is still visible the call does nothing, so repeated requests
         // never stack duplicate windows; a closed or hidden window reports not visible and is
         // replaced.
         if (window == null || !window.IsVisible)
         {
            var scrollViewer = new ScrollViewer();
            var panel = new StackPanel();

            // The stack panel sits inside the scroll viewer so that sections taller than the fixed
            // 800 unit window height can be scrolled.
            scrollViewer.Content = panel;

            window = new Window
            {
               Content = scrollViewer,
               Width = 300,
               Height = 800,
               Title = "Debug Tools"
            };

            var showInstructionsActions = DebugTestUtility.CreateDebugShowInstructionsActions().ToList();
            var showMessageActions = DebugTestUtility.CreateDebugShowMessageActions(device).ToList();
            var smartCaptureDebugActions = DebugTestUtility.CreateDebugSmartCaptureActions().ToList();
            var debugTestTests = DebugTestUtility.CreateDebugToolsActions(device).ToList();
            // Information strings are wrapped as actions that do nothing, because PanelSection
            // only holds NamedAction rows; their section is marked non-clickable below so they
            // render as text instead of buttons.
            var informationTexts = DebugTestUtility.CreateDebugInformationText().Select(informationString => new NamedAction(informationString, () => { })).ToList();
            // Show Messages Test Cases

            var digitPickerTests = digitPicker as IDigitPickerDebugTests;

            // Both crash actions throw from the button's click handler; the flag only chooses
            // whether analytics reporting is switched on at the moment of the throw.
            showMessageActions.Add(new NamedAction("App Crash 1", () => Crash(true)));
            showMessageActions.Add(new NamedAction("App Crash 2", () => Crash(false)));
            // Each warning action calls the digit picker through its debug test interface, using
            // the cast result captured above at the time the lambda runs.
            showMessageActions.Add(new NamedAction("FGen Amplitude Picker No Paste", () => digitPickerTests.ShowWarning(Strings.UnableToPasteText)));
            showMessageActions.Add(new NamedAction("FGen Amplitude Picker Max Digit", () => digitPickerTests.ShowWarning(Strings.MaximumDigitsReached)));
            showMessageActions.Add(new NamedAction("FGen Amplitude Picker No Negative", () => digitPickerTests.ShowWarning(Strings.NegativeNumbersNotValid)));
            showMessageActions.Add(new NamedAction("FGen Amplitude Picker No Shortcut", () => digitPickerTests.ShowWarning(Strings.ShortcutNotAvailableOrRecognized)));
            showMessageActions.Add(new NamedAction("FGen Amplitude Picker Contains Minus", () => digitPickerTests.ShowWarning(Strings.AlreadyContainsMinus)));
            showMessageActions.Add(new NamedAction("FGen Amplitude Picker Minus At Front", () => digitPickerTests.ShowWarning(Strings.MinusMustBeAtFront)));
            showMessageActions.Add(new NamedAction("FGen Amplitude Picker No More At End", () => digitPickerTests.ShowWarning(Strings.CannotAddMoreDigitsPastEnd)));
            showMessageActions.Add(new NamedAction("FGen Amplitude Picker No More After Decimal", () => digitPickerTests.ShowWarning(Strings.CannotAddMoreDigitsAfterDecimal)));
            showMessageActions.Add(new NamedAction("FGen Amplitude Picker No More Before Decimal", () => digitPickerTests.ShowWarning(Strings.CannotAddMoreDigitsBeforeDecimal)));

            var interpolationDiagnostics = msoInstrumentView.InterpolationDiagnostics;
            // The toggle switches between Visible and Collapsed only, so an element that starts
            // out Hidden becomes Visible on the first click.
            debugTestTests.Add(new NamedAction("Toggle Interpolation Diagnostics", () => interpolationDiagnostics.Visibility = interpolationDiagnostics.Visibility == Visibility.Visible
               ? Visibility.Collapsed
               : Visibility.Visible));



            // List order is the on-screen order: each section adds its title text block and then
            // all of its rows before the next section starts.
            var panelSections = new List<PanelSection>();
            panelSections.Add(new PanelSection("Instructions", showInstructionsActions));
            panelSections.Add(new PanelSection("Information", informationTexts, false));
            panelSections.Add(new PanelSection("Tools", debugTestTests));
            panelSections.Add(new PanelSection("Show Messages", showMessageActions));
            panelSections.Add(new PanelSection("Smart Capture Statuses and Messages", smartCaptureDebugActions));

            foreach (var panelSection in panelSections)
            {
               panel.Children.Add(new TextBlock { Text = panelSection.Title });
               foreach (var debugAction in panelSection.Rows)
               {
                  if (panelSection.RowsClickable)
                  {
                     var button = CreateButtonWithAction(debugAction.Name, debugAction.Action);
                     panel.Children.Add(button);
                  }
                  else
                  {
                     // Non-clickable rows show only the name; their action is never attached to
                     // anything.
                     var textBlock = new TextBlock{Text = debugAction.Name, TextAlignment = TextAlignment.Center};
                     textBlock.Background = Brushes.DarkGray;
                     panel.Children.Add(textBlock);
                  }

               }
            }

            window.Show();
         }
      }

      /// <summary>
      /// Creates a new Button and then sets its Click function to be equal
      /// to our action plus telemetry.
      /// </summary>
      private static Button CreateButtonWithAction(string title, Action action)
      {
         var button = new Button() { Content = title };
         // Analytics is recorded before the action runs, so a click is still counted when the
         // action throws, as the crash actions do.
         button.Click += (s, e) =>
         {
            SfpAnalytics.Instance.UsedDebugTools();
            action();
         };
         return button;
      }

      private static void Crash(bool canReportError)
      {
         // The reporting setting is changed before the throw and stays changed afterwards, since
         // nothing here restores it.
         SfpAnalytics.Instance.ReportingEnabled = canReportError;
         throw new InvalidOperationException();
      }

      /// <summary>
      /// Groups a titled list of rows; its properties are set only by the constructor, and
      /// rowsClickable defaults to true, so only a section that passes false, such as Information,
      /// renders its rows as text.
      /// </summary>
      private sealed class PanelSection
      {
         internal PanelSection(
            string title,
            IEnumerable<NamedAction> rows,
            bool rowsClickable = true
            )
         {
            Title = title;
            Rows = rows;
            RowsClickable = rowsClickable;
         }
         internal string Title { get; private set; }
         internal IEnumerable<NamedAction> Rows { get; private set; }
         internal bool RowsClickable { get; private set; }
      }
   }
}
