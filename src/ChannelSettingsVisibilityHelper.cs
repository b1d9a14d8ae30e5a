/*
 * Keeps a group of instrument channels, their on-screen settings, a group element and a group
 * toggle button in step. Subclasses register channels through AddChannel and decide how one
 * channel's control is shown or hidden. AddMainAttributeActions reacts to each channel's Enabled
 * changing, showing its control and keeping the group visible while anything in it is on.
 * AddMainEventCommands wires the toggle, which turns all enabled channels off and later restores
 * them, and each channel's advanced checkbox, which enables or disables one channel. Channels
 * switched off by the toggle are remembered in a shared set, so both paths and the visibility
 * checks agree on which channels count as active.
 */
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.SoftFrontPanel.Controls;
using System.Windows;
using System.Windows.Controls.Primitives;
using NationalInstruments.SoftFrontPanel.Model;
using NationalInstruments.SoftFrontPanel.UserInterface;

abstract class ChannelSettingsVisibilityHelper
{
    #region Construction Methods

    internal ChannelSettingsVisibilityHelper(FrameworkElement channelGroupElement, ToggleButton channelGroupToggleButton, IMsoInstrument instrument)
    {
        this.channelGroupElement = channelGroupElement;
        this.channelGroupToggleButton = channelGroupToggleButton;
        this.instrument = instrument;
    }

    #endregion

    #region Internal Properties

    /// <summary>
    /// Registration order of the dictionary; every loop below sees only channels added before it
    /// runs.
    /// </summary>
    internal IEnumerable<IChannel> Channels
    {
        get
        {
            return advancedSettingsInformationForChannel.Keys;
        }
    }

    #endregion

    #region Internal Methods

    /// <summary>
    /// Must be called after all channels are added, since it builds one action per channel present
    /// at the time of the call.
    /// </summary>
    internal void AddMainAttributeActions(NationalInstruments.SoftFrontPanel.UserInterface.AttributeActionList attributeActions)
    {
        foreach (var channel in Channels)
        {
            // Each lambda captures its own copy, so every action refers to the channel it was
            // built for.
            var channelForClosure = channel;
            attributeActions.Add(
                channel.Enabled,
                () =>
                {
                    SetChannelControlIsVisible(channelForClosure, channelForClosure.Enabled.CurrentValue);
                    // A channel turned off by the group toggle still reports enabled to its
                    // advanced settings, so its checkbox stays checked and the toggle can restore
                    // it later.
                    advancedSettingsInformationForChannel[channelForClosure].ChannelIsEnabled = channelForClosure.Enabled.CurrentValue || channelsDisabledByToggleButton.Contains(channelForClosure);
                    if (channelForClosure.Enabled.CurrentValue)
                    {
                        // Enabling any channel also checks the group toggle, which re-enables
                        // channels the toggle had switched off.
                        UpdateToggleButtonState(true);
                        channelGroupElement.Visibility = Visibility.Visible;
                    }
                    else if (!(Channels.Any(GetChannelControlIsVisible)
                         || channelsDisabledByToggleButton.Count > 0))
                    {
                        channelGroupElement.Visibility = Visibility.Collapsed;
                    }
                });
        }
    }

    /// <summary>
    /// Like AddMainAttributeActions, this must run after every channel is added.
    /// </summary>
    internal void AddMainEventCommands(EventCommandList eventCommandList)
    {
        eventCommandList.Add(RegisterEventCommand.CreateCheckedEventCommand(channelGroupToggleButton, (s, e) => UpdateFromToggleButtonState()));
        eventCommandList.Add(RegisterEventCommand.CreateUncheckedEventCommand(channelGroupToggleButton, (s, e) => UpdateFromToggleButtonState()));

        foreach(var keyValuePair in advancedSettingsInformationForChannel)
        {
            var channelToUpdate = keyValuePair.Key;
            var advancedSettingsInformation = keyValuePair.Value;

            eventCommandList.Add(
                NationalInstruments.SoftFrontPanel.UserInterface.RegisterEventCommandInternal.CreateCheckboxIsCheckedChangedEventCommand(
                    advancedSettingsInformation,
                    (s, e) =>
                    {
                        // The change is applied through the instrument, and the channel's
                        // averaging and persistence support are passed along with it.
                        instrument.UpdateHardwareWithAction(() =>
                        {
                            var visibility = (bool)e.NewValue;
                            channelToUpdate.Enabled.CurrentValue = visibility;
                            if (!visibility)
                            {
                                // Turning a channel off by its own checkbox removes it from the
                                // toggle's restore set, so checking the toggle again will not
                                // bring it back.
                                channelsDisabledByToggleButton.Remove(channelToUpdate);
                                // Example: with A and B both off and the restore set empty, the
                                // group collapses; if A is still waiting for the toggle, it stays
                                // visible.
                                if (channelsDisabledByToggleButton.Count == 0
                                    && !Channels.Any(channel => channel.Enabled.CurrentValue))
                                {
                                    channelGroupElement.Visibility = Visibility.Collapsed;
                                }
                            }

                            if (visibility)
                            {
                                // Enabling a math channel reports its operation to analytics; an
                                // FFT channel is reported as MathOperation.Fft.
                                var mathChannel = channelToUpdate as IMsoAnalogMathChannel;
                                if (mathChannel != null)
                                {
                                    SfpAnalytics.Instance.UpdatedMathChannel(mathChannel.MathOperation.CurrentValue);
                                }
                                else if (channelToUpdate is IMsoAnalogFftChannel)
                                {
                                    SfpAnalytics.Instance.UpdatedMathChannel(MathOperation.Fft);
                                }
                            }
                        },
                            channelToUpdate.SupportsAveraging,
                            channelToUpdate.SupportsPersistence,
                            false);
                    }));
        }
    }

