/*
 * Runs the More Channels settings area: a list box of the channel controllers' advanced settings,
 * grouped by their ListBoxGroup property, beside a content pane that shows the selected item's
 * pane. Opening the area logs the view to analytics and adds settings handlers, first for this
 * controller and then for every channel controller. Closing removes them in the same order. The
 * instrument's time mode decides whether the whole area is shown.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;
using NationalInstruments.SoftFrontPanel.Resources;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal class MiscellaneousChannelsSettingsController : FeatureController<IMsoInstrument>
    {
        private readonly MiscellaneousChannelsSettingsView settingsView;
        private readonly IList<MiscellaneousChannelFeatureController> channelControllers;
        private readonly SettingsAreaControl settingsAreaControl;

        internal MiscellaneousChannelsSettingsController(
            MsoInstrumentController instrumentController,
            SettingsAreaControl settingsAreaControl,
            IList<MiscellaneousChannelFeatureController> channelControllers)
            : base(instrumentController)
        {
            this.channelControllers = channelControllers;
            this.settingsAreaControl = settingsAreaControl;
            settingsView = new MiscellaneousChannelsSettingsView();
        }

        public override void InitializeComponentsInternal()
        {
            // The Select is lazy, so the projection runs whenever the list box enumerates its
            // source.
            settingsView.channelsListBox.ItemsSource =  channelControllers.Select(controller => controller.AdvancedSettingsInformation);
            
            // The default view is cast to CollectionView so a group description can be added; the
            // group is named by the string "ListBoxGroup", which has to match the item property's
            // name.
            var view = (CollectionView)CollectionViewSource.GetDefaultView(settingsView.channelsListBox.ItemsSource);
            var groupBy = new PropertyGroupDescription("ListBoxGroup");
            view.GroupDescriptions.Add(groupBy);

            
            settingsAreaControl.SettingsView = settingsView;
            settingsAreaControl.SettingsTitle = Strings.MoreChannels;
            settingsAreaControl.NameForAnalytics = "More Channels Settings";

            // The first controller's pane is shown and selected up front, so channelControllers
            // must not be empty.
            settingsView.AdvancedSettingsContentControl.Content = channelControllers[0].AdvancedSettingsInformation.AdvancedSettingsPane;
            settingsView.channelsListBox.SelectedItem = channelControllers[0].AdvancedSettingsInformation;
        }

        public override ReadOnlyCollection<Control> CollectAdvancedSettingsMenuItems()
        {
            return null;
        }

        protected override void CollectMainAttributesAndEventsLists(
            out AttributeActionList attributeActionList, 
            out EventCommandList eventCommandList)
        {
            attributeActionList = new AttributeActionList();
            eventCommandList = new EventCommandList(false);

            eventCommandList.Add(RegisterEventCommand.CreateAdvancedSettingsOpenedCommand(settingsAreaControl, HandleAdvancedSettingsOpened));
            eventCommandList.Add(RegisterEventCommand.CreateAdvancedSettingsClosedCommand(settingsAreaControl, HandleAdvancedSettingsClosed));

            attributeActionList.Add(Instrument.DisplaySettings.TimeMode, () =>
            {
                MsoTimeMode timeModeAttributeValue = Instrument.DisplaySettings.TimeMode.CurrentValue;
                // Only Main mode shows the area; every other mode collapses it, and Xy mode also
                // closes any open settings views.
                settingsAreaControl.Visibility = timeModeAttributeValue == MsoTimeMode.Main ? Visibility.Visible : Visibility.Collapsed;

                if (timeModeAttributeValue == MsoTimeMode.Xy)
                {
                    settingsAreaControl.CloseSettingsViews();
                }
            });
        }

        protected override void CollectSettingsAttributesAndEventsLists(
            out AttributeActionList attributeActionList, 
            out EventCommandList eventCommandList)
        {
            attributeActionList = new AttributeActionList();
            eventCommandList = new EventCommandList(false);

            // Selection changes are registered in the settings lists, apart from the open, close
            // and time-mode handling in the main lists.
            eventCommandList.Add(RegisterEventCommand.CreateSelectionChangedEventCommand(settingsView.channelsListBox, HandleSelectedChannelChanged));

        }

        private void HandleAdvancedSettingsOpened(object sender, System.EventArgs e)
        {
            SfpAnalytics.Instance.ViewedWindow(settingsAreaControl.NameForAnalytics);
            // This controller's handlers are added before those of the channel controllers.
            NotifyAddSettingsHandlers(this);

            channelControllers.ForEach(controller => controller.AddSettingsHandlers());
        }

        private void HandleAdvancedSettingsClosed(object sender, System.EventArgs e)
        {
            // Closing mirrors opening but makes no analytics call.
            NotifyRemoveSettingsHandlers(this);

            channelControllers.ForEach(controller => controller.RemoveSettingsHandlers());
        }

        private void HandleSelectedChannelChanged(object sender, System.EventArgs e)
        {
            // A cleared selection empties the pane rather than failing on the cast below.
            if (settingsView.channelsListBox.SelectedItem == null)
            {
                settingsView.AdvancedSettingsContentControl.Content = null;
                return;
            }
            
            // Any non-null selection is taken to be an AdvancedChannelSettingsInformation, since
            // the items come from the projection in InitializeComponentsInternal.
            settingsView.AdvancedSettingsContentControl.Content =  ((AdvancedChannelSettingsInformation)settingsView.channelsListBox.SelectedItem).AdvancedSettingsPane;
        }
    }
}
