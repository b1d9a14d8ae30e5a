namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>A cross-hair cursor: a time and a voltage (a track cursor's voltage follows the waveform).</summary>
    public partial interface IManualCursor : ICursor
    {
        /// <summary>Gets the time in seconds from the trigger (the frequency on an FFT, the X voltage on XY).</summary>
        IDoubleAttribute Time { get; }

        void UpdateTime(double time);

        void UpdateFrequency(double frequency);
    }
}
