/*
 * Settings panel for the pulse-width trigger. It builds the polarity and comparison-mode pickers
 * in code and places their views into containers declared in XAML. It also supplies the
 * comparison-mode icon keys for a given polarity, which the controller uses to swap icons when
 * polarity changes.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;
using NationalInstruments.SoftFrontPanel.Resources;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
	/// <summary>
	/// Interaction logic for MsoPulseWidthTriggerSettingsView.xaml
	/// </summary>
	[SuppressMessage("Microsoft.WpfAnalyzers.Parts", "WA0003:MissingViewModel", Justification = "This is settings view. We don't use MVVM pattern currently")]
	public partial class MsoPulseWidthTriggerSettingsView : UserControl
	{
		private readonly EnumListPicker<PulseWidthPolarity> triggerPolarityListPicker =
			new EnumListPicker<PulseWidthPolarity>(Strings.Polarity, "TriggerPolarityGroup", VerticalAlignment.Center);
		private readonly EnumListPicker<PulseWidthComparisonMode> triggerComparisonModeListPicker;

		public MsoPulseWidthTriggerSettingsView()
		{
			// The comparison picker starts with the Positive icon set. It keeps that set until the
			// controller calls UpdateIcons for another polarity.
			triggerComparisonModeListPicker=
				new EnumListPicker<PulseWidthComparisonMode>(Strings.ComparisonMode, "TriggerComparisonModeGroup", VerticalAlignment.Top);
			var tooltipDictionary = CollectComparisonModeTooltips(PulseWidthPolarity.Positive);
            triggerComparisonModeListPicker.UpdateIcons(tooltipDictionary);            

			InitializeComponent();
			// The containers are created by InitializeComponent, so the picker views can only be
			// added after it.
			TriggerPolarityAttributeContainer.Children.Add(triggerPolarityListPicker.View);
			TriggerComparisonModeAttributeContainer.Children.Add(triggerComparisonModeListPicker.View);
		}

		public Control ForceTrigger
		{
			// Always null, so the controller registers no force-trigger actions for this view.
			get { return null; }
		}

		internal EnumListPicker<PulseWidthPolarity> TriggerPolarityListPicker
		{
			get { return triggerPolarityListPicker; }
		}

		internal EnumListPicker<PulseWidthComparisonMode> TriggerComparisonModeListPicker
		{
			get { return triggerComparisonModeListPicker; }
		}

		internal IDictionary<PulseWidthComparisonMode, string> CollectComparisonModeTooltips(PulseWidthPolarity polarity)
		{
			// Positive gets the normal icon keys. Every other polarity falls through to the Invert
			// set, which has the same four comparison modes.
			if (polarity == PulseWidthPolarity.Positive)
			{
				return new Dictionary<PulseWidthComparisonMode, string>
				{
					{ PulseWidthComparisonMode.LessThan, "PulseWidthLessThanLimitIcon" },
					{ PulseWidthComparisonMode.GreaterThan, "PulseWidthGreaterThanLimitIcon" },
					{ PulseWidthComparisonMode.InsideRange, "PulseWidthInsideRangeIcon" },
					{ PulseWidthComparisonMode.OutsideRange, "PulseWidthOutsideRangeIcon" }
				};
			}
			return new Dictionary<PulseWidthComparisonMode, string>
				{
					{ PulseWidthComparisonMode.LessThan, "PulseWidthLessThanLimitInvertIcon" },
					{ PulseWidthComparisonMode.GreaterThan, "PulseWidthGreaterThanLimitInvertIcon" },
					{ PulseWidthComparisonMode.InsideRange, "PulseWidthInsideRangeInvertIcon" },
					{ PulseWidthComparisonMode.OutsideRange, "PulseWidthOutsideRangeInvertIcon" }
				};
		}
	}
}
