/*
 * A WPF user control whose code-behind holds four dependency properties that bound and format a
 * vertical offset value, so XAML bindings, styles and templates can set them per instance. Each
 * CLR property only wraps GetValue and SetValue on its registered field, and the constructor loads
 * the markup. No property-changed or coercion callbacks are registered, so the values are stored
 * as given and nothing here relates one to another.
 */
namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using NationalInstruments.Controls;
    using NationalInstruments.SoftFrontPanel.Controls;

    public partial class ReferenceChannelSettingsView : UserControl
    {
        /// <summary>
        /// Until a caller sets it, every instance reports the same default range object, from -1 to
        /// 1, taken from the metadata.
        /// </summary>
        public static readonly DependencyProperty VerticalOffsetRangeProperty =
            DependencyProperty.Register(
                "VerticalOffsetRange",
                typeof(Range<double>),
                typeof(ReferenceChannelSettingsView),
                new UIPropertyMetadata(new Range<double>(-1, 1)));

        /// <summary>
        /// Defaults to -4 when no binding or local value is set.
        /// </summary>
        public static readonly DependencyProperty VerticalOffsetMagnitudeProperty =
            DependencyProperty.Register(
                "VerticalOffsetMagnitude",
                typeof(int),
                typeof(ReferenceChannelSettingsView),
                new UIPropertyMetadata(-4));

        /// <summary>
        /// Defaults to 10; this sits one above the default of VerticalOffsetDigitsToDisplay below.
        /// </summary>
        public static readonly DependencyProperty VerticalOffsetMaximumDigitsToDisplayProperty =
            DependencyProperty.Register(
                "VerticalOffsetMaximumDigitsToDisplay",
                typeof(int),
                typeof(ReferenceChannelSettingsView),
                new UIPropertyMetadata(10));

        /// <summary>
        /// Defaults to 9, one below the default maximum of 10, but nothing in this class keeps a
        /// set value at or under VerticalOffsetMaximumDigitsToDisplay.
        /// </summary>
        public static readonly DependencyProperty VerticalOffsetDigitsToDisplayProperty =
            DependencyProperty.Register(
                "VerticalOffsetDigitsToDisplay",
                typeof(int),
                typeof(ReferenceChannelSettingsView),
                new UIPropertyMetadata(9));

        public ReferenceChannelSettingsView()
        {
            // Builds the element tree declared in the matching XAML file; without this call the
            // control has no visual content.
            this.InitializeComponent();
        }

        /// <summary>
        /// WPF bindings and styles call GetValue and SetValue directly and skip these CLR wrappers,
        /// so logic added to any of the four setters would not run for bound values.
        /// </summary>
        public int VerticalOffsetDigitsToDisplay
        {
            get { return (int)this.GetValue(ReferenceChannelSettingsView.VerticalOffsetDigitsToDisplayProperty); }
            set { this.SetValue(ReferenceChannelSettingsView.VerticalOffsetDigitsToDisplayProperty, value); }
        }

        public int VerticalOffsetMaximumDigitsToDisplay
        {
            get { return (int)this.GetValue(ReferenceChannelSettingsView.VerticalOffsetMaximumDigitsToDisplayProperty); }
            set { this.SetValue(ReferenceChannelSettingsView.VerticalOffsetMaximumDigitsToDisplayProperty, value); }
        }

        public int VerticalOffsetMagnitude
        {
            get { return (int)this.GetValue(ReferenceChannelSettingsView.VerticalOffsetMagnitudeProperty); }
            set { this.SetValue(ReferenceChannelSettingsView.VerticalOffsetMagnitudeProperty, value); }
        }

        public Range<double> VerticalOffsetRange
        {
            get { return (Range<double>)this.GetValue(ReferenceChannelSettingsView.VerticalOffsetRangeProperty); }
            set { this.SetValue(ReferenceChannelSettingsView.VerticalOffsetRangeProperty, value); }
        }
    }
}
