/*
 * Supplies the fallback controller that the trigger feature controller maps to
 * TriggerType.Unknown. It shows a fixed text block in the main trigger area and its own settings
 * view, and it registers no attribute actions or event commands, so it never reacts to model
 * changes.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;
using NationalInstruments.SoftFrontPanel.UserInterface;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// Acts as the controller for unknown trigger types
    /// </summary>
    internal sealed class MsoUnknownTriggerFeatureController : MsoTriggerTypeFeatureController
    {
        /// <summary>
        /// Both views are created once per controller and returned on every access, so switching
        /// away from this type and back reuses the same elements.
        /// </summary>
        private TextBlock mainViewTextBlock = new TextBlock { Text = NationalInstruments.SoftFrontPanel.Resources.Strings.UnknownTriggerType };
        private MsoUnknownTriggerSettingsView settingsView = new MsoUnknownTriggerSettingsView();

        public MsoUnknownTriggerFeatureController(InstrumentController<IMsoInstrument> controller)
            : base(controller)
        {
        }

        /// <summary>
        /// Because this is non-null, the parent controller keeps the advanced-settings separator
        /// visible and resizes the popout window instead of closing it.
        /// </summary>
        internal override FrameworkElement SettingsView
        {
            get { return settingsView; }
        }

        internal override FrameworkElement MainView
        {
            get { return mainViewTextBlock; }
        }

        internal override TriggerType TriggerType
        {
            get { return TriggerType.Unknown; }
        }

        /// <summary>
        /// Null here, not an empty collection, means this controller adds no advanced-settings menu
        /// items.
        /// </summary>
        public override sealed ReadOnlyCollection<System.Windows.Controls.Control> CollectAdvancedSettingsMenuItems()
        {
            // No settings view commands for non supported trigger settings
            return null;
        }

        /// <summary>
        /// Inititializes the trigger controller handlers
        /// </summary>
        public override sealed void InitializeComponentsInternal()
        {
        }

        /// <summary>
        /// Empty lists let the parent remove and add this controller's main and settings handlers
        /// on every type switch, just as it does for the other trigger types.
        /// </summary>
        protected override void CollectMainAttributesAndEventsLists(out AttributeActionList attributeActionList, out EventCommandList eventCommandList)
        {
            attributeActionList = new AttributeActionList();
            eventCommandList = new EventCommandList(false);
        }

        protected override void CollectSettingsAttributesAndEventsLists(out AttributeActionList attributeActionList, out EventCommandList eventCommandList)
        {
            attributeActionList = new AttributeActionList();
            eventCommandList = new EventCommandList(false);
        }
    }
}
