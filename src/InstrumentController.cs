/*
 * Base controller that connects an instrument to its view container and keeps two sets of handler
 * lists. The main lists are built once at initialization. The active lists also take feature
 * handlers that are added and removed at runtime. Initialize must run first: it builds the
 * container, sets its content, initializes components, then fills the main lists and adds them to
 * the active lists. Attribute changes from the instrument are buffered until the first
 * configuration query, which flushes them and switches to immediate dispatch. The controller also
 * coalesces hardware updates behind a 30 ms dispatcher timer and disables the container when the
 * instrument reports an error.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal abstract class InstrumentController<TInstrumentType> : IInstrumentController, IController, IEventCollector,
        IInstrumentStateObserver, IInstrumentAttributeObserver, IFeatureChangeNotifier
        where TInstrumentType : IInstrument
    {
        #region Private Members

        /// <summary>
        /// The active lists hold the main lists plus any feature lists added through AddHandlers,
        /// and attribute notifications are dispatched through them.
        /// </summary>
        private readonly AttributeActionList activeAttributeActionList = new AttributeActionList();
        private readonly EventCommandList activeEventCommandList = new EventCommandList(true);

        /// <summary>
        /// The main lists are filled once in InitializeHandlers and exposed through the IController
        /// and IEventCollector properties.
        /// </summary>
        private readonly AttributeActionList mainAttributeActionList = new AttributeActionList();
        private readonly EventCommandList mainEventCommandList = new EventCommandList(false);

        /// <summary>
        /// Holds a timer only while a delayed hardware update is pending, and is set back to null
        /// by CancelScheduledHardwareUpdateInternal.
        /// </summary>
        private DispatcherTimer TimerInternal { get; set; }

        private const int HardwareUpdateDelayInMilliseconds = 30;
        /// <summary>
        /// Holds the latest action waiting for the timer tick. Null means no timer is pending,
        /// which is how ScheduleHardwareUpdateAfterDelay decides whether to start one.
        /// </summary>
        private Action updateHardwareDelayedAction;

        private void CollectGeneralAttributesAndEventsInternal()
        {
            // Reapplies monitor mode to Container from the instrument mode's current value.
            // Container must already exist, and Initialize creates it before handlers are
            // collected.
            mainAttributeActionList.Add(
                Instrument.InstrumentMode,
                () => InstrumentModeBehavior.SetMonitorMode(Container, Instrument.InstrumentMode.CurrentValue));
        }

        private ViewContainer CreateViewContainerInternal()
        {
            string currentCultureName = CultureInfo.CurrentCulture.EnglishName;
            // The toolbar is tightened only when the subclass asks for decreased spacing and the
            // culture's English name contains "French", for example "French (France)".
            bool tightenToolbar = currentCultureName.Contains("French") && DecreaseInstrumentToolbarSpacing;
            ViewContainer viewContainer = new ViewContainer(DecreaseInstrumentToolbarSpacing, tightenToolbar)
            {
                MaximizeButton = { Visibility = MaximizeButtonVisibility },
                AdvancedSettingsMenu = { Visibility = AdvancedSettingsMenuVisibility },
                RestoreButton = { Visibility = Visibility.Collapsed },
            };

            // A subclass may return null, in which case the advanced settings menu stays empty.
            ReadOnlyCollection<System.Windows.Controls.Control> advancedSettingsMenuItems = CollectAdvancedSettingsMenuItems();

            if (advancedSettingsMenuItems != null)
            {
                foreach (System.Windows.Controls.Control advancedSettingsMenuItem in advancedSettingsMenuItems)
                {
                    viewContainer.AdvancedSettingsMenu.Items.Add(advancedSettingsMenuItem);
                }
            }

            return viewContainer;
        }

        private void WaitStrategyInternal()
        {
            // A synchronous Invoke of an empty delegate at Background priority returns only after
            // queued dispatcher work of higher priority has run.
            Dispatcher.CurrentDispatcher.Invoke(() => { }, System.Windows.Threading.DispatcherPriority.Background);
        }

        private void ScheduleHardwareUpdateAfterDelayInternal(Action action, int delayInMilliseconds)
        {
            // A new timer is created on every call. ScheduleHardwareUpdateAfterDelay calls this
            // only when no action is pending.
            TimerInternal = new DispatcherTimer { Interval = new TimeSpan(0, 0, 0, 0, delayInMilliseconds) };

            TimerInternal.Tick +=
                (o, e) =>
                {
                    // A DispatcherTimer keeps ticking at its interval until it is stopped. The
                    // delegator passed in stops it through CancelScheduledHardwareUpdateInternal.
                    action();
                };

            TimerInternal.Start();
        }

        private void CancelScheduledHardwareUpdateInternal()
        {
            if (TimerInternal != null)
            {
                TimerInternal.Stop();
                TimerInternal = null;
            }
        }

        #endregion

        public InstrumentController(TInstrumentType instrument)
        {
            Instrument = instrument;
            // Registering as both observers lets the instrument call back into the On methods and
            // OnChangeAttributes below.
            Instrument.StateObserver = this;
            Instrument.AttributeObserver = this;
        }

        public abstract Visibility MaximizeButtonVisibility { get; }

        public abstract Visibility AdvancedSettingsMenuVisibility { get; }

        protected abstract ReadOnlyCollection<System.Windows.Controls.Control> CollectAdvancedSettingsMenuItems();

        public abstract InstrumentView InstrumentView { get; }

        public abstract void InitializeComponentsInternal();

        protected abstract void CollectMainAttributesAndEventsLists(
            out AttributeActionList attributeActionList, out EventCommandList eventCommandList);

        protected virtual bool DecreaseInstrumentToolbarSpacing
        {
            get { return false; }
        }

        public ViewContainer Container { get; private set; }

        public event EventHandler InstrumentErrored;

        public bool InstrumentIsErrored { get { return Instrument.IsErrored; } }
        public IInstrument IInstrument
        {
            get { return Instrument; }
        }

        public TInstrumentType Instrument { get; private set; }

        /// <summary>
        /// Reads the instrument's current name value, which Initialize passes to
        /// Container.SetContent together with the view.
        /// </summary>
        public string Name { get { return Instrument.Name.CurrentValue; } }

        void IController.InitializeHandlers()
        {
            AttributeActionList customAttributesList;
            EventCommandList customEventsList;
            // The subclass lists are fetched first, but the general instrument-mode handler enters
            // the main list before them. The main lists are added to the active lists only after
            // both are filled.
            CollectMainAttributesAndEventsLists(out customAttributesList, out customEventsList);

            CollectGeneralAttributesAndEventsInternal();

            mainAttributeActionList.Add(customAttributesList);
            mainEventCommandList.Add(customEventsList);

            activeAttributeActionList.Add(mainAttributeActionList);
            activeEventCommandList.Add(mainEventCommandList);
        }

        void IFeatureChangeNotifier.AddHandlers(
            AttributeActionList attributeActionList,
            EventCommandList eventCommandList)
        {
            activeAttributeActionList.Add(attributeActionList);
            activeEventCommandList.Add(eventCommandList);

            // When events are registered, the forced UI refresh runs inside an EventRegistrarGate
            // on the active event list; otherwise it runs directly.
            if (EventsAreRegistered)
            {
                using (new EventRegistrarGate(activeEventCommandList))
                {
                    attributeActionList.ForceUpdateUI();
                }
            }
            else
            {
                attributeActionList.ForceUpdateUI();
            }
        }

        void IFeatureChangeNotifier.RemoveHandlers(
            AttributeActionList attributeActionList,
            EventCommandList eventCommandList)
        {
            // Removal only detaches the given lists and does not refresh the UI.
            activeAttributeActionList.Remove(attributeActionList);
            activeEventCommandList.Remove(eventCommandList);
        }

        public void Initialize()
        {
            // Container is created before components and handlers are set up, because the
            // instrument-mode handler and OnError both use it.
            Container = CreateViewContainerInternal();
            Container.SetContent(InstrumentView.ViewInternal, Name);

            InitializeComponentsInternal();

            ((IController) this).InitializeHandlers();
        }

        public virtual void Close()
        {
            // Only the active lists are cleared here; the main list fields are not touched.
            activeAttributeActionList.Clear();
            activeEventCommandList.Clear();
        }

        /// <summary>
        /// Stays non-null until the first OnQueryConfiguration. While it is non-null, attribute
        /// changes gather here instead of being dispatched, and the set drops duplicates, so each
        /// attribute is notified once on flush.
        /// </summary>
        private HashSet<IAttribute> deferredAttributesSet = new HashSet<IAttribute>();

        public virtual void OnChangeAttributes(IInstrument instrument, ReadOnlyCollection<IAttribute> attributes)
        {
            if (deferredAttributesSet != null)
            {
                deferredAttributesSet.AddRange(attributes);
            }
            else
            {
                using (new EventRegistrarGate(activeEventCommandList))
                {
                    activeAttributeActionList.NotifyAttributeObservers(attributes);
                }
            }
        }

        public virtual void OnInitialize(IInstrument instrument) { }

        public virtual void OnStart(IInstrument instrument) { }

        public virtual void OnStop(IInstrument instrument) { }

        public virtual void OnQueryConfiguration(IInstrument instrument)
        {
            if (deferredAttributesSet != null)
            {
                // The set is copied to a list before the field is nulled, so the
                // OnChangeAttributes call below dispatches instead of buffering again. Later
                // queries find the field null and do nothing.
                var attributes = new ReadOnlyCollection<IAttribute>(deferredAttributesSet.ToList());
                deferredAttributesSet = null;

                OnChangeAttributes(instrument, attributes);
            } 
        }

        public virtual void OnUpdateConfiguration(IInstrument instrument) { }

        public virtual void OnClose(IInstrument instrument) { }

        /// <summary>
        /// Description: Method is invoked when instrument enters an erroneous state
        /// </summary>
        public virtual void OnError(IInstrument instrument)
        {
            // The views are disabled before InstrumentErrored is raised, so subscribers already
            // see the container disabled.
            DisableInstrumentViewsInternal();
            MarkInstrumentAsErroredInternal();
            if (InstrumentErrored != null)
            {
                InstrumentErrored(this, EventArgs.Empty);
            }
        }

        public virtual void OnWait(IInstrument instrument)
        {
            WaitStrategyInternal();
        }

        public virtual void OnExportData(IInstrument instrument)
        {
            throw new NotImplementedException();
        }

        public virtual void OnLoadConfiguration(IInstrument instrument)
        {
            throw new NotImplementedException();
        }

        public virtual void OnReset(IInstrument instrument)
        {
            throw new NotImplementedException();
        }

        public virtual void OnSaveConfiguration(IInstrument instrument)
        {
            throw new NotImplementedException();
        }

        public bool EventsAreRegistered
        {
            get
            {
                return activeEventCommandList.EventsAreRegistered;
            }
        }

        public void ScheduleHardwareUpdateAfterDelay()
        {
            // The default update calls UpdateHardwareWithAction with an empty action and false.
            Action updateHardware =
                () =>
                Instrument.UpdateHardwareWithAction(() => { }, false);

            ScheduleHardwareUpdateAfterDelay(updateHardware);
        }

        protected void ScheduleHardwareUpdateAfterDelay(Action action)
        {
            // Calls within the 30 ms window replace the pending action without restarting the
            // timer, so only the last one runs, about 30 ms after the first call. For example,
            // calls at 0, 10 and 20 ms run only the third action, at around 30 ms.
            if (updateHardwareDelayedAction == null)
            {
                Action delegatorToAction = () =>
                    {
                        // The field is read at tick time, so the most recently stored action runs.
                        // Clearing it afterwards lets the next call start a new timer.
                        updateHardwareDelayedAction();
                        updateHardwareDelayedAction = null;
                        CancelScheduledHardwareUpdateInternal();
                    };

                ScheduleHardwareUpdateAfterDelayInternal(delegatorToAction, HardwareUpdateDelayInMilliseconds);
            }

            updateHardwareDelayedAction = action;
        }

        #region IEventCollector

        AttributeActionList IController.MainAttributeActionList { get { return mainAttributeActionList; } }

        EventCommandList IEventCollector.MainEventCommandList { get { return mainEventCommandList; } }

        #endregion

        private void DisableInstrumentViewsInternal()
        {
            Container.IsEnabled = false;
            // Opacity 0.2 dims the advanced settings menu along with disabling the container.
            Container.AdvancedSettingsMenu.Opacity = 0.2;
        }

        private void MarkInstrumentAsErroredInternal()
        {
        }
    }
}
