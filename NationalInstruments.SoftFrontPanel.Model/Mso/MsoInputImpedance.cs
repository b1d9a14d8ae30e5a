/*
 * Input impedances an analog input offers; one megaohm is the only one.
 */
namespace NationalInstruments.SoftFrontPanel.Model
{
    public enum MsoInputImpedance
    {
        OneMegaohm
    }
}
