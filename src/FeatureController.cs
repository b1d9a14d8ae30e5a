/*
 * Gives each instrument feature two pairs of handler lists, one main and one for settings, and
 * forwards them to the owning instrument controller. A subclass supplies its own lists through the
 * two Collect methods. InitializeHandlers then adds them into the base lists, so those lists stay
 * empty until it runs. The Notify helpers pass any feature controller's lists to the instrument
 * controller, which also serves as the change notifier, to register or unregister them.
 * GetDesiredPopoutWindowSize measures content to size a pop-out window.
 */
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal abstract class FeatureController<TInstrumentType> : IFeatureController, IController, IEventCollector where TInstrumentType : IInstrument
    {
        /// <summary>
        /// Created empty with the instance and filled only by InitializeHandlers. Because these
        /// fields are readonly, the properties return the same list objects for the controller's
        /// whole life.
        /// </summary>
        private readonly AttributeActionList mainAttributeActionList = new AttributeActionList();
        private readonly EventCommandList mainEventCommandList = new EventCommandList(false);
        private readonly AttributeActionList settingsAttributeActionList = new AttributeActionList();
        private readonly EventCommandList settingsEventCommandList = new EventCommandList(false);
        private readonly InstrumentController<TInstrumentType> instrumentController;
        private readonly IFeatureChangeNotifier featureChangeNotifier;
        internal FeatureController(InstrumentController<TInstrumentType> instrumentController)
        {
            this.instrumentController = instrumentController;
            // The same object is stored as the notifier, so every registration call goes to the
            // instrument controller that owns this feature. The argument's type must therefore
            // also implement IFeatureChangeNotifier.
            featureChangeNotifier = instrumentController;
        }
        /// <inheritdoc/>
        public AttributeActionList MainAttributeActionList
        {
            get
            {
                return mainAttributeActionList;
            }
        }
        /// <inheritdoc/>
        public EventCommandList MainEventCommandList
        {
            get
            {
                return mainEventCommandList;
            }
        }

        /// <inheritdoc/>
        public AttributeActionList SettingsAttributeActionList
        {
            get
            {
                return settingsAttributeActionList;
            }
        }
        /// <inheritdoc/>
        public EventCommandList SettingsEventCommandList
        {
            get
            {
                return settingsEventCommandList;
            }
        }
        internal TInstrumentType Instrument
        {
            get
            {
                // The instrument is not cached here; each access reads the controller's current
                // value.
                return InstrumentController.Instrument;
            }
        }
        internal InstrumentController<TInstrumentType> InstrumentController
        {
            get
            {
                return instrumentController;
            }
        }
        /// <summary>
        /// Empty by default; subclasses override it to react when an instrument reports an error.
        /// </summary>
        public virtual void OnError(IInstrument instrument) { }
        public abstract ReadOnlyCollection<Control> CollectAdvancedSettingsMenuItems();
        public abstract void InitializeComponentsInternal();
        /// <summary>
        /// Asks the subclass for its main and settings lists, then adds each one into the matching
        /// base list. The subclass must be able to build its lists by the time this is called.
        /// </summary>
        public void InitializeHandlers()
        {
            AttributeActionList childAttributeActionList;
            EventCommandList childEventCommandList;
            CollectMainAttributesAndEventsLists(out childAttributeActionList, out childEventCommandList);

            EventCommandList childSettingsEventCommandList;
            AttributeActionList childSettingsAttributeActionList;
            CollectSettingsAttributesAndEventsLists(out childSettingsAttributeActionList, out childSettingsEventCommandList);

            mainEventCommandList.Add(childEventCommandList);
            mainAttributeActionList.Add(childAttributeActionList);
            settingsEventCommandList.Add(childSettingsEventCommandList);
            settingsAttributeActionList.Add(childSettingsAttributeActionList);
        }
        /// <summary>
        /// A null controller is ignored, so callers can pass an optional child feature without
        /// checking it first. This registers the given controller's main lists, not this one's,
        /// unless this controller is passed itself.
        /// </summary>
        protected void NotifyAddMainHandlers(IFeatureController featureController)
        {
            if(featureController != null)
                NotifyAddHandlers(featureController.MainAttributeActionList, featureController.MainEventCommandList);
        }
        protected void NotifyAddSettingsHandlers(IFeatureController featureController)
        {
            if (featureController != null)
                NotifyAddHandlers(featureController.SettingsAttributeActionList, featureController.SettingsEventCommandList);
        }
        protected void NotifyRemoveMainHandlers(IFeatureController featureController)
        {
            if(featureController != null)
                NotifyRemoveHandlers(featureController.MainAttributeActionList, featureController.MainEventCommandList);
        }
        protected void NotifyRemoveSettingsHandlers(IFeatureController featureController)
        {
            if(featureController != null)
            NotifyRemoveHandlers(featureController.SettingsAttributeActionList, featureController.SettingsEventCommandList);
        }
        protected void NotifyAddHandlers(AttributeActionList attributeActionList, EventCommandList eventCommandList)
        {
            // Both lists go to the notifier together, so a list that should not register anything
            // must be passed in empty.
            featureChangeNotifier.AddHandlers(attributeActionList, eventCommandList);
        }
        protected void NotifyRemoveHandlers(AttributeActionList attributeActionList, EventCommandList eventCommandList)
        {
            featureChangeNotifier.RemoveHandlers(attributeActionList, eventCommandList);
        }
        /// <summary>
        /// The single-list overloads pair the given list with a new empty counterpart, so the
        /// notifier always receives both an attribute list and an event list.
        /// </summary>
        protected void NotifyAddHandlers(AttributeActionList attributeActionList)
        {
            NotifyAddHandlers(attributeActionList, new EventCommandList(false));
        }
        protected void NotifyRemoveHandlers(AttributeActionList attributeActionList)
        {
            NotifyRemoveHandlers(attributeActionList, new EventCommandList(false));
        }
        private void NotifyAddHandlers(EventCommandList eventCommandList)
        {
           NotifyAddHandlers(new AttributeActionList(), eventCommandList);
        }
        private void NotifyRemoveHandlers(EventCommandList eventCommandList)
        {
            NotifyRemoveHandlers(new AttributeActionList(), eventCommandList);
        }
        /// <summary>
        /// Each feature hands back its own lists through these out parameters. InitializeHandlers
        /// merges the results into the base lists.
        /// </summary>
        protected abstract void CollectMainAttributesAndEventsLists(out AttributeActionList attributeActionList, out EventCommandList eventCommandList);
        protected abstract void CollectSettingsAttributesAndEventsLists(out AttributeActionList attributeActionList, out EventCommandList eventCommandList);
        internal Size GetDesiredPopoutWindowSize(UIElement content)
        {
            // Invalidating the measure and forcing a layout pass first makes the measurement below
            // use the content's current state rather than a stale size.
            content.InvalidateMeasure();
            content.UpdateLayout();
            // Measuring against unbounded space lets the content report its natural size without
            // being limited.
            content.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Size measured = new Size(Math.Ceiling(content.DesiredSize.Width), Math.Ceiling(content.DesiredSize.Height));

            // The size is rounded up, then fixed margins are added. For example, a DesiredSize of
            // 300.4 by 199.2 becomes 301 by 200, then 303 by 240.
            return new Size(measured.Width + 2, measured.Height + 40);
        }
    }
}
