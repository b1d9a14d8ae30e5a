// Stand-in for NI Measurement Studio's phosphor (persistence) settings of plot brushes.
using System.Windows;

namespace NationalInstruments.Controls.Rendering
{
    /// <summary>How drawn plots fade.</summary>
    public enum PhosphorMode
    {
        /// <summary>They do not persist.</summary>
        None,

        /// <summary>They persist and fade.</summary>
        Persistence,

        /// <summary>They persist without fading.</summary>
        Frozen
    }

    /// <summary>How fast a persisted plot fades.</summary>
    public class ColorRamp
    {
        /// <summary>Fade time in milliseconds.</summary>
        public int Duration { get; set; }
    }

    /// <summary>The attached properties behind <see cref="Phosphor"/>.</summary>
    internal static class PhosphorProperties
    {
        internal static readonly DependencyProperty ModeProperty = DependencyProperty.RegisterAttached(
            "Mode", typeof(PhosphorMode), typeof(PhosphorProperties));

        internal static readonly DependencyProperty ColorRampProperty = DependencyProperty.RegisterAttached(
            "ColorRamp", typeof(ColorRamp), typeof(PhosphorProperties));

        internal static readonly DependencyProperty ZIndexProperty = DependencyProperty.RegisterAttached(
            "ZIndex", typeof(byte), typeof(PhosphorProperties));
    }

    /// <summary>Phosphor settings attached to plot brushes and graphs.</summary>
    public static class Phosphor
    {
        /// <summary>Sets how plots drawn with <paramref name="brush"/> fade.</summary>
        public static void SetMode(DependencyObject brush, PhosphorMode mode)
        {
            brush.SetValue(PhosphorProperties.ModeProperty, mode);
        }

        /// <summary>Returns the fade settings of <paramref name="brush"/>, created on first use.</summary>
        public static ColorRamp GetColorRamp(DependencyObject brush)
        {
            var ramp = (ColorRamp)brush.GetValue(PhosphorProperties.ColorRampProperty);
            if (ramp == null)
            {
                ramp = new ColorRamp();
                brush.SetValue(PhosphorProperties.ColorRampProperty, ramp);
            }

            return ramp;
        }

        /// <summary>Sets the drawing order of persisted plots drawn with <paramref name="brush"/>.</summary>
        public static void SetZIndex(DependencyObject brush, byte zIndex)
        {
            brush.SetValue(PhosphorProperties.ZIndexProperty, zIndex);
        }

        /// <summary>Clears what <paramref name="graph"/> has persisted; the stand-in graph persists nothing.</summary>
        public static void ClearState(DependencyObject graph)
        {
        }
    }
}
