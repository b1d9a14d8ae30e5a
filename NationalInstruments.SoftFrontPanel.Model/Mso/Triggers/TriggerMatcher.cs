using System;
using System.Collections.Generic;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>Finds where trigger conditions occur in acquired samples; each search returns the sample index or -1.</summary>
    internal static class TriggerMatcher
    {
        /// <summary>
        /// An edge crosses the level after the signal has been beyond the hysteresis on the other side
        /// (below level - hysteresis for a rising edge), so noise around the level does not trigger.
        /// </summary>
        public static int FindEdge(IReadOnlyList<double> samples, double level, double hysteresis, TriggerEdge edge)
        {
            double sign = edge == TriggerEdge.Rising ? 1 : -1;
            bool armed = false;
            for (int i = 0; i < samples.Count; i++)
            {
                double value = sign * (samples[i] - level);
                if (value <= -hysteresis)
                {
                    armed = true;
                }
                else if (armed && value >= 0)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>Finds the end of the first complete pulse whose width (in seconds) meets the comparison.</summary>
        public static int FindPulseWidth(IReadOnlyList<double> samples, double level, PulseWidthPolarity polarity,
            PulseWidthComparisonMode mode, double limitOne, double limitTwo, double samplePeriod)
        {
            int start = -1;
            for (int i = 1; i < samples.Count; i++)
            {
                bool inside = (samples[i] > level) == (polarity == PulseWidthPolarity.Positive);
                bool wasInside = (samples[i - 1] > level) == (polarity == PulseWidthPolarity.Positive);
                if (inside && !wasInside)
                {
                    start = i;
                }
                else if (!inside && wasInside && start >= 0 && Compare((i - start) * samplePeriod, mode, limitOne, limitTwo))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>Finds the first sample where every line meets its state; edges compare with the sample before.</summary>
        public static int FindPattern(ulong[] samples, IReadOnlyList<(int Line, DigitalPatternState State)> pattern)
        {
            if (pattern.Count == 0)
            {
                return -1;
            }
            for (int i = 1; i < samples.Length; i++)
            {
                bool match = true;
                foreach (var (line, state) in pattern)
                {
                    bool now = ((samples[i] >> line) & 1) != 0;
                    bool before = ((samples[i - 1] >> line) & 1) != 0;
                    match &= state switch
                    {
                        DigitalPatternState.ConstantZero => !now,
                        DigitalPatternState.ConstantOne => now,
                        DigitalPatternState.Rising => now && !before,
                        DigitalPatternState.Falling => !now && before,
                        DigitalPatternState.EitherEdge => now != before,
                        _ => true
                    };
                }
                if (match)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>Finds the first pulse one sample wide on any line of <paramref name="lineMask"/>.</summary>
        public static int FindGlitch(ulong[] samples, ulong lineMask)
        {
            for (int i = 1; i + 1 < samples.Length; i++)
            {
                if (((samples[i] ^ samples[i - 1]) & (samples[i] ^ samples[i + 1]) & lineMask) != 0)
                {
                    return i;
                }
            }
            return -1;
        }

        private static bool Compare(double width, PulseWidthComparisonMode mode, double limitOne, double limitTwo) => mode switch
        {
            PulseWidthComparisonMode.LessThan => width < limitOne,
            PulseWidthComparisonMode.GreaterThan => width > limitOne,
            PulseWidthComparisonMode.InsideRange => width > limitOne && width < limitTwo,
            _ => width < limitOne || width > limitTwo
        };
    }
}
