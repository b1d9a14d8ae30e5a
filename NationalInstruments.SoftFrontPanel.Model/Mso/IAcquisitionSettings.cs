namespace NationalInstruments.SoftFrontPanel.Model
{
    public partial interface IAcquisitionSettings
    {
        IEnumAttribute<MsoSampleMode> SampleMode { get; }

        /// <summary>Gets the number of acquisitions averaged in <see cref="MsoSampleMode.Averaging"/>.</summary>
        IEnumAttribute<AveragingMode> AveragingMode { get; }

        /// <summary>Gets or sets true to restart the average.</summary>
        IBooleanAttribute ClearAveraging { get; }

        /// <summary>Gets the intensity of the digital phosphor display in percent.</summary>
        IIntegerAttribute DigitalPhosphorGamma { get; }
    }
}
