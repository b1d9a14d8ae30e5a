/*
 * Main window states, saved with the window bounds.
 */
namespace NationalInstruments.SoftFrontPanel.Model
{
    public enum WindowState
    {
        Normal,
        Minimized,
        Maximized
    }
}
