/*
 * Shows the sample-rate readouts under the thumbnail: the analog and digital sample rates, the FFT
 * resolution bandwidth, and a colored indicator for each analog channel plus math and FFT.
 * InitializeComponentsInternal builds the indicators and records each one against its channel.
 * CollectMainAttributesAndEventsLists then adds a visibility action for each recorded indicator,
 * so it adds none if it runs first. The analog sample-rate readout's Visibility is bound to all
 * indicators' Visibility through the view's OrVisibilityValueConverter.
 */
using NationalInstruments.Controls;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Controls.Numerics;
using NationalInstruments.SoftFrontPanel.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
	internal sealed class MsoHorizontalFeatureController : FeatureController<IMsoInstrument>
	{
		/// <summary>
		/// Maps each created indicator to the analog channel whose Enabled attribute controls its
		/// visibility.
		/// </summary>
		private Dictionary<Control, IMsoAnalogChannel> analogChannelForSampleRateIndicator = new Dictionary<Control, IMsoAnalogChannel>();
		public MsoHorizontalFeatureController(MsoInstrumentController controller, MsoInstrumentView view) : base(controller)
		{
			View = view;
		}

		public MsoInstrumentView View { get; private set; }

		public override ReadOnlyCollection<Control> CollectAdvancedSettingsMenuItems()
		{
			return null;
		}

		public override void InitializeComponentsInternal()
		{
			InitializeSampleRateIndicators();
		}

		protected override void CollectMainAttributesAndEventsLists(out AttributeActionList attributeActionList, out EventCommandList eventCommandList)
		{
			attributeActionList = new AttributeActionList();
			eventCommandList = new EventCommandList(false);
			// Only the first FFT channel, if there is one, gets a resolution-bandwidth readout
			// action.
			var fftChannel = Instrument.Scope.AnalogFftChannels.FirstOrDefault();

			attributeActionList.Add(Instrument.Scope.SampleRate, delegate
			{
				AttributeUtility.UpdateControlFromModel(View.AnalogSampleRate, Instrument.Scope.SampleRate);
			});
			attributeActionList.Add(Instrument.LogicAnalyzer.ActualSampleRate, delegate
			{
				AttributeUtility.UpdateControlFromModel(View.DigitalSampleRate, Instrument.LogicAnalyzer.ActualSampleRate);
			});
			if (fftChannel != null)
			{
				attributeActionList.Add(fftChannel.FftParameters.ResolutionBandwidth, delegate
				{
					AttributeUtility.UpdateControlFromModel(View.FftResolutionBandwidth, fftChannel.FftParameters.ResolutionBandwidth);
				});
				attributeActionList.Add(fftChannel.Enabled, delegate { });
			}
			attributeActionList.Add(Instrument.LogicAnalyzer.Enabled, delegate
			{
				View.DigitalSampleRateBadge.Visibility = Instrument.LogicAnalyzer.Enabled.CurrentValue ? Visibility.Visible : Visibility.Collapsed;
			});
			// Each indicator switches between Visible and Collapsed with its channel's Enabled
			// value.
			foreach (var kvp in analogChannelForSampleRateIndicator)
			{
				var channelIndex = kvp.Value;
				var sampleRateIndicator = kvp.Key;
				attributeActionList.Add(channelIndex.Enabled, delegate
				{
					sampleRateIndicator.Visibility = channelIndex.Enabled.CurrentValue ? Visibility.Visible : Visibility.Collapsed;
				});
			}
		}

		protected override void CollectSettingsAttributesAndEventsLists(out AttributeActionList attributeActionList, out EventCommandList eventCommandList)
		{
			attributeActionList = new AttributeActionList();
			eventCommandList = new EventCommandList(false);
		}

		/// <summary>
		/// Each insertion at index 0 goes in front of the last, so the panel fills in reverse. With
		/// two channels, math goes in first, then Ch2, then Ch1, giving Ch1, Ch2, math grid ahead
		/// of the existing children. AnalogMathChannels must have at least one entry.
		/// </summary>
		private void InitializeSampleRateIndicators()
		{
			var orValueConverter = (OrVisibilityValueConverter)View.Resources["OrVisibilityValueConverter"];
			var multiBinding = new MultiBinding { Converter = orValueConverter };
			var mathGrid = new Grid();
			mathGrid.Children.Add(CreateIndicatorForChannel(multiBinding, "MathMainBrush", "Math", Instrument.Scope.AnalogMathChannels[0]));
			var fftChannel = Instrument.Scope.AnalogFftChannels.FirstOrDefault();
			if (fftChannel != null)
			{
				mathGrid.Children.Add(CreateIndicatorForChannel(multiBinding, "MathMainBrush", "FFT", fftChannel));
			}
			View.BelowThumbnailInfoPanel.Children.Insert(0, mathGrid);
			for (int i = Instrument.Scope.AnalogChannels.Count - 1; i >= 0; i--)
			{
				string brushKey = String.Format("Ch{0}MainBrush", i + 1);
				var channel = Instrument.Scope.AnalogChannels[i];
				var indicator = CreateIndicatorForChannel(multiBinding, brushKey, i + 1, channel);
				View.BelowThumbnailInfoPanel.Children.Insert(0, indicator);
			}

			View.AnalogSampleRate.SetBinding(UIElement.VisibilityProperty, multiBinding);
		}
		/// <summary>
		/// Creates a collapsed, styled control colored with the view brush under brushKey, named
		/// for example AnalogChannel1SampleRateToggleButton or
		/// AnalogChannelFFTSampleRateToggleButton. The control is registered against its channel,
		/// and its Visibility becomes one input of the shared multi-binding.
		/// </summary>
		Control CreateIndicatorForChannel(MultiBinding binding, string brushKey, object partialName, IMsoAnalogChannel channel)
		{
			var style = (Style)Application.Current.Resources["ColoredSampleRateIndicator"];
			var brush = (SolidColorBrush)View.Resources[brushKey];
			var indicator = new Control
			                {
			                    Name = String.Format("AnalogChannel{0}SampleRateToggleButton", partialName),
			                    Style = style, Visibility = Visibility.Collapsed,
			                    Background = brush
							};
			analogChannelForSampleRateIndicator.Add(indicator, channel);
			binding.Bindings.Add(new Binding("Visibility") { Source = indicator });
			return indicator;
		}

		/// <summary>
		/// Does nothing for a null channel; otherwise the badge follows the channel's Enabled
		/// value.
		/// </summary>
		void UpdateFftResolutionBandwidthVisibility(IMsoAnalogFftChannel fftChannel)
		{
			if (fftChannel != null)
			{
				var visibility = fftChannel.Enabled.CurrentValue ? Visibility.Visible : Visibility.Collapsed;
				View.FftResolutionBandwidthBadge.Visibility = visibility;
			}
		}
	}
}
