/*
 * Names sixteen vertical scales, from 1 mV to 100 V per division, with implicit values 0 to 15 in
 * rising order of scale.
 */
namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The vertical scales in a 1-2-5 sequence; see <see cref="MsoScales.Volts"/>.</summary>
    public enum VoltsPerDivision
    {
        Millivolts1,
        Millivolts2,
        Millivolts5,
        Millivolts10,
        Millivolts20,
        Millivolts50,
        Millivolts100,
        Millivolts200,
        Millivolts500,
        Volts1,
        Volts2,
        Volts5,
        Volts10,
        Volts20,
        Volts50,
        Volts100
    }
}
