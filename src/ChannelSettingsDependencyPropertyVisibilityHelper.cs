/*
 * Channel visibility helper that stores each channel's shown state in a bool dependency property
 * on a settings object, not in an element's Visibility. AddChannelAndSettingsInformation must run
 * for a channel before the base class asks about it, because the getter and setter look the
 * channel up in two dictionaries filled there. The base class drives everything else; this class
 * only answers get and set for one channel at a time.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls.Primitives;
using NationalInstruments.SoftFrontPanel.Model;
using NationalInstruments.SoftFrontPanel.Controls;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    class ChannelSettingsDependencyPropertyVisibilityHelper : ChannelSettingsVisibilityHelper
    {
        #region Construction Methods

        internal ChannelSettingsDependencyPropertyVisibilityHelper(FrameworkElement channelGroupElement, ToggleButton channelGroupToggleButton, IMsoInstrument instrument)
            : base(channelGroupElement, channelGroupToggleButton, instrument)
        {
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Fills the base map and both local maps for the channel; Dictionary.Add throws
        /// ArgumentException if the same channel is added twice.
        /// </summary>
        internal void AddChannelAndSettingsInformation(IChannel channel, DependencyObject topLevelsSettingsInformation, DependencyProperty channelVisibleProperty, AdvancedChannelSettingsInformation advancedSettingsInformation)
        {
            AddChannel(channel, advancedSettingsInformation);
            topLevelSettingsForChannel.Add(channel, topLevelsSettingsInformation);
            topLevelSettingsVisiblePropertyForChannel.Add(channel, channelVisibleProperty);
        }

        #endregion

        #region Private Methods

        protected override bool GetChannelControlIsVisible(IChannel channel)
        {
            // Throws KeyNotFoundException for a channel that was never added; the property value
            // is cast to bool, so it must be a bool property.
            var settings = topLevelSettingsForChannel[channel];
            var settingsVisibleProperty = topLevelSettingsVisiblePropertyForChannel[channel];
            return (bool)settings.GetValue(settingsVisibleProperty);
        }

        protected override void SetChannelControlIsVisible(IChannel channel, bool visible)
        {
            var settings = topLevelSettingsForChannel[channel];
            var settingsVisibleProperty = topLevelSettingsVisiblePropertyForChannel[channel];
            // Writes through SetValue, so any bindings or triggers on that property respond as
            // they would to any other change.
            settings.SetValue(settingsVisibleProperty, visible);
        }

        #endregion

        #region Member Data

        /// <summary>
        /// Keyed by channel, paired entry for entry with the visible-property map below.
        /// </summary>
        private readonly IDictionary<IChannel, DependencyObject> topLevelSettingsForChannel = new Dictionary<IChannel, DependencyObject>();

        private readonly IDictionary<IChannel, DependencyProperty> topLevelSettingsVisiblePropertyForChannel = new Dictionary<IChannel, DependencyProperty>();

        private readonly IDictionary<IChannel, DependencyProperty> topLevelSettingsEnabledPropertyForChannel = new Dictionary<IChannel, DependencyProperty>();

        #endregion
    }
}
