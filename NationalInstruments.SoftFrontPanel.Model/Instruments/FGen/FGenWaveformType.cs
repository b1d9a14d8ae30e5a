/*
 * Names the generator's waveforms; Sinusoid is the same value as Sine.
 */
namespace NationalInstruments.SoftFrontPanel.Model
{
    public enum FGenWaveformType
    {
        Sine,
        Sinusoid = Sine,
        Square,
        Triangle,
        DCVoltage,
        ArbitraryWaveform
    }
}
