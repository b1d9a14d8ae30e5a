/*
 * Code-behind for a mixed-signal oscilloscope view. It builds the XAML-defined view, turns off
 * anti-aliasing on its graph, and keeps a text box from shrinking. It also defines one-argument
 * name format strings and a table mapping analog channel names to short color keys.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using NationalInstruments.Controls.Primitives;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
	public partial class MsoInstrumentView
	{
        internal const string AnalogChannelPlotNameFormat = "{0}Plot";
        /// <summary>
        /// Each format takes one argument; for example, 2 yields "Ch2MainBrush".
        /// </summary>
        internal const string MainAnalogBrushNameFormat = "Ch{0}MainBrush";
		internal const string MainReferenceBrushNameFormat = "Ref{0}MainBrush";
		internal const string ThumbnailAnalogBrushNameFormat = "Ch{0}ThumbnailBrush";
		internal const string AnalogChannelSampleRateToggleButtonNameFormat = "AnalogChannel{0}SampleRateToggleButton";
		internal const string AnalogChannelOffscreenIndicatorBrushNameFormat = "Ch{0}IndicatorBrush";
		internal const string ReferenceChannelOffscreenIndicatorBrushNameFormat = "Ref{0}IndicatorBrush";
		internal const string OffscreenIndicatorBrushNameFormat = "Ch{0}IndicatorBrush";

        public MsoInstrumentView()
		{
            InitializeComponent();

            // Disable line anti-aliasing for higher performance.
            GraphConfiguration.SetIsAntiAliased(MixedGraph, false);
		}

		/// <summary>
		/// Both math channels map to the same "Math" key, so any lookup by this key cannot tell
		/// them apart.
		/// </summary>
		internal static readonly IDictionary<AnalogChannelName, string> ChannelColorKeyForAnalogChannelName = new Dictionary<AnalogChannelName, string>
		{
			{AnalogChannelName.Channel1, "Ch1"},
			{AnalogChannelName.Channel2, "Ch2"},
			{AnalogChannelName.Channel3, "Ch3"},
			{AnalogChannelName.Channel4, "Ch4"},
			{AnalogChannelName.MathChannel1, "Math"},
			{AnalogChannelName.MathChannel2, "Math"},
			{AnalogChannelName.Reference1, "Ref1"},
			{AnalogChannelName.Reference2, "Ref2"},
			{AnalogChannelName.Reference3, "Ref3"},
			{AnalogChannelName.Reference4, "Ref4"}
		};

		void OnCursorIndicatorTextBoxSizeChanged( object sender, SizeChangedEventArgs e )
		{
			// The cast throws if the handler is attached to anything other than a TextBox.
			var textBox = (TextBox)sender;

			// MinWidth only ratchets upward: going from 60 to 80 wide sets it to 80, and a later
			// shrink keeps it at 80.
			textBox.MinWidth = Math.Max(textBox.MinWidth, textBox.ActualWidth);
		}
	}
}
