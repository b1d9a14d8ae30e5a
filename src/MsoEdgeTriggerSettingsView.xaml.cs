/*
 * Code-behind for a WPF settings panel for edge triggers. It registers dependency properties that
 * carry display settings (digit counts, magnitude and allowed range) for a trigger level and a
 * trigger delay, and it hosts a hysteresis enum picker. The picker is built when the instance is
 * created. Once InitializeComponent has run, the picker is placed into a container from the XAML
 * layout. Code in the same assembly reaches the picker through an internal property.
 */
using System.Windows;
using System.Windows.Controls;
using NationalInstruments.Controls;
using NationalInstruments.SoftFrontPanel.Resources;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
	public sealed partial class MsoEdgeTriggerSettingsView : UserControl
	{
		/// <summary>
		/// Built by the field initializer, which runs before the constructor body, so the picker
		/// exists by the time its View is added to the container below.
		/// </summary>
		private readonly EnumListPicker<Model.TriggerHysteresis> triggerHysteresisListPicker =
			new EnumListPicker<Model.TriggerHysteresis>(Strings.Hysteresis, "TriggerHysteresisGroup", VerticalAlignment.Center);

		public MsoEdgeTriggerSettingsView()
		{
			InitializeComponent();

			// Must come after InitializeComponent, because named XAML elements such as this
			// container are assigned only when the markup is loaded.
			this.triggerHysteresisAttributeContainer.Children.Add(this.triggerHysteresisListPicker.View);

			// These equal the registered defaults (11 and -9) but are stored as local values,
			// which in WPF take precedence over style setters and inherited values. The level
			// properties are left at their plain defaults.
			this.TriggerDelayDigitsToDisplay = 11;
			this.TriggerDelayMagnitude = -9;
		}

		/// <summary>
		/// Like the other wrappers here, this only forwards to GetValue and SetValue. WPF bindings
		/// and XAML set the dependency property directly, so any logic added to a wrapper would be
		/// skipped.
		/// </summary>
		public int TriggerLevelDigitsToDisplay
		{
			get { return (int) GetValue(TriggerLevelDigitsToDisplayProperty); }
			set { SetValue(TriggerLevelDigitsToDisplayProperty, value); }
		}

		public int TriggerLevelMaximumDigitsToDisplay
		{
			get { return (int) GetValue(TriggerLevelMaximumDigitsToDisplayProperty); }
			set { SetValue(TriggerLevelMaximumDigitsToDisplayProperty, value); }
		}

		public int TriggerLevelMagnitude
		{
			get { return (int) GetValue(TriggerLevelMagnitudeProperty); }
			set { SetValue(TriggerLevelMagnitudeProperty, value); }
		}

		public Range<double> TriggerLevelRange
		{
			get { return (Range<double>) GetValue(TriggerLevelRangeProperty); }
			set { SetValue(TriggerLevelRangeProperty, value); }
		}

		public int TriggerDelayDigitsToDisplay
		{
			get { return (int) GetValue(TriggerDelayDigitsToDisplayProperty); }
			set { SetValue(TriggerDelayDigitsToDisplayProperty, value); }
		}

		public int TriggerDelayMaximumDigitsToDisplay
		{
			get { return (int) GetValue(TriggerDelayMaximumDigitsToDisplayProperty); }
			set { SetValue(TriggerDelayMaximumDigitsToDisplayProperty, value); }
		}

		public int TriggerDelayMagnitude
		{
			get { return (int) GetValue(TriggerDelayMagnitudeProperty); }
			set { SetValue(TriggerDelayMagnitudeProperty, value); }
		}

		public Range<double> TriggerDelayRange
		{
			get { return (Range<double>) GetValue(TriggerDelayRangeProperty); }
			set { SetValue(TriggerDelayRangeProperty, value); }
		}

		/// <summary>
		/// The level range defaults to 0.0 to 1.0. The delay range registered below defaults to
		/// -1.0 to 1.0.
		/// </summary>
		public static readonly DependencyProperty TriggerLevelRangeProperty =
			DependencyProperty.Register("TriggerLevelRange", typeof (Range<double>), typeof (MsoEdgeTriggerSettingsView),
				new UIPropertyMetadata(new Range<double>(0.0, 1.0)));

		public static readonly DependencyProperty TriggerLevelMagnitudeProperty = DependencyProperty.Register("TriggerLevelMagnitude",
			typeof (int),
			typeof (MsoEdgeTriggerSettingsView), new UIPropertyMetadata(-4));

		public static readonly DependencyProperty TriggerLevelDigitsToDisplayProperty = DependencyProperty.Register(
			"TriggerLevelDigitsToDisplay", typeof (int), typeof (MsoEdgeTriggerSettingsView),
			new UIPropertyMetadata(7));

		public static readonly DependencyProperty TriggerLevelMaximumDigitsToDisplayProperty = DependencyProperty.Register(
			"TriggerLevelMaximumDigitsToDisplay", typeof (int), typeof (MsoEdgeTriggerSettingsView),
			new UIPropertyMetadata(7));

		public static readonly DependencyProperty TriggerDelayRangeProperty =
			DependencyProperty.Register("TriggerDelayRange", typeof (Range<double>), typeof (MsoEdgeTriggerSettingsView),
				new UIPropertyMetadata(new Range<double>(-1.0, 1.0)));

		public static readonly DependencyProperty TriggerDelayMagnitudeProperty = DependencyProperty.Register(
			"TriggerDelayMagnitude", typeof (int), typeof (MsoEdgeTriggerSettingsView), new UIPropertyMetadata(-9));

		public static readonly DependencyProperty TriggerDelayDigitsToDisplayProperty = DependencyProperty.Register(
			"TriggerDelayDigitsToDisplay", typeof (int), typeof (MsoEdgeTriggerSettingsView),
			new UIPropertyMetadata(11));

		public static readonly DependencyProperty TriggerDelayMaximumDigitsToDisplayProperty = DependencyProperty.Register(
			"TriggerDelayMaximumDigitsToDisplay", typeof (int), typeof (MsoEdgeTriggerSettingsView),
			new UIPropertyMetadata(11));

		internal EnumListPicker<Model.TriggerHysteresis> TriggerHysteresisListPicker
		{
			get { return this.triggerHysteresisListPicker; }
		}
	}
}
