namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Controls;
    using NationalInstruments.SoftFrontPanel.Controls;
    using NationalInstruments.SoftFrontPanel.Model;
    using NationalInstruments.SoftFrontPanel.Resources;

    /// <summary>
    /// Controls a UI for a trigger on a missing channel.
    /// </summary>
    internal class MsoMissingTriggerFeatureController : MsoTriggerTypeFeatureController
    {
        /// <summary>
        /// Trigger type.
        /// </summary>
        private readonly TriggerType triggerType;

        /// <summary>
        /// Settings view.
        /// </summary>
        private readonly FrameworkElement settingsView = new TextBlock
        {
            Text = Strings.TriggerNeedFirmwareUpgrade,
            Margin = new Thickness(10, 10, 10, 10),
            Width = 208,
            TextWrapping = TextWrapping.Wrap
        };

        /// <summary>
        /// Initializes a new instance of the <see cref="MsoMissingTriggerFeatureController"/> class.
        /// </summary>
        /// <param name="controller">Controller of the MSO of the trigger.</param>
        /// <param name="triggerType">Type of the trigger.</param>
        internal MsoMissingTriggerFeatureController(InstrumentController<IMsoInstrument> controller, TriggerType triggerType)
            : base(controller)
        {
            // Stored as given, so the controller reports the requested trigger type even though it
            // offers no settings for it.
            this.triggerType = triggerType;
        }

        /// <summary>
        /// Gets a view of the settings, if there is one.
        /// </summary>
        internal override FrameworkElement SettingsView
        {
            // The same TextBlock instance is returned on every call, and a WPF element can have
            // only one parent at a time.
            get { return this.settingsView; }
        }

        /// <summary>
        /// Gets a view of the individual trigger object, if there is one.
        /// </summary>
        internal override FrameworkElement MainView
        {
            // This type has no per-trigger view, so callers get null and must handle it.
            get { return null; }
        }

        /// <summary>
        /// Gets the trigger type.
        /// </summary>
        internal override TriggerType TriggerType
        {
            get { return this.triggerType; }
        }

        /// <summary>
        /// Performs initialization other than setting components in InitializeComponents
        /// </summary>
        public override void InitializeComponentsInternal()
        {
        }

        /// <summary>
        /// Collects the list of controls that should be added to 'settings/advanced' menu.
        /// </summary>
        /// <returns>List of controls that should be added to the settings/advanced menu.</returns>
        public override ReadOnlyCollection<Control> CollectAdvancedSettingsMenuItems()
        {
            // Returns null rather than an empty collection, so callers must check for null before
            // adding menu items.
            return null;
        }

        /// <summary>
        /// Collects the list of attributes and events that should be added to the main UI
        /// </summary>
        /// <param name="attributeActionList">List of attributes that are shown in main UI</param>
        /// <param name="eventCommandList">List of events that are shown in main UI</param>
        protected override void CollectMainAttributesAndEventsLists(out AttributeActionList attributeActionList, out EventCommandList eventCommandList)
        {
            // Empty lists, so no attributes or events are added to the main UI; both out
            // parameters must still be assigned.
            attributeActionList = new AttributeActionList();
            eventCommandList = new EventCommandList(false);
        }

        /// <summary>
        /// Collects the list of attributes and events that should be added to the settings UI
        /// </summary>
        /// <param name="attributeActionList">List of attributes that are shown in settings UI</param>
        /// <param name="eventCommandList">List of events that are shown in settings UI</param>
        protected override void CollectSettingsAttributesAndEventsLists(out AttributeActionList attributeActionList, out EventCommandList eventCommandList)
        {
            // Empty lists here too, so the settings UI holds only the message text from the
            // settings view.
            attributeActionList = new AttributeActionList();
            eventCommandList = new EventCommandList(false);
        }
    }
}
