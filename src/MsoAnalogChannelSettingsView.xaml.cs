using System.Windows;
using System.Windows.Controls;
using NationalInstruments.Controls;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;
using NationalInstruments.SoftFrontPanel.Resources;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// Settings user control for analog channels of our mixed-signal oscilloscope (MSO)
    /// instrument.
    /// </summary>
    public sealed partial class MsoAnalogChannelSettingsView
    {
        #region Constructors

        /// <summary>
        /// Constructs an instance of the <see cref="MsoAnalogChannelSettingsView"/>.
        /// </summary>
        public MsoAnalogChannelSettingsView()
        {
            // InitializeComponent must run first: it creates EnumAttributesContainer from the
            // XAML. The picker fields are already built by their initializers before this
            // constructor body runs.
            InitializeComponent();
            // The order of these Add calls is the order the pickers appear in. It differs from the
            // field order, and input impedance goes last so that HideInputImpedanceListPicker can
            // take it out alone.
            EnumAttributesContainer.Children.Add(couplingListPicker.View);
            EnumAttributesContainer.Children.Add(probeAttenuationListPicker.View);
            EnumAttributesContainer.Children.Add(filterBandwidthListPicker.View);
            EnumAttributesContainer.Children.Add(inputImpedanceListPicker.View);
        }
        #endregion

        #region Dependency Properties

        /// <summary>Identifies the <see cref="VerticalOffsetMagnitude"/> dependency property.</summary>
        public static readonly DependencyProperty VerticalOffsetMagnitudeProperty =
            DependencyProperty.Register("VerticalOffsetMagnitude", typeof(int), typeof(MsoAnalogChannelSettingsView),
                                        new UIPropertyMetadata(-4));

        /// <summary>Identifies the <see cref="VerticalOffsetDigitsToDisplay"/> dependency property.</summary>
        public static readonly DependencyProperty VerticalOffsetDigitsToDisplayProperty =
            DependencyProperty.Register("VerticalOffsetDigitsToDisplay", typeof(int), typeof(MsoAnalogChannelSettingsView),
                                        new UIPropertyMetadata(7));

        /// <summary>Identifies the <see cref="VerticalOffsetRange"/> dependency property.</summary>
        public static readonly DependencyProperty VerticalOffsetRangeProperty =
            DependencyProperty.Register("VerticalOffsetRange", typeof(Range<double>), typeof(MsoAnalogChannelSettingsView),
                                        new UIPropertyMetadata(new Range<double>(0, 1)));

        /// <summary>
        /// Identifies the <see cref="VerticalOffsetMaximumDigitsToDisplay"/> dependency
        /// property.
        /// </summary>
        public static readonly DependencyProperty VerticalOffsetMaximumDigitsToDisplayProperty =
            DependencyProperty.Register("VerticalOffsetMaximumDigitsToDisplay", typeof(int), typeof(MsoAnalogChannelSettingsView),
                                        new UIPropertyMetadata(7));


        /// <summary>
        /// Gets or sets the range of possible values for this waveform's vertical offset.
        /// </summary>
        public Range<double> VerticalOffsetRange
        {
            // Until set, this returns the metadata default of 0 to 1.
            get { return (Range<double>)GetValue(VerticalOffsetRangeProperty); }
            set { SetValue(VerticalOffsetRangeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the setting for this waveform's vertical offset magnitude (exponent).
        /// </summary>
        public int VerticalOffsetMagnitude
        {
            // Defaults to -4 and VerticalOffsetDigitsToDisplay to 7 when neither is set.
            get { return (int)GetValue(VerticalOffsetMagnitudeProperty); }
            set { SetValue(VerticalOffsetMagnitudeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the number of digits to display after the decimal point for the
        /// vertical offset picker.
        /// </summary>
        public int VerticalOffsetDigitsToDisplay
        {
            get { return (int)GetValue(VerticalOffsetDigitsToDisplayProperty); }
            set { SetValue(VerticalOffsetDigitsToDisplayProperty, value); }
        }

        /// <summary>
        /// Gets or sets the maximum number of digits to display after the decimal point
        /// for the vertical offset picker, regardless of the
        /// <see cref="DigitPicker.DigitsToDisplay" /> setting or the value of the control.
        /// </summary>
        public int VerticalOffsetMaximumDigitsToDisplay
        {
            get { return (int)GetValue(VerticalOffsetMaximumDigitsToDisplayProperty); }
            set { SetValue(VerticalOffsetMaximumDigitsToDisplayProperty, value); }
        }
        #endregion

        #region Internal Properties

        /// <summary>
        /// These accessors hand out the pickers themselves, so callers in this assembly fill and
        /// read the same instances the view shows.
        /// </summary>
        internal EnumListPicker<ChannelCoupling> CouplingListPicker
        {
            get { return couplingListPicker; }
        }

        internal EnumListPicker<FilterBandwidth> FilterBandwidthListPicker
        {
            get { return filterBandwidthListPicker; }
        }

        internal EnumListPicker<ChannelProbeAttenuation> ProbeAttenuationListPicker
        {
            get { return probeAttenuationListPicker; }
        }

        internal EnumListPicker<MsoInputImpedance> InputImpedanceListPicker
        {
            get { return inputImpedanceListPicker; }
        }
        #endregion

        #region Internal Methods

        /// <summary>
        /// This only takes the picker's view out of the container. The picker object stays alive,
        /// InputImpedanceListPicker still returns it, and nothing in this class adds it back.
        /// </summary>
        internal void HideInputImpedanceListPicker()
        {
            EnumAttributesContainer.Children.Remove(inputImpedanceListPicker.View);
        }
        #endregion

        #region Fields

        /// <summary>
        /// Each picker gets its own group name string, so their item groups stay apart inside the
        /// shared container.
        /// </summary>
        private readonly EnumListPicker<ChannelCoupling> couplingListPicker =
            new EnumListPicker<ChannelCoupling>(Strings.Coupling, "CouplingGroup",
                                                VerticalAlignment.Center);
        private readonly EnumListPicker<FilterBandwidth> filterBandwidthListPicker =
            new EnumListPicker<FilterBandwidth>(Strings.BandwidthLimit, "FilterBandwidthGroup",
                                                VerticalAlignment.Center);
        private readonly EnumListPicker<ChannelProbeAttenuation> probeAttenuationListPicker =
            new EnumListPicker<ChannelProbeAttenuation>(Strings.ProbeAttenuation, "ProbeAttenuationGroup",
                                                        VerticalAlignment.Center);
        private readonly EnumListPicker<MsoInputImpedance> inputImpedanceListPicker =
            new EnumListPicker<MsoInputImpedance>(Strings.InputImpedance, "InputImpedanceGroup",
                                                  VerticalAlignment.Center);
        #endregion
    }
}
