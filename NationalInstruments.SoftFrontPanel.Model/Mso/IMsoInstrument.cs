using System;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The mixed-signal oscilloscope.</summary>
    public partial interface IMsoInstrument : IInstrument
    {
        IScope Scope { get; }

        ITiming Timing { get; }

        IDisplaySettings DisplaySettings { get; }

        /// <summary>Gets whether an auto setup is running.</summary>
        IBooleanAttribute AutoSetup { get; }

        /// <summary>Gets whether the trigger lies before the start of the record.</summary>
        bool IsTriggerBeforeAcquisition { get; }

        /// <summary>Like <see cref="IInstrument.UpdateHardwareWithAction"/>, restarting averaging and persistence as asked.</summary>
        void UpdateHardwareWithAction(Action action, bool clearAveraging, bool clearPersistence, bool skipIfInstrumentMissing = true);

        /// <summary>Scales the channels to their signals and sets the timebase to show a few periods.</summary>
        void DoAutoSetup();

        void UpdateScopeSampleMode(MsoSampleMode sampleMode);

        void UpdateTimeMode(MsoTimeMode timeMode);

        /// <summary>Shows the last acquisition again with the current display, cursor and measurement settings.</summary>
        void Refresh();

        /// <summary>Tells that the displayed window moved or zoomed; the waveforms follow it.</summary>
        void WindowIsChanging(bool clearPersistence = false, bool updateTrigger = false);

        /// <summary>Gets the ranges, in divisions (hertz for the FFT), of the thumbnail, main, FFT and XY axes.</summary>
        void CalculateGraphAxisRange(double horizontalDivisionsOnScreen, out double thumbnailStart, out double thumbnailEnd,
            out double start, out double end, out double frequencyStart, out double frequencyEnd, out double xyStart, out double xyEnd);
    }
}
