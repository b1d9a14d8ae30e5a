namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>
    /// The measurement of the DMM. Each measurement type has a requested range (set by the user) and an actual range
    /// (the one in use; auto range picks it from the value); only those of the current type are available.
    /// </summary>
    public partial interface IDmmChannel : IChannel
    {
        IEnumAttribute<DmmMeasurementType> MeasurementType { get; }

        /// <summary>Gets the reading, less the null reference value while null offset is on; NaN past the range.</summary>
        IDoubleAttribute MeasurementValue { get; }

        /// <summary>Gets whether the settings changed since the last reading.</summary>
        IBooleanAttribute WaitingForNewMeasurement { get; }

        IEnumAttribute<DmmNullOffset> NullOffset { get; }

        /// <summary>Gets the reading stored when null offset was turned on; available while it is on.</summary>
        IDoubleAttribute NullReferenceValue { get; }

        /// <summary>Gets the input impedance of the voltage input; available for DC voltage.</summary>
        IEnumAttribute<DmmInputImpedance> InputImpedance { get; }

        /// <summary>Gets the pinout showing how to connect the current measurement.</summary>
        IEnumAttribute<PinoutType> ConnectionDiagram { get; }

        /// <summary>Gets whether the continuity measurement finds the inputs connected.</summary>
        IBooleanAttribute ConnectionIsContinuous { get; }

        IEnumAttribute<DmmRange> RequestedDCVoltageRange { get; }

        IEnumAttribute<DmmRange> RequestedACVoltageRange { get; }

        IEnumAttribute<DmmRange> RequestedDCCurrentRange { get; }

        IEnumAttribute<DmmRange> RequestedACCurrentRange { get; }

        IEnumAttribute<DmmRange> RequestedResistanceRange { get; }

        IEnumAttribute<DmmRange> RequestedDiodeRange { get; }

        IEnumAttribute<DmmRange> RequestedContinuityRange { get; }

        IEnumAttribute<DmmRange> ActualDCVoltageRange { get; }

        IEnumAttribute<DmmRange> ActualACVoltageRange { get; }

        IEnumAttribute<DmmRange> ActualDCCurrentRange { get; }

        IEnumAttribute<DmmRange> ActualACCurrentRange { get; }

        IEnumAttribute<DmmRange> ActualResistanceRange { get; }

        IEnumAttribute<DmmRange> ActualDiodeRange { get; }

        IEnumAttribute<DmmRange> ActualContinuityRange { get; }

        /// <summary>Turns null offset on (storing the current reading as the reference) or off.</summary>
        void UpdateNullOffset(DmmNullOffset nullOffset);

        void UpdateRequestedDCVoltageRange(DmmRange range);

        void UpdateRequestedACVoltageRange(DmmRange range);

        void UpdateRequestedDCCurrentRange(DmmRange range);

        void UpdateRequestedACCurrentRange(DmmRange range);

        void UpdateRequestedResistanceRange(DmmRange range);

        void UpdateRequestedDiodeRange(DmmRange range);
    }
}
