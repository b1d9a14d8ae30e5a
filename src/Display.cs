/*
 * Reads the horizontal or vertical DPI scale that WPF reports for a new, unattached DrawingVisual;
 * 1.0 is 96 DPI and 1.5 is 144 DPI.
 */
using System.Windows.Media;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>Scale of the screen: device pixels per 1/96 inch.</summary>
    internal static class Display
    {
        public static double GetXDpiFactor()
        {
            return VisualTreeHelper.GetDpi(new DrawingVisual()).DpiScaleX;
        }

        public static double GetYDpiFactor()
        {
            return VisualTreeHelper.GetDpi(new DrawingVisual()).DpiScaleY;
        }
    }
}
