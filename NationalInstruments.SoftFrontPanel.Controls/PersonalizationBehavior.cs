using System.Windows;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.Controls
{
    /// <summary>An attached, inherited property that tells every element of a window the theme it is shown in.</summary>
    public static class PersonalizationBehavior
    {
        public static readonly DependencyProperty ThemeProperty = DependencyProperty.RegisterAttached(
            "Theme", typeof(UITheme), typeof(PersonalizationBehavior),
            new FrameworkPropertyMetadata(default(UITheme), FrameworkPropertyMetadataOptions.Inherits));

        public static void SetTheme(DependencyObject element, UITheme value)
        {
            element?.SetValue(ThemeProperty, value);
        }
    }
}
