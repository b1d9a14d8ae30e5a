namespace NationalInstruments.SoftFrontPanel.Model
{
    public partial interface IDisplaySettings
    {
        IEnumAttribute<MsoTimeMode> TimeMode { get; }

        IEnumAttribute<MsoDisplayMode> DisplayMode { get; }

        IBooleanAttribute PersistenceEnabled { get; }

        IEnumAttribute<PersistenceDuration> PersistenceDuration { get; }

        /// <summary>Gets whether the persisted waveforms stay as they are (while stopped or panning).</summary>
        IBooleanAttribute FreezePersistence { get; }

        /// <summary>Gets or sets true to clear the waveforms; it reads false again once done.</summary>
        IBooleanAttribute ClearDisplay { get; }

        /// <summary>Gets or sets true to clear the persisted waveforms; it reads false again at the next acquisition.</summary>
        IBooleanAttribute ClearPersistence { get; }

        /// <summary>Gets the number of triggered acquisitions per second.</summary>
        IDoubleAttribute RecordRate { get; }

        /// <summary>Gets the number of waveforms shown per second.</summary>
        IDoubleAttribute FrameRate { get; }

        /// <summary>Gets whether the record and frame rates are shown.</summary>
        IBooleanAttribute FrameRateEnabled { get; }

        /// <summary>Gets the height of the graph in pixels.</summary>
        IIntegerAttribute GraticuleHeight { get; }

        /// <summary>Gets how the display follows the acquisition.</summary>
        MonitorMode MonitorMode { get; }
    }
}