    #endregion

    #region Protected Methods

    /// <summary>
    /// Dictionary.Add throws on a duplicate channel, so each channel can be registered only once.
    /// </summary>
    protected void AddChannel(IChannel channel, AdvancedChannelSettingsInformation advancedSettingsInformation)
    {
        advancedSettingsInformationForChannel.Add(channel, advancedSettingsInformation);
    }

    protected abstract bool GetChannelControlIsVisible(IChannel channel);
    protected abstract void SetChannelControlIsVisible(IChannel channel, bool visible);

    #endregion

    #region Private Methods

    /// <summary>
    /// Checking the toggle from code also runs the restore logic, since this does not rely on the
    /// Checked event being raised.
    /// </summary>
    private void UpdateToggleButtonState(bool isChecked)
    {
        channelGroupToggleButton.IsChecked = isChecked;
        UpdateFromToggleButtonState();
    }

    /// <summary>
    /// Example: A and B enabled, C disabled; unchecking puts A and B in the set and turns them off,
    /// and checking turns A and B back on if their checkboxes are visible, then empties the set.
    /// </summary>
    private void UpdateFromToggleButtonState()
    {
        bool isChecked = channelGroupToggleButton.IsChecked.Value;

        IEnumerable<IChannel> channelsToEnable;
        IEnumerable<IChannel> channelsToDisable;
        if (isChecked)
        {
            // Channels whose advanced checkbox is not visible are not restored and remain in the
            // set.
            channelsToEnable = channelsDisabledByToggleButton.Where(channel => advancedSettingsInformationForChannel[channel].CheckBoxVisibility == Visibility.Visible);
            channelsToDisable = Enumerable.Empty<IChannel>();
        }
        else
        {
            channelsToEnable = Enumerable.Empty<IChannel>();
            channelsToDisable = Channels.Where(channel => channel.Enabled.CurrentValue);
        }
        // These sequences are lazy, so the Any checks and the loops below each read the current
        // channel state when they run.
        var channelsAffected = channelsToEnable.Concat(channelsToDisable);
        bool channelsSupportAveraging = channelsAffected.Any(channel => channel.SupportsAveraging);
        bool channelsSupportPersistence = channelsAffected.Any(channel => channel.SupportsPersistence);

        instrument.UpdateHardwareWithAction(
            () =>
            {
                foreach (var channel in channelsToDisable)
                {
                    channelsDisabledByToggleButton.Add(channel);
                    channel.Enabled.CurrentValue = false;
                }
                foreach (var channel in channelsToEnable)
                {
                    channel.Enabled.CurrentValue = true;
                }
                // The set is emptied only if at least one channel was restored; if none qualified,
                // the remembered channels stay for a later check.
                if (channelsToEnable.Any())
                {
                    channelsDisabledByToggleButton.Clear();
                }
            },
            channelsSupportAveraging,
            channelsSupportPersistence,
            false);
    }

    #endregion

    #region Member Data

    private readonly FrameworkElement channelGroupElement;

    private readonly ToggleButton channelGroupToggleButton;

    private readonly IDictionary<IChannel, AdvancedChannelSettingsInformation> advancedSettingsInformationForChannel = new Dictionary<IChannel, AdvancedChannelSettingsInformation>();

    /// <summary>
    /// Channels turned off by unchecking the group toggle, kept so checking it again can turn them
    /// back on.
    /// </summary>
    private readonly ISet<IChannel> channelsDisabledByToggleButton = new HashSet<IChannel>();

    private readonly IMsoInstrument instrument;

    #endregion
}
