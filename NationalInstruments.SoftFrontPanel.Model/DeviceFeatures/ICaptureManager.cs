namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>
    /// Smart capture: watches the oscilloscope's signals and, when they change after staying the same for the
    /// required time, saves a screenshot and the data into the output folder.
    /// </summary>
    public partial interface ICaptureManager
    {
        ICaptureManagerObserver Observer { get; set; }

        IBooleanAttribute Enabled { get; }

        IEnumAttribute<MsoCaptureAction> CaptureAction { get; }

        IEnumAttribute<MsoCaptureSignalSensitivity> SignalSensitivity { get; }

        IEnumAttribute<MsoCaptureRequiredStableTime> RequiredStableTime { get; }

        /// <summary>Gets the folder of the captures, as a URI.</summary>
        IStringAttribute OutputFolder { get; }

        IStringAttribute FilePrefix { get; }

        /// <summary>Gets the path of the next screenshot.</summary>
        string NextOutputDestination { get; }

        void UpdateEnabled(bool enabled);

        void UpdateCaptureAction(MsoCaptureAction action);

        void UpdateSignalSensitivity(MsoCaptureSignalSensitivity sensitivity);

        void UpdateRequiredStableTime(MsoCaptureRequiredStableTime requiredStableTime);

        void UpdateOutputFolder(string folder);

        void UpdateFilePrefix(string prefix);

        void UpdateFileIndex(long index);

        /// <summary>Captures now, whatever the signals.</summary>
        void ForceCapture();
    }
}
