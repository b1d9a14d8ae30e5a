/*
 * MsoScales.Seconds turns index i into 1 ns × {1,2,5}[i % 3] × 10^(i / 3) seconds, so the 31
 * values run from 1 ns to 10 s. Timing offers all of them and zooms by moving the index.
 */
namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The horizontal scales in a 1-2-5 sequence; consecutive values are one zoom step apart.</summary>
    public enum TimePerDivision
    {
        Nanoseconds1,
        Nanoseconds2,
        Nanoseconds5,
        Nanoseconds10,
        Nanoseconds20,
        Nanoseconds50,
        Nanoseconds100,
        Nanoseconds200,
        Nanoseconds500,
        Microseconds1,
        Microseconds2,
        Microseconds5,
        Microseconds10,
        Microseconds20,
        Microseconds50,
        Microseconds100,
        Microseconds200,
        Microseconds500,
        Milliseconds1,
        Milliseconds2,
        Milliseconds5,
        Milliseconds10,
        Milliseconds20,
        Milliseconds50,
        Milliseconds100,
        Milliseconds200,
        Milliseconds500,
        Seconds1,
        Seconds2,
        Seconds5,
        Seconds10
    }
}
