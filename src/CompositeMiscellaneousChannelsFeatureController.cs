/*
 * Extends the composite merge so that a top-level channel-settings visibility helper adds its own
 * main attributes and event commands after those of all sub-controllers.
 */
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal abstract class CompositeMiscellaneousChannelsFeatureController : CompositeFeatureController
    {
        /// <summary>
        /// Each concrete subclass supplies this helper. It is read on every access of the
        /// overridden properties.
        /// </summary>
        internal abstract ChannelSettingsVisibilityHelper TopLevelChannelSettingsVisibilityHelper { get; }

        public override AttributeActionList MainAttributeActionList
        {
            get
            {
                // Takes the fresh list from the base merge first, so the helper's actions come
                // after all children's actions.
                AttributeActionList attributeActionList = base.MainAttributeActionList;
                TopLevelChannelSettingsVisibilityHelper.AddMainAttributeActions(attributeActionList);
                return attributeActionList;
            }
        }

        public override EventCommandList MainEventCommandList
        {
            get
            {
                EventCommandList eventCommandList = base.MainEventCommandList;
                TopLevelChannelSettingsVisibilityHelper.AddMainEventCommands(eventCommandList);
                return eventCommandList;
            }
        }
    }
}
