/*
 * Trigger-type controller for the immediate trigger, which has no settings of its own. The main
 * area shows only a text block with the localized Immediate label. Every other hook the base class
 * calls returns null or empty lists.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;
using NationalInstruments.SoftFrontPanel.Resources;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal sealed class MsoImmediateTriggerFeatureController : MsoTriggerTypeFeatureController
    {
        /// <summary>
        /// Created once with the field, so MainView always returns the same element.
        /// </summary>
        readonly TextBlock mainViewTextBlock = new TextBlock
        {
            Text = Strings.Immediate
        };

        #region Construction

        public MsoImmediateTriggerFeatureController(InstrumentController<IMsoInstrument> controller)
            : base(controller)
        {
        }

        #endregion Construction

        #region IFeatureController overrides
        /// <summary>
        /// No settings panel exists for this trigger type, so this property returns null rather
        /// than a view.
        /// </summary>
        internal override FrameworkElement SettingsView => null;

        internal override FrameworkElement MainView => mainViewTextBlock;

        internal override TriggerType TriggerType => TriggerType.ImmediateTrigger;

        #region AdvancedSettingsMenuItem

        /// <summary>
        /// Returns null, not an empty collection, so this trigger type contributes no advanced
        /// settings menu items.
        /// </summary>
        public override ReadOnlyCollection<Control> CollectAdvancedSettingsMenuItems()
        {
            return null;
        }

        #endregion

        public override void InitializeComponentsInternal()
        {
            // Nothing to do for this controller
        }

        /// <summary>
        /// Both out parameters must be assigned before returning. Empty lists give the base class
        /// nothing to register for either the main or the settings area.
        /// </summary>
        protected override void CollectMainAttributesAndEventsLists(out AttributeActionList attributeActionList,
                                                                    out EventCommandList eventCommandList)
        {
            attributeActionList = new AttributeActionList();
            eventCommandList = new EventCommandList(false);

            // Nothing to do for this controller
        }

        protected override void CollectSettingsAttributesAndEventsLists(out AttributeActionList attributeActionList,
                                                                        out EventCommandList eventCommandList)
        {
            attributeActionList = new AttributeActionList();
            eventCommandList = new EventCommandList(false);

            // Nothing to do for this controller
        }

        #endregion IFeatureController overrides
    }
}
