using System.Linq;
using NationalInstruments.SoftFrontPanel.Model;
using NationalInstruments.SoftFrontPanel.UserInterface;
using Xunit;

namespace VirtualBench.Tests
{
    public class CursorTests
    {
        /// <summary>
        /// Analog0 is the only enabled terminal and the only one that has a record. Every other
        /// terminal gets null.
        /// </summary>
        private static CursorCollection Cursors(AnalysisRecord record) =>
            new CursorCollection(null, terminal => terminal == CursorTerminalName.Analog0 ? record : null, () => new[] { CursorTerminalName.Analog0 });

        [Fact]
        public void TimeCursorsGiveDeltaTimeAndItsInverse()
        {
            var group = Cursors(AnalysisTests.Sine(1e3, 1)).TimeCursorGroup;
            group.TimeCursor1.UpdateTime(1e-3);
            group.TimeCursor2.UpdateTime(1.25e-3);
            // 1.25 ms - 1 ms = 0.25 ms. Its inverse, 1 / 0.25e-3, is 4000 Hz, which is shown in
            // kHz.
            Assert.Equal(0.25e-3, group.DeltaX.CurrentValue, 12);
            Assert.Equal(4000, group.InverseDeltaX.CurrentValue, 6);
            Assert.Equal(1, group.DeltaY.CurrentValue, 3);
            Assert.Equal(("ms", "\u00b5s", "kHz"), (group.TimeCursor1.Time.FormattedUnits, group.DeltaX.FormattedUnits, group.InverseDeltaX.FormattedUnits));
            // Equal times give a zero delta, and the inverse is then reported as unavailable.
            group.TimeCursor2.UpdateTime(1e-3);
            Assert.False(group.InverseDeltaX.Available);
        }

        [Fact]
        public void FftCursorsReadFrequencies()
        {
            var group = Cursors(AnalysisTests.Sine(1e3, 1)).ManualCursorGroup;
            group.ManualCursor1.UpdateTerminal(CursorTerminalName.MathFft);
            group.ManualCursor2.UpdateTerminal(CursorTerminalName.MathFft);
            group.ManualCursor1.UpdateFrequency(1e6);
            group.ManualCursor2.UpdateFrequency(1.5e6);
            // On the FFT terminal the X axis is frequency. 1.5 MHz - 1 MHz = 500 kHz, and its
            // inverse is 2 µs.
            Assert.Equal(("MHz", "kHz", "\u00b5s"), (group.ManualCursor1.Time.FormattedUnits, group.DeltaX.FormattedUnits, group.InverseDeltaX.FormattedUnits));
        }

        [Fact]
        public void TrackCursorFollowsTheWaveform()
        {
            // Samples 0, 1 and 4 are 1 ms apart, so 1.5 ms falls between 1 and 4 and interpolates
            // to 2.5.
            var cursors = Cursors(new AnalysisRecord(new[] { 0.0, 1, 4 }, 1e-3));
            var cursor = cursors.TrackCursorGroup.ManualCursor1;
            cursor.UpdateTime(1.5e-3);
            Assert.Equal(2.5, cursor.Voltage.CurrentValue, 9);
            // A track cursor's voltage comes from the waveform, so a voltage set by hand is
            // ignored.
            cursor.UpdateVoltage(7);
            Assert.Equal(2.5, cursor.Voltage.CurrentValue, 9);
            // 5 s lies past the last sample at 2 ms, so there is no voltage to read and it is NaN.
            cursor.UpdateTime(5);
            Assert.True(double.IsNaN(cursor.Voltage.CurrentValue));
        }

        [Fact]
        public void ValidateKeepsCursorsOnEnabledTerminals()
        {
            var cursors = Cursors(AnalysisTests.Sine(1e3, 1));
            var cursor = cursors.VoltageCursorGroup.VoltageCursor1;
            // Reference2 is not enabled, so validation moves the cursor back to Analog0.
            cursor.UpdateTerminal(CursorTerminalName.Reference2);
            cursors.ValidateCursorTerminals();
            Assert.Equal(CursorTerminalName.Analog0, cursor.Terminal.CurrentValue);
            Assert.Equal(new[] { CursorTerminalName.Analog0 }, cursor.EnabledTerminals.CurrentValue);
            cursors.VoltageCursorGroup.VoltageCursor2.UpdateVoltage(0.5);
            cursor.UpdateVoltage(-0.25);
            // 0.5 - (-0.25) = 0.75.
            Assert.Equal(0.75, cursors.VoltageCursorGroup.DeltaY.CurrentValue, 9);
        }

        [Fact]
        public void PanningPrefersTheCentreOfACursorThenTheNearestLine()
        {
            // Every candidate sits at offset (3, 4), so its distance is 5.
            CursorPanInformation Pan(bool horizontal, bool vertical, bool visible = true, MonitorMode mode = MonitorMode.Monitor) =>
                CursorUtility.CreatePanInformation(visible, horizontal, vertical, 3, 4, mode);
            var candidates = new[] { Pan(true, false), Pan(false, true), Pan(false, false) }.ToList();
            // None of the three is on both lines, and the horizontal-only candidate at index 0 is
            // picked.
            Assert.Equal(0, CursorUtility.GetPannedCursorInformationIndex(candidates));
            candidates.AddRange(new[] { Pan(true, true, visible: false), Pan(true, true, mode: MonitorMode.Calibrate), Pan(true, true) });
            // The hidden candidate and the calibrate-mode candidate are skipped. Index 5 is on
            // both lines and pans from its centre.
            Assert.Equal(5, CursorUtility.GetPannedCursorInformationIndex(candidates));
            Assert.Equal((CursorPanType.Center, 5.0), (candidates[5].PanType, candidates[5].Distance));
            // Indices 2 to 4 are on no line, hidden, or in calibrate mode, so nothing can be
            // panned and the result is -1.
            Assert.Equal(-1, CursorUtility.GetPannedCursorInformationIndex(candidates.GetRange(2, 3)));
        }
    }
}
