/*
 * A WPF user control for analog math channel settings that exposes dependency properties for the
 * FFT center and DC offset values (digits shown, magnitude and allowed range), so the XAML and
 * outside bindings can share them. Each property is a static registration paired with a CLR
 * wrapper that reads and writes the same backing store through GetValue and SetValue.
 */
using Microsoft.WindowsAPICodePack.Shell;
using NationalInstruments.Controls;
using NationalInstruments.SoftFrontPanel.Controls.Mso;
using System;
using System.Windows;
using System.Windows.Controls;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// Interaction logic for MsoAnalogMathChannelSettingsView.xaml
    /// </summary>
    public sealed partial class MsoAnalogMathChannelSettingsView : UserControl
    {
        public MsoAnalogMathChannelSettingsView()
        {
            // Builds the element tree from the XAML, so named elements and bindings exist only
            // after this call.
            InitializeComponent();
        }

        /// <summary>
        /// The boxed default must be an int because WPF checks the default against the registered
        /// type and throws at type load if they differ; 9 applies until a value is set or bound.
        /// </summary>
        public static readonly DependencyProperty FftCenterDigitsToDisplayProperty = DependencyProperty.Register("FftCenterDigitsToDisplay", typeof(int), typeof(NationalInstruments.SoftFrontPanel.UserInterface.MsoAnalogMathChannelSettingsView), (PropertyMetadata)new UIPropertyMetadata((object)9));

        /// <summary>
        /// WPF bindings and style setters resolve this property by its registered string,
        /// MaximumFftCenterDigitsToDisplay, not by the CLR wrapper's name.
        /// </summary>
        public static readonly DependencyProperty FftCenterMaximumDigitsToDisplayProperty = DependencyProperty.Register("MaximumFftCenterDigitsToDisplay", typeof(int), typeof(NationalInstruments.SoftFrontPanel.UserInterface.MsoAnalogMathChannelSettingsView), (PropertyMetadata)new UIPropertyMetadata((object)9));

        /// <summary>
        /// Until a value is assigned, every instance reads the range 0 to 1 from the metadata
        /// default.
        /// </summary>
        public static readonly DependencyProperty FftCenterRangeProperty = DependencyProperty.Register("FftCenterRange", typeof(Range<double>), typeof(NationalInstruments.SoftFrontPanel.UserInterface.MsoAnalogMathChannelSettingsView), (PropertyMetadata)new UIPropertyMetadata((object)new Range<double>(0, 1)));

        public static readonly DependencyProperty FftCenterMagnitudeProperty = DependencyProperty.Register("FftCenterMagnitude", typeof(int), typeof(NationalInstruments.SoftFrontPanel.UserInterface.MsoAnalogMathChannelSettingsView), (PropertyMetadata)new UIPropertyMetadata((object)0));

        public int FftCenterDigitsToDisplay
        {
            // The cast cannot meet null because an unset property returns the boxed int default
            // from its registration.
            get { return (int)GetValue(FftCenterDigitsToDisplayProperty); }
            // Bindings call SetValue directly and skip this setter, so logic added here would not
            // run for bound updates.
            set { SetValue(FftCenterDigitsToDisplayProperty, value); }
        }

        public int FftCenterMaximumDigitsToDisplay
        {
            get { return (int)GetValue(FftCenterMaximumDigitsToDisplayProperty); }
            set { SetValue(FftCenterMaximumDigitsToDisplayProperty, value); }
        }

        public int FftCenterMagnitude
        {
            get { return (int)GetValue(FftCenterMagnitudeProperty); }
            set { SetValue(FftCenterMagnitudeProperty, value); }
        }

        public Range<double> FftCenterRange
        {
            get { return (Range<double>)GetValue(FftCenterRangeProperty); }
            set { SetValue(FftCenterRangeProperty, value); }
        }

        public static readonly DependencyProperty DCOffsetRangeProperty = DependencyProperty.Register("DCOffsetRange", typeof(Range<double>), typeof(NationalInstruments.SoftFrontPanel.UserInterface.MsoAnalogMathChannelSettingsView), (PropertyMetadata)new UIPropertyMetadata((object)new Range<double>(0, 1)));

        /// <summary>
        /// The default differs from the FFT center magnitude default, which is 0.
        /// </summary>
        public static readonly DependencyProperty DCOffsetMagnitudeProperty = DependencyProperty.Register("DCOffsetMagnitude", typeof(int), typeof(NationalInstruments.SoftFrontPanel.UserInterface.MsoAnalogMathChannelSettingsView), (PropertyMetadata)new UIPropertyMetadata((object)-4));

        public static readonly DependencyProperty DCOffsetDigitsToDisplayProperty = DependencyProperty.Register("DCOffsetDigitsToDisplay", typeof(int), typeof(NationalInstruments.SoftFrontPanel.UserInterface.MsoAnalogMathChannelSettingsView), (PropertyMetadata)new UIPropertyMetadata((object)9));

        public int DCOffsetDigitsToDisplay
        {
            get { return (int)GetValue(DCOffsetDigitsToDisplayProperty); }
            set { SetValue(DCOffsetDigitsToDisplayProperty, value); }
        }

        public int DCOffsetMagnitude
        {
            get { return (int)GetValue(DCOffsetMagnitudeProperty); }
            set { SetValue(DCOffsetMagnitudeProperty, value); }
        }

        public Range<double> DCOffsetRange
        {
            // Reads the local or bound value, or the 0 to 1 default if none was set.
            get { return (Range<double>)GetValue(DCOffsetRangeProperty); }
            set { SetValue(DCOffsetRangeProperty, value); }
        }
    }
}
