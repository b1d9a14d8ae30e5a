using System;
using System.Collections.ObjectModel;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>Who controls an instrument and how it runs.</summary>
    public enum MonitorMode
    {
        Local,
        Remote,
        Monitor,
        Monitoring,
        Calibrate,
        Continuous,
        Digital,
        Interactive,
        InteractiveWatch,
        Measure,
        MixedSignal,
        Normal,
        SingleAcquisition,
        Stopped,
        VirtualInstrument,

        /// <summary>The MSO acquires: it is online, shows measurement indicators and its waveforms can be captured as references.</summary>
        Online = Normal,
        GraphicalMonitor = Normal
    }

    /// <summary>Told of the life of an instrument.</summary>
    public interface IInstrumentStateObserver
    {
        void OnStart(IInstrument instrument);

        void OnStop(IInstrument instrument);

        /// <summary>The instrument has read its configuration from the device.</summary>
        void OnQueryConfiguration(IInstrument instrument);

        void OnClose(IInstrument instrument);

        /// <summary>The instrument has lost its hardware or failed to use it.</summary>
        void OnError(IInstrument instrument);

        /// <summary>The instrument waits for the device; the observer may let its user interface run.</summary>
        void OnWait(IInstrument instrument);

    }

    /// <summary>Told, once per batch, of the attributes of an instrument that changed.</summary>
    public interface IInstrumentAttributeObserver
    {
        void OnChangeAttributes(IInstrument instrument, ReadOnlyCollection<IAttribute> attributes);
    }

    public interface IInstrument
    {
        IStringAttribute Name { get; }

        IEnumAttribute<MonitorMode> InstrumentMode { get; }

        /// <summary>Gets whether the instrument has lost its hardware (see <see cref="IInstrumentStateObserver.OnError"/>).</summary>
        bool IsErrored { get; }

        IInstrumentStateObserver StateObserver { get; set; }

        IInstrumentAttributeObserver AttributeObserver { get; set; }

        /// <summary>
        /// Runs <paramref name="action"/>, which sets attributes, writes the settings to the hardware, then tells
        /// the attribute observer once of all attributes that changed.
        /// </summary>
        /// <param name="skipIfInstrumentMissing">
        /// When the hardware is lost: true does nothing; false still runs the action and tells the observer.
        /// </param>
        void UpdateHardwareWithAction(Action action, bool skipIfInstrumentMissing = true);
    }

    /// <summary>What all channels of all instruments have.</summary>
    public interface IChannel
    {
        IStringAttribute Name { get; }

        /// <summary>Gets the name the user gives the channel.</summary>
        IStringAttribute NameAlias { get; }

        IBooleanAttribute Enabled { get; }

        bool SupportsAveraging { get; }

        bool SupportsPersistence { get; }
    }
}
