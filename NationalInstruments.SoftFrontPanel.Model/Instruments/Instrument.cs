using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>
    /// Base of the instruments. A concrete instrument creates its attributes with <see cref="OnAttributeChanged"/>
    /// as their callback, writes its settings to the hardware in <see cref="ApplySettings"/> and pushes data read
    /// from the device with <see cref="UpdateFromDevice"/>. Attribute changes are told to the
    /// <see cref="AttributeObserver"/> once per batch; a change outside a batch is told at once.
    /// </summary>
    public abstract partial class Instrument : IInstrument
    {
        private readonly List<IAttribute> changedAttributes = new List<IAttribute>();
        private readonly List<IAttribute> ownAttributes = new List<IAttribute>();
        private bool configurationTold;
        private SynchronizationContext context;
        private IInstrumentAttributeObserver attributeObserver;
        private int batchDepth;

        protected Instrument(string name)
        {
            Name = new StringAttribute(OnAttributeChanged, name) { Access = AttributeAccess.ReadOnly };
            InstrumentMode = new EnumAttribute<MonitorMode>(OnAttributeChanged, MonitorMode.Local,
                Enum.GetValues<MonitorMode>().Distinct().Select(mode => (mode, mode.ToString())).ToArray()) { Access = AttributeAccess.ReadOnly };
        }

        public StringAttribute Name { get; }

        public EnumAttribute<MonitorMode> InstrumentMode { get; }

        IStringAttribute IInstrument.Name => Name;

        IEnumAttribute<MonitorMode> IInstrument.InstrumentMode => InstrumentMode;

        public bool IsErrored { get; private set; }

        public IInstrumentStateObserver StateObserver { get; set; }

        /// <summary>Gets or sets the attribute observer; device data is told on the thread that sets it.</summary>
        public IInstrumentAttributeObserver AttributeObserver
        {
            get => attributeObserver;
            set
            {
                attributeObserver = value;
                context = SynchronizationContext.Current;
            }
        }

        public void UpdateHardwareWithAction(Action action, bool skipIfInstrumentMissing = true)
        {
            if (IsErrored && skipIfInstrumentMissing)
            {
                return;
            }
            InBatch(() =>
            {
                action();
                if (!IsErrored)
                {
                    ApplySettings();
                }
            });
        }

        /// <summary>
        /// Writes the settings held by the attributes to the hardware; values the hardware coerced may be written
        /// back with <see cref="ValueAttribute{T}.Update"/> and are told in the same batch.
        /// </summary>
        protected abstract void ApplySettings();

        /// <summary>
        /// Runs <paramref name="update"/>, which writes values read from the device into attributes (with
        /// <see cref="ValueAttribute{T}.Update"/>), as one batch; called from another thread, it runs on the thread
        /// that set the <see cref="AttributeObserver"/>.
        /// </summary>
        protected void UpdateFromDevice(Action update)
        {
            if (context != null && SynchronizationContext.Current != context)
            {
                context.Post(_ => InBatch(update), null);
                return;
            }
            InBatch(update);
        }

        /// <summary>Marks the hardware as lost and tells the state observer.</summary>
        protected void ReportError()
        {
            IsErrored = true;
            StateObserver?.OnError(this);
        }

        /// <summary>Keeps an attribute whose callback is <see cref="OnAttributeChanged"/>.</summary>
        internal void Own(IAttribute attribute) => ownAttributes.Add(attribute);

        /// <summary>
        /// Tells, the first time, all attributes as changed so that the observer shows the whole configuration;
        /// unavailable ones first, so that a control shared by several attributes ends with the available one.
        /// </summary>
        private void TellConfigurationOnce()
        {
            if (!configurationTold)
            {
                configurationTold = true;
                InBatch(() => ownAttributes.OrderBy(attribute => attribute.Available).ToList().ForEach(OnAttributeChanged));
            }
        }

        /// <summary>The callback of the attributes of this instrument and of its channels.</summary>
        protected internal void OnAttributeChanged(IAttribute attribute)
        {
            if (!changedAttributes.Contains(attribute))
            {
                changedAttributes.Add(attribute);
            }
            if (batchDepth == 0)
            {
                NotifyChanges();
            }
        }

        private void InBatch(Action action)
        {
            batchDepth++;
            try
            {
                action();
            }
            finally
            {
                if (--batchDepth == 0)
                {
                    NotifyChanges();
                }
            }
        }

        private void NotifyChanges()
        {
            if (changedAttributes.Count == 0)
            {
                return;
            }
            var attributes = changedAttributes.ToList().AsReadOnly();
            changedAttributes.Clear();
            attributeObserver?.OnChangeAttributes(this, attributes);
        }
    }
}
