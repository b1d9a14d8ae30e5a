/*
 * Code-behind for a user control that exposes four dependency properties for how a frequency
 * control is ranged and displayed, plus a helper that gives the waveform file name a tooltip only
 * when the name is cut off. The properties are registered once in the static constructor with
 * their defaults. The CLR wrappers only call GetValue and SetValue, so XAML bindings and code
 * share one stored value. The instance constructor must call InitializeComponent before it touches
 * named elements such as the output range control.
 */
namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    using NationalInstruments.Controls;
    using NationalInstruments.SoftFrontPanel.Controls;
    using NationalInstruments.SoftFrontPanel.Model;
    using NationalInstruments.SoftFrontPanel.Resources;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    /// <summary>
    /// Interaction logic for FGenInstrumentView.xaml
    /// </summary>
    public partial class FGenInstrumentView : UserControl
    {
        public static readonly DependencyProperty FrequencyControlRangeProperty;

        public static readonly DependencyProperty FrequencyControlMagnitudeProperty;

        public static readonly DependencyProperty FrequencyControlDigitsToDisplayProperty;

        public static readonly DependencyProperty FrequencyControlMaximumDigitsToDisplayProperty;

        public FGenInstrumentView()
        {
            InitializeComponent();

            // This runs after InitializeComponent because the named control exists only once the
            // XAML has loaded. Setting Linked here overrides any value the markup gave it.
            this.ArbWaveformOutputRangeControl.Linked = false;
        }

        /// <summary>
        /// The static fields are assigned here and not inline, so a new property needs both a field
        /// and a Register call before any instance uses it. The defaults are a 0 to 1 range,
        /// magnitude -3, and 11 for both digit counts.
        /// </summary>
        static FGenInstrumentView()
        {
            FrequencyControlRangeProperty = DependencyProperty.Register("FrequencyControlRange", typeof (Range<double>), typeof (FGenInstrumentView), new UIPropertyMetadata(new Range<double>(0, 1)));
            FrequencyControlMagnitudeProperty = DependencyProperty.Register("FrequencyControlMagnitude", typeof (int), typeof (FGenInstrumentView), new UIPropertyMetadata(-3));
            FrequencyControlDigitsToDisplayProperty = DependencyProperty.Register("FrequencyControlDigitsToDisplay", typeof (int), typeof (FGenInstrumentView), new UIPropertyMetadata(11));
            FrequencyControlMaximumDigitsToDisplayProperty = DependencyProperty.Register("FrequencyControlMaximumDigitsToDisplay", typeof (int), typeof (FGenInstrumentView), new UIPropertyMetadata(11));
        }

        /// <summary>
        /// Keep the wrappers as plain GetValue and SetValue calls, because WPF bindings and XAML
        /// set the dependency property directly and bypass any extra logic placed here.
        /// </summary>
        public int FrequencyControlDigitsToDisplay
        {
            get
            {
                return (int) GetValue(FrequencyControlDigitsToDisplayProperty);
            }
            set
            {
                SetValue(FrequencyControlDigitsToDisplayProperty, value);
            }
        }

        public int FrequencyControlMaximumDigitsToDisplay
        {
            get
            {
                return (int)GetValue(FrequencyControlMaximumDigitsToDisplayProperty);
            }
            set
            {
                SetValue(FrequencyControlMaximumDigitsToDisplayProperty, value);
            }
        }

        public int FrequencyControlMagnitude
        {
            get
            {
                return (int) GetValue(FrequencyControlMagnitudeProperty);
            }
            set
            {
                SetValue(FrequencyControlMagnitudeProperty, value);
            }
        }

        /// <summary>
        /// GetValue returns the registered 0 to 1 default range until something sets the property.
        /// </summary>
        public Range<double> FrequencyControlRange
        {
            get
            {
                return (Range<double>) GetValue(FrequencyControlRangeProperty);
            }
            set
            {
                SetValue(FrequencyControlRangeProperty, value);
            }
        }

        /// <summary>
        /// Decides whether or not the Filename TextBlock should show a tooltip.
        /// </summary>
        internal void UpdateFileNameTooltip()
        {
            var textBlock = this.WaveformDataFileName;
            // The text block must sit directly inside a Decorator such as a Border. The cast
            // throws if the parent is any other type.
            var panel = (Decorator) textBlock.Parent;                          
            // Measuring with unlimited space makes DesiredSize report the full width the text
            // wants, not the width it is clipped to.
            textBlock.Measure(new Size(double.MaxValue, double.MaxValue));
            // For example, with a 120-wide panel and text wanting 180, the tooltip is the full
            // text; with a 200-wide panel, it is empty.
            var toolTip = panel.ActualWidth < textBlock.DesiredSize.Width
                              ? textBlock.Text
                              : string.Empty;

            Tooltip.SetTitle(textBlock, toolTip);
            if (string.IsNullOrEmpty(toolTip))
            {
                Tooltip.SetClear(textBlock);
            }
        }
    }
}
