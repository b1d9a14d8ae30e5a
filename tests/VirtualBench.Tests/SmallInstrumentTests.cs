/*
 * Exercises the simulated VirtualBench instruments (power supply, DMM, function generator, GPIO
 * and loopback), all built on one shared device, so a setting on one instrument shows up in
 * readings taken through another. Helpers set the supply or generator and take a DMM reading, each
 * inside UpdateHardwareWithAction, and the tests then assert on attribute values and on
 * device.FGenOutputVoltage at chosen times. The test class is also the DMM's attribute observer,
 * collecting reported attributes in told.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;
using NationalInstruments.SoftFrontPanel.UserInterface;
using NationalInstruments.VirtualBench;
using Xunit;

namespace VirtualBench.Tests
{
    public class SmallInstrumentTests : IInstrumentAttributeObserver
    {
        /// <summary>
        /// Gathers every attribute passed to OnChangeAttributes once the test sets
        /// dmm.AttributeObserver to this class, so tests can check which attributes were reported
        /// as changed.
        /// </summary>
        private readonly List<IAttribute> told = new List<IAttribute>();
        private readonly VirtualBenchDevice device = new VirtualBenchDevice("VB8012-Demo", "DEMO8012", "VB-8012", true);
        private readonly VpsInstrument vps;
        private readonly DmmInstrument dmm;
        private readonly FGenInstrument fgen;

        public SmallInstrumentTests()
        {
            vps = new VpsInstrument(device);
            dmm = new DmmInstrument(device);
            fgen = new FGenInstrument(device);
        }

        private IDmmChannel Dmm => dmm.Channels[0];

        void IInstrumentAttributeObserver.OnChangeAttributes(IInstrument instrument, ReadOnlyCollection<IAttribute> attributes) => told.AddRange(attributes);

        private IFGenChannel FGen => fgen.Channels[0];

        private void SetSupply(int channel, double volts, double amperes, bool enabled = true) => vps.UpdateHardwareWithAction(() =>
        {
            vps.Channels[channel].VoltageSetpoint.CurrentValue = volts;
            vps.Channels[channel].AmperageSetpoint.CurrentValue = amperes;
            vps.Channels[channel].Enabled.CurrentValue = enabled;
        }, false);

        /// <summary>
        /// Switching the measurement type is expected to leave the channel waiting; dmm.Measure
        /// then clears the flag and fills MeasurementValue, so both asserts guard the
        /// change-then-measure order.
        /// </summary>
        private double Measure(DmmMeasurementType type)
        {
            dmm.UpdateHardwareWithAction(() => Dmm.MeasurementType.CurrentValue = type, false);
            Assert.True(Dmm.WaitingForNewMeasurement.CurrentValue);
            dmm.Measure();
            Assert.False(Dmm.WaitingForNewMeasurement.CurrentValue);
            return Dmm.MeasurementValue.CurrentValue;
        }

        /// <summary>
        /// Fixes the frequency at 1000 Hz, so every generator waveform here has a 1 ms period,
        /// which the time points in the generator tests depend on.
        /// </summary>
        private void SetFGen(FGenWaveformType type, double amplitude, double offset, bool enabled = true) => fgen.UpdateHardwareWithAction(() =>
        {
            FGen.WaveformType.CurrentValue = type;
            FGen.Frequency.CurrentValue = 1000;
            FGen.DCOffset.CurrentValue = offset;
            FGen.Amplitude.CurrentValue = amplitude;
            FGen.Enabled.CurrentValue = enabled;
        }, false);

        [Fact]
        public void DmmMeasuresWhatItsInputsAreWiredToWithAutoRangeAndOverRange()
        {
            // The 5 V reading with 0.5 A readback in the export test and the 10 Ω resistance
            // reading below agree with Ohm's law: 5 V / 10 Ω = 0.5 A.
            SetSupply(0, 5, 1);
            Assert.Equal(5, Measure(DmmMeasurementType.DCVoltage), 9);
            Assert.Equal("V", Dmm.MeasurementValue.FormattedUnits);
            Assert.Equal(DmmRange.Range10V, Dmm.ActualDCVoltageRange.CurrentValue);
            Assert.Equal(PinoutType.DmmDcVoltage, Dmm.ConnectionDiagram.CurrentValue);
            // Forcing the 1 V range while 5 V is applied disables auto-ranging, so the reading is
            // NaN (over-range) and the actual range stays at the requested 1 V.
            dmm.UpdateHardwareWithAction(() => Dmm.UpdateRequestedDCVoltageRange(DmmRange.Range1V), false);
            dmm.Measure();
            Assert.True(double.IsNaN(Dmm.MeasurementValue.CurrentValue));
            Assert.Equal(DmmRange.Range1V, Dmm.ActualDCVoltageRange.CurrentValue);

            Assert.Equal(0.5, Measure(DmmMeasurementType.DCCurrent), 9);
            Assert.Equal("mA", Dmm.MeasurementValue.FormattedUnits);
            Assert.Equal(DmmRange.Range1A, Dmm.ActualDCCurrentRange.CurrentValue);
            // After switching to current mode the voltage range request is reported unavailable
            // and the current range request available.
            Assert.False(Dmm.RequestedDCVoltageRange.Available);
            Assert.True(Dmm.RequestedDCCurrentRange.Available);

            Assert.Equal(10, Measure(DmmMeasurementType.Resistance), 9);
            Assert.Equal(DmmRange.Range100Ohm, Dmm.ActualResistanceRange.CurrentValue);
            // Continuity stays false after a resistance reading and only becomes true after a
            // continuity measurement is taken.
            Assert.False(Dmm.ConnectionIsContinuous.CurrentValue);
            Measure(DmmMeasurementType.Continuity);
            Assert.True(Dmm.ConnectionIsContinuous.CurrentValue);
            Assert.InRange(Measure(DmmMeasurementType.Diode), 0.5, 0.7);

            SetFGen(FGenWaveformType.Sine, 2, 3);
            // Amplitude acts as peak-to-peak here: 2 V gives a 1 V peak, and its RMS is 1/√2 ≈
            // 0.707 V, with the 3 V DC offset left out of the AC reading.
            Assert.Equal(1 / Math.Sqrt(2), Measure(DmmMeasurementType.ACVoltage), 6);
            Assert.Equal(DmmRange.Range1V, Dmm.ActualACVoltageRange.CurrentValue);
            // The expected AC current is the AC voltage reading divided by 1000.
            Assert.Equal(1e-3 / Math.Sqrt(2), Measure(DmmMeasurementType.ACCurrent), 9);
            Assert.Equal(DmmRange.Range10mA, Dmm.ActualACCurrentRange.CurrentValue);
        }

        [Fact]
        public void DmmNullOffsetShowsTheReadingLessTheStoredReference()
        {
            void NullOffset() => dmm.UpdateHardwareWithAction(() => Dmm.UpdateNullOffset(AttributeUtility.NewNullOffsetFromBooleanValue(true)), false);
            dmm.AttributeObserver = this;
            // With no reading taken yet, enabling the null offset leaves it Off, yet the observer
            // is still told about the NullOffset attribute.
            NullOffset();
            Assert.Equal(DmmNullOffset.Off, Dmm.NullOffset.CurrentValue);
            Assert.Contains(Dmm.NullOffset, told);
            SetSupply(0, 2, 1);
            Measure(DmmMeasurementType.DCVoltage);
            // Enabling after a 2 V reading stores 2 V as the reference, so a later 2.5 V input
            // reads 2.5 − 2 = 0.5.
            NullOffset();
            Assert.Equal(DmmNullOffset.On, Dmm.NullOffset.CurrentValue);
            Assert.Equal(2, Dmm.NullReferenceValue.CurrentValue, 9);
            SetSupply(0, 2.5, 1);
            dmm.Measure();
            Assert.Equal(0.5, Dmm.MeasurementValue.CurrentValue, 9);
            // Changing the measurement type switches the null offset back off and makes the stored
            // reference unavailable.
            Measure(DmmMeasurementType.DCCurrent);
            Assert.Equal(DmmNullOffset.Off, Dmm.NullOffset.CurrentValue);
            Assert.False(Dmm.NullReferenceValue.Available);
        }

        [Fact]
        public void ExportWritesTheDmmReadingAndTheSupplyReadbacks()
        {
            SetSupply(0, 5, 1);
            Measure(DmmMeasurementType.DCVoltage);
            var writer = new StringWriter();
            // Both instruments write to one writer; each line reads instrument name, dotted
            // attribute path, then value.
            dmm.WriteData(writer);
            vps.WriteData(writer);
            string[] lines = writer.ToString().Split(Environment.NewLine);
            Assert.Contains("Dmm,Dmm.Reading,5", lines);
            Assert.Contains("Vps,Vps.+6V.VoltageReadback,5", lines);
            Assert.Contains("Vps,Vps.+6V.CurrentReadback,0.5", lines);
        }

        [Fact]
        public void PowerSupplySwitchesToConstantCurrentAndTracks()
        {
            var output = vps.Channels[0];
            // While disabled, the voltage readback is 0 and the mode is DisabledNoCompliance, even
            // though the setpoints are already 5 V and 1 A.
            SetSupply(0, 5, 1, enabled: false);
            Assert.Equal(0, output.VoltageReadbackValue.CurrentValue);
            Assert.Equal(VpsOperatingMode.DisabledNoCompliance, output.OperatingMode.CurrentValue);
            vps.UpdateHardwareWithAction(vps.EnableAllChannels, false);
            Assert.Equal(5, output.VoltageReadbackValue.CurrentValue, 9);
            Assert.Equal(0.5, output.AmperageReadbackValue.CurrentValue, 9);
            Assert.Equal(VpsOperatingMode.ConstantVoltage, output.OperatingMode.CurrentValue);
            // Lowering the current limit to 0.2 A below the 0.5 A the load draws puts the output
            // into constant-current compliance: 0.2 A × 10 Ω = 2 V readback.
            SetSupply(0, 5, 0.2);
            Assert.Equal(VpsComplianceMode.ConstantCurrent, VpsInstrumentController.GetComplianceModeForOperatingMode(output.OperatingMode.CurrentValue));
            Assert.Equal(2, output.VoltageReadbackValue.CurrentValue, 9);
            Assert.Equal(0.2, output.AmperageReadbackValue.CurrentValue, 9);

            // Exactly one channel has a slave; Single throws if there are none or several.
            var master = vps.Channels.Single(c => c.SlaveChannel != null);
            // With tracking on, a +12 V setpoint on the master is mirrored as −12 V on the slave,
            // and the slave's setpoint can no longer be set directly.
            vps.UpdateHardwareWithAction(() => { master.Tracking.CurrentValue = true; master.VoltageSetpoint.CurrentValue = 12; }, false);
            Assert.Equal(-12, master.SlaveChannel.VoltageSetpoint.CurrentValue);
            Assert.Equal(-12, master.SlaveChannel.VoltageReadbackValue.CurrentValue, 9);
            // −12 V with 0.12 A readback means 100 Ω on the slave output.
            Assert.Equal(0.12, master.SlaveChannel.AmperageReadbackValue.CurrentValue, 9);
            Assert.False(AttributeUtility.IsAttributeControllable(master.SlaveChannel.VoltageSetpoint));
            vps.UpdateHardwareWithAction(vps.DisableAllChannels, false);
            Assert.All(vps.Channels, c => Assert.Equal(0, c.VoltageReadbackValue.CurrentValue));
        }

        [Fact]
        public void FGenOutputsTheWaveformAtTheSetAmplitudeAndOffset()
        {
            // With amplitude 4 and offset 1 the square wave swings between 1 + 2 = 3 V and 1 − 2 =
            // −1 V, and a disabled output gives 0 V.
            SetFGen(FGenWaveformType.Square, 4, 1, enabled: false);
            Assert.Equal(0, device.FGenOutputVoltage(1e-4));
            fgen.UpdateHardwareWithAction(() => { FGen.Enabled.CurrentValue = true; FGen.DutyCycle.CurrentValue = 25; }, false);
            // At 25 % duty cycle and a 1 ms period the output is high for the first 0.25 ms: 0.1
            // ms is high, 0.5 ms is low, and 1.1 ms is 0.1 ms into the next period, so high again.
            Assert.Equal(3, device.FGenOutputVoltage(1e-4), 9);
            Assert.Equal(-1, device.FGenOutputVoltage(5e-4), 9);
            Assert.Equal(3, device.FGenOutputVoltage(1.1e-3), 9);
            // Symmetry is reported unavailable while the waveform is square.
            Assert.False(FGen.Symmetry.Available);
            SetFGen(FGenWaveformType.Triangle, 4, 0);
            // With offset 0 the triangle is at 0 V a quarter period in and at its +2 V peak half a
            // period in.
            Assert.Equal(0, device.FGenOutputVoltage(2.5e-4), 9);
            Assert.Equal(2, device.FGenOutputVoltage(5e-4), 9);
            SetFGen(FGenWaveformType.DCVoltage, 4, -3);
            Assert.Equal(-3, device.FGenOutputVoltage(1.23e-4), 9);
            // A DC waveform outputs just the offset, so amplitude is reported unavailable.
            Assert.False(FGen.Amplitude.Available);
            SetFGen(FGenWaveformType.Sine, 10, 10);
            // The requested amplitude of 10 is coerced down to 4, so the sine peak at a quarter
            // period is 10 + 4/2 = 12 V.
            Assert.Equal(4, FGen.Amplitude.CurrentValue, 9);
            Assert.Equal(12, device.FGenOutputVoltage(2.5e-4), 9);
        }

        [Fact]
        public void FGenLoadsArbitraryWaveformFilesAndRefusesUnreadableOnes()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            string Write(string name, string text) { var path = Path.Combine(folder, name); File.WriteAllText(path, text); return path; }
            var arbitrary = FGen.ArbitraryWaveform;

            // The CSV header is skipped; four samples 1 ms apart give a 1000 S/s rate, with source
            // extremes of −1 and 2.
            fgen.UpdateHardwareWithAction(() => fgen.LoadArbitraryWaveform(0, Write("ramp.csv", "Time (s),CH 1 (V)\n0,-1\n0.001,0\n0.002,1\n0.003,2\n")), false);
            Assert.True(arbitrary.Data.Available);
            Assert.Equal(4, arbitrary.WaveformSize.CurrentValue);
            Assert.Equal(1000, arbitrary.SampleRate.CurrentValue, 6);
            Assert.Equal(-1, arbitrary.WaveformSourceMinimum.CurrentValue);
            Assert.Equal(2, arbitrary.WaveformSourceMaximum.CurrentValue);
            fgen.UpdateHardwareWithAction(() =>
            {
                FGen.WaveformType.CurrentValue = FGenWaveformType.ArbitraryWaveform;
                FGen.Enabled.CurrentValue = true;
                // Mapping the source range [−1, 2] onto [−4, 8] scales by 12 / 3 = 4, so output =
                // −4 + (v + 1) × 4.
                arbitrary.UpdateOutputRange(-4, 8);
            }, false);
            Assert.Equal(4, arbitrary.Gain.CurrentValue, 9);
            Assert.Equal(8, arbitrary.WaveformOutputMaximum.CurrentValue, 9);
            // At 1.5 ms the sample is 0, giving −4 + 1 × 4 = 0; at 7.5 ms, 3.5 ms into the second
            // 4 ms repeat, the sample is 2, giving 8.
            Assert.Equal(0, device.FGenOutputVoltage(0.0015), 9);
            Assert.Equal(8, device.FGenOutputVoltage(0.0035 + 0.004), 9);

            // Whitespace and newlines both separate values in a text file, so this file holds
            // three samples.
            var text = Write("steps.txt", "0.5 0.25\n-0.5");
            fgen.UpdateHardwareWithAction(() => fgen.LoadArbitraryWaveform(0, text), false);
            Assert.Equal(new[] { "ramp.csv", "steps.txt" }, arbitrary.AvailableWaveforms.CurrentValue);
            Assert.Equal(3, arbitrary.WaveformSize.CurrentValue);
            var binary = Path.Combine(folder, "codes.bin");
            File.WriteAllBytes(binary, new byte[] { 0xFF, 0x7F, 0x01, 0x80 });
            fgen.UpdateHardwareWithAction(() => fgen.LoadArbitraryWaveform(0, binary), false);
            Assert.Equal(1, arbitrary.WaveformSourceMaximum.CurrentValue, 9);
            Assert.Equal(-1, arbitrary.WaveformSourceMinimum.CurrentValue, 9);

            // A non-numeric token, a header-only CSV and a path that does not exist are each
            // rejected with a notification whose description starts with the path, and the
            // waveform already in use stays selected.
            foreach (var bad in new[] { Write("bad.txt", "1 2 three"), Write("empty.csv", "Time,Value\n"), Path.Combine(folder, "missing.txt") })
            {
                fgen.UpdateHardwareWithAction(() => fgen.LoadArbitraryWaveform(0, bad), false);
                Assert.Contains(NotificationCollection.Instance.All, notification => notification.Description.StartsWith(bad));
                Assert.Equal("codes.bin", arbitrary.WaveformFileName.CurrentValue);
            }
            // Rewriting the file changes nothing until it is reselected at index 1 and
            // ReloadWaveform reads it from disk again; the flag then drops back to false.
            File.WriteAllText(text, "7");
            fgen.UpdateHardwareWithAction(() => arbitrary.UpdateOutputWaveform(1), false);
            fgen.UpdateHardwareWithAction(() => arbitrary.ReloadWaveform.CurrentValue = true, false);
            Assert.Equal(7, arbitrary.WaveformSourceMaximum.CurrentValue);
            Assert.False(arbitrary.ReloadWaveform.CurrentValue);

            var other = Directory.CreateTempSubdirectory().FullName + "/other.txt";
            File.WriteAllText(other, "3");
            fgen.UpdateHardwareWithAction(() => { fgen.LoadArbitraryWaveform(0, other); fgen.LoadArbitraryWaveform(0, Write("last.txt", "5")); }, false);
            // The asserted list order differs from load order, with last.txt before other.txt, so
            // index 3 selects last.txt.
            Assert.Equal(new[] { "ramp.csv", "steps.txt", "codes.bin", "last.txt", "other.txt" }, arbitrary.AvailableWaveforms.CurrentValue);
            fgen.UpdateHardwareWithAction(() => arbitrary.UpdateOutputWaveform(3), false);
            Assert.Equal("last.txt", arbitrary.WaveformFileName.CurrentValue);

            // Rows made only of separators are skipped, leaving two samples.
            fgen.UpdateHardwareWithAction(() => fgen.LoadArbitraryWaveform(0, Write("blank rows.csv", "Value\n1\n,,\n2\n")), false);
            Assert.Equal(2, arbitrary.WaveformSize.CurrentValue);
        }

        [Fact]
        public void GpioInputsReadTheLineWiredToThemAndLoopbackEchoes()
        {
            var gpio = new GpioInstrument(device);
            var lines = gpio.Channels[0].Lines;
            gpio.UpdateHardwareWithAction(() => { lines[0].Direction.CurrentValue = GpioLineDirection.Output; lines[0].State.CurrentValue = true; }, false);
            Assert.True(lines[1].State.CurrentValue);
            Assert.True(device.GpioLineLevel(1));
            Assert.False(lines[3].State.CurrentValue);
            gpio.UpdateHardwareWithAction(() => lines[0].State.CurrentValue = false, false);
            Assert.False(lines[1].State.CurrentValue);

            var loopback = new LoopbackInstrument(device);
            loopback.UpdateHardwareWithAction(() => loopback.Channels[0].Data.CurrentValue = 4.25, false);
            Assert.Equal(4.25, device.ReadLoopback());
            var other = new LoopbackInstrument(device);
            // A second loopback instrument picks up the value the first one wrote once it starts,
            // because the value is held on the shared device.
            other.OnDeviceStart();
            Assert.Equal(4.25, other.Channels[0].Data.CurrentValue);
        }
    }
}
