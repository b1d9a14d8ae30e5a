using System.Windows;

namespace NationalInstruments.SoftFrontPanel.UserInterface.Controls
{
    /// <summary>
    /// Attached behavior that makes an element partly transparent while it is disabled.
    /// </summary>
    public static class TransparentWhenDisabled
    {
        private const double DisabledOpacity = 0.4;

        /// <summary>Identifies the attached IsEnabled property: true turns the behavior on.</summary>
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached(
            "IsEnabled", typeof(bool), typeof(TransparentWhenDisabled), new PropertyMetadata(false, OnIsEnabledChanged));

        public static bool GetIsEnabled(DependencyObject element)
        {
            return (bool)element.GetValue(IsEnabledProperty);
        }

        public static void SetIsEnabled(DependencyObject element, bool value)
        {
            element.SetValue(IsEnabledProperty, value);
        }

        private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as UIElement;
            if (element == null)
            {
                return;
            }

            element.IsEnabledChanged -= OnElementIsEnabledChanged;
            if ((bool)e.NewValue)
            {
                element.IsEnabledChanged += OnElementIsEnabledChanged;
            }
            UpdateOpacity(element);
        }

        private static void OnElementIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateOpacity((UIElement)sender);
        }

        private static void UpdateOpacity(UIElement element)
        {
            element.Opacity = GetIsEnabled(element) && !element.IsEnabled ? DisabledOpacity : 1.0;
        }
    }
}
