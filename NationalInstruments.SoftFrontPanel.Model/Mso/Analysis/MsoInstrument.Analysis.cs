/*
 * Builds and runs the MSO's analysis layer on top of the acquired analog channels.
 * InitializeAnalysis creates measurements for each analog input, one math, FFT and XY channel, and
 * four reference channels, registers their settings, and wires the cursors to two lookups.
 * ApplyAnalysisSettings recomputes the analysis channels and then checks the cursor terminals.
 * After each acquisition, OnAnalysisAcquired first updates the measurements, then recomputes the
 * channels, and then refreshes the cursors. The fields stay null until InitializeAnalysis has run,
 * so the other members need it to run first.
 */
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The math, FFT, reference and XY channels, the measurements and the cursors of the MSO.</summary>
    internal sealed partial class MsoInstrument
    {
        /// <summary>
        /// Four reference channels, named "Reference 1" to "Reference 4"; the cursor lookups map
        /// them to Reference0 to Reference3 by their index.
        /// </summary>
        private const int ReferenceChannelCount = 4;

        private IReadOnlyList<AnalysisInput> analysisInputs;
        private Dictionary<AnalogChannelName, AnalogMeasurements> analogMeasurements;
        private List<AnalysisChannel> analysisChannels;
        private CursorCollection cursors;

        public ICursorCollection CursorCollection => cursors;

        internal IReadOnlyList<IMsoAnalogMathChannel> AnalogMathChannels { get; private set; }

        internal IReadOnlyList<IMsoAnalogFftChannel> AnalogFftChannels { get; private set; }

        internal IReadOnlyList<IMsoAnalogReferenceChannel> AnalogReferenceChannels { get; private set; }

        internal IReadOnlyList<IMsoXYChannel> XYChannels { get; private set; }

        /// <summary>Gets the measurements of an analog channel (what its <see cref="IMsoAnalogChannel.Measurements"/> returns).</summary>
        internal AnalogMeasurements MeasurementsOf(AnalogChannelName channel) => analogMeasurements[channel];

        /// <summary>The analog channels in order, each with its last acquired record (written with the acquisition).</summary>
        private partial IReadOnlyList<AnalysisInput> AnalysisInputs();

        partial void InitializeAnalysis()
        {
            analysisInputs = AnalysisInputs();
            // Only analog inputs get an entry, so MeasurementsOf throws KeyNotFoundException for
            // any other channel name.
            analogMeasurements = analysisInputs.ToDictionary(input => input.Name, _ => new AnalogMeasurements(OnAttributeChanged));
            var math = new MsoAnalogMathChannel(OnAttributeChanged, "Math", analysisInputs);
            var fft = new MsoAnalogFftChannel(OnAttributeChanged, "FFT", analysisInputs);
            var xy = new MsoXYChannel(OnAttributeChanged, "XY", analysisInputs);
            // Reference channels can store from any analog input and also from the math channel,
            // which is appended as an extra source.
            var referenceSources = analysisInputs
                .Append(new AnalysisInput(math.AnalogChannelName, "Math", math, () => math.Enabled.CurrentValue, () => math.Record)).ToList();
            var references = Enumerable.Range(1, ReferenceChannelCount)
                .Select(number => new MsoAnalogReferenceChannel(OnAttributeChanged, "Reference " + number, referenceSources)).ToList();
            AnalogMathChannels = new[] { math };
            AnalogFftChannels = new[] { fft };
            XYChannels = new[] { xy };
            AnalogReferenceChannels = references;
            // Math comes first in this list, so in each pass it is computed before the FFT, XY and
            // reference channels.
            analysisChannels = new List<AnalysisChannel> { math, fft, xy };
            analysisChannels.AddRange(references);

            Setting("Math.Enabled", math.Enabled);
            Setting("Math.Operation", math.MathOperation);
            Setting("Math.Source1", math.FirstSource.Terminal);
            Setting("Math.Source2", math.SecondSource.Terminal);
            Setting("Fft.Enabled", fft.Enabled);
            Setting("Fft.Source", fft.Source.Terminal);
            Setting("Fft.Window", fft.WindowType);
            Setting("Fft.CenterFrequency", fft.CenterFrequency);
            Setting("Fft.FrequencyPerDivision", fft.FrequencyPerDivision);
            Setting("XY.Enabled", xy.Enabled);
            Setting("XY.X", xy.XSource.Terminal);
            Setting("XY.Y", xy.YSource.Terminal);

            // The cursors get the two lookups as delegates, so each use sees the current records
            // and enable states rather than a copy made here.
            cursors = new CursorCollection(OnAttributeChanged, RecordOf, EnabledTerminals);
            Setting("Cursors.Enabled", cursors.Enabled);
            Setting("Cursors.Type", cursors.ActiveCursorType);
        }

        partial void ApplyAnalysisSettings()
        {
            ComputeAnalysis();
            cursors.ValidateCursorTerminals();
        }

        partial void OnAnalysisAcquired()
        {
            foreach (var input in analysisInputs)
            {
                // A disabled channel is given null, which makes all of its measurements
                // unavailable instead of keeping stale values.
                analogMeasurements[input.Name].Update(input.IsEnabled() ? input.Record() : null);
            }
            ComputeAnalysis();
            cursors.Refresh();
        }

        private void ComputeAnalysis() => analysisChannels.ForEach(channel => channel.Compute());

        private AnalysisRecord RecordOf(CursorTerminalName terminal)
        {
            int index = terminal - CursorTerminalName.Analog0;
            // Analog0 to Analog3 map to the input at the same offset, so Analog2 reads
            // analysisInputs[2]. Both checks must pass: the index must exist in the inputs and the
            // terminal must lie within the analog range.
            if (index >= 0 && index < analysisInputs.Count && terminal <= CursorTerminalName.Analog3)
            {
                return analysisInputs[index].Record();
            }
            index = terminal - CursorTerminalName.Reference0;
            if (index >= 0 && index < AnalogReferenceChannels.Count && terminal <= CursorTerminalName.Reference3)
            {
                return ((AnalysisChannel)AnalogReferenceChannels[index]).Record;
            }
            // The XY channel hands the cursors its CursorRecord rather than Record. Digital
            // terminals and any other terminal fall through to null.
            return terminal switch
            {
                CursorTerminalName.AnalogMath => ((AnalysisChannel)AnalogMathChannels[0]).Record,
                CursorTerminalName.MathFft => ((AnalysisChannel)AnalogFftChannels[0]).Record,
                CursorTerminalName.XYChannel1 => ((MsoXYChannel)XYChannels[0]).CursorRecord,
                _ => null
            };
        }

        /// <summary>
        /// Yields the terminals in a fixed order: analog inputs, references, math, FFT, XY, then
        /// digital lines. It is evaluated lazily, so each enumeration reflects the enable states at
        /// that moment.
        /// </summary>
        private IEnumerable<CursorTerminalName> EnabledTerminals()
        {
            for (int index = 0; index < analysisInputs.Count; index++)
            {
                if (analysisInputs[index].IsEnabled())
                {
                    yield return CursorTerminalName.Analog0 + index;
                }
            }
            for (int index = 0; index < AnalogReferenceChannels.Count; index++)
            {
                if (((AnalysisChannel)AnalogReferenceChannels[index]).Enabled.CurrentValue)
                {
                    yield return CursorTerminalName.Reference0 + index;
                }
            }
            if (((AnalysisChannel)AnalogMathChannels[0]).Enabled.CurrentValue)
            {
                yield return CursorTerminalName.AnalogMath;
            }
            if (((AnalysisChannel)AnalogFftChannels[0]).Enabled.CurrentValue)
            {
                yield return CursorTerminalName.MathFft;
            }
            if (((AnalysisChannel)XYChannels[0]).Enabled.CurrentValue)
            {
                yield return CursorTerminalName.XYChannel1;
            }
            if (LogicAnalyzer.Enabled.CurrentValue)
            {
                // Written as Model.CursorCollection because the property of the same name hides
                // the type here. The software bus terminal is left out while the logic analyzer
                // has no software buses.
                foreach (var terminal in Model.CursorCollection.Digital.Where(terminal => terminal != CursorTerminalName.SoftwareBus || LogicAnalyzer.SoftwareBuses.Count > 0))
                {
                    yield return terminal;
                }
            }
        }
    }
}
