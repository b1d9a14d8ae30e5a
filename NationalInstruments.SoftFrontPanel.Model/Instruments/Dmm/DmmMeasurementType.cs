/*
 * The DMM's measurement types; their order matches the device's DmmFunction values.
 */
namespace NationalInstruments.SoftFrontPanel.Model
{
    public enum DmmMeasurementType
    {
        DCVoltage,
        ACVoltage,
        DCCurrent,
        ACCurrent,
        Resistance,
        Diode,
        Continuity
    }
}
