using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The digital part of the MSO: its lines, their acquisition and the software buses.</summary>
    public partial interface ILogicAnalyzer
    {
        /// <summary>Gets whether any digital signal is enabled.</summary>
        IBooleanAttribute Enabled { get; }

        IEnumAttribute<DigitalMenuItem> SupportedMenuItems { get; }

        /// <summary>Gets the lines of the device in groups (ports).</summary>
        ReadOnlyCollection<IMsoBus> HardwareBuses { get; }

        ReadOnlyCollection<ISoftwareBus> SoftwareBuses { get; }

        /// <summary>Gets all channels and software buses in display order, the top first.</summary>
        ReadOnlyCollection<IMsoDigitalSignal> DigitalSignals { get; }

        IReadOnlyDictionary<DigitalChannelName, int> IndexForDigitalChannelName { get; }

        /// <summary>Gets the requested sample rate in samples per second.</summary>
        IEnumAttribute<double> SampleRate { get; }

        /// <summary>Gets the number of samples of a record.</summary>
        IEnumAttribute<long> MaximumBufferSize { get; }

        /// <summary>Gets the voltage above which a line reads 1.</summary>
        IDoubleAttribute Threshold { get; }

        IDoubleAttribute ActualSampleRate { get; }

        IIntegerAttribute DecimationFactor { get; }

        /// <summary>Gets whether no more software buses can be added.</summary>
        IBooleanAttribute AreBusesExhausted { get; }

        ILogicAnalyzerObserver Observer { get; set; }

        void AddSoftwareBus(BusType busType);

        void RemoveSoftwareBus(ISoftwareBus bus);

        /// <summary>Enables or disables a signal as the user asks, turning the logic analyzer on if needed.</summary>
        void SetSignalEnabled(IMsoDigitalSignal signal, bool enabled);

        /// <summary>Turns the logic analyzer off, or on again with the signals the user had enabled.</summary>
        void ToggleAll();

        void ToggleSoftwareBusExpansion(ISoftwareBus bus);

        /// <summary>Puts the signals in the given display order; false if the order was already so.</summary>
        bool TryReorderSignals(ReadOnlyCollection<IMsoDigitalSignal> signalsInOrder);

        void MoveSignalToTop(IMsoDigitalSignal signal);

        /// <summary>Clears the persisted traces of the graph.</summary>
        void ClearPersistence();
    }
}
