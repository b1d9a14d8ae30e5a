/*
 * Color themes of the interface, persisted by enum name.
 */
namespace NationalInstruments.SoftFrontPanel.Model
{
    public enum UITheme
    {
        Dark,
        Light
    }
}
