using System.Windows;
using System.Windows.Controls;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>An entry the controllers add to the instruments' settings menus; styled as a menu item.</summary>
    internal sealed class CustomMenuItem : MenuItem
    {
        static CustomMenuItem()
        {
            // Reuses MenuItem's style key so the derived type picks up the MenuItem theme style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomMenuItem), new FrameworkPropertyMetadata(typeof(MenuItem)));
        }
    }
}
