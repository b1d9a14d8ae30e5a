/*
 * Channel visibility helper that shows or hides one FrameworkElement per channel through its
 * Visibility. AddChannelAndSettingsInformation registers the channel with the base class and
 * stores its element; the base class then calls the get and set overrides while it reacts to
 * channel and toggle changes.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls.Primitives;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    class ChannelSettingsFrameworkElementVisibilityHelper : ChannelSettingsVisibilityHelper
    {
        #region Construction Methods

        internal ChannelSettingsFrameworkElementVisibilityHelper(FrameworkElement channelGroupElement, ToggleButton channelGroupToggleButton, IMsoInstrument instrument)
            : base(channelGroupElement, channelGroupToggleButton, instrument)
        {
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Duplicate channels throw ArgumentException, both here and in the base map.
        /// </summary>
        internal void AddChannelAndSettingsInformation(IChannel channel, FrameworkElement topLevelsSettingsElement, AdvancedChannelSettingsInformation advancedSettingsInformation)
        {
            AddChannel(channel, advancedSettingsInformation);
            topLevelSettingsElementForChannel.Add(channel, topLevelsSettingsElement);
        }

        #endregion

        #region Private Methods

        protected override bool GetChannelControlIsVisible(IChannel channel)
        {
            var settingsElement = topLevelSettingsElementForChannel[channel];
            // Only Visible counts as shown; both Hidden and Collapsed give false.
            return settingsElement.Visibility == Visibility.Visible;
        }

        protected override void SetChannelControlIsVisible(IChannel channel, bool visible)
        {
            var settingsElement = topLevelSettingsElementForChannel[channel];
            // Hiding uses Collapsed, so the element also gives up its layout space.
            settingsElement.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        #endregion

        #region Member Data

        private readonly IDictionary<IChannel, FrameworkElement> topLevelSettingsElementForChannel = new Dictionary<IChannel, FrameworkElement>();

        #endregion
    }
}
