namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>How long a drawn waveform persists.</summary>
    public enum PersistenceDuration
    {
        /// <summary>
        /// The declared order sets the underlying values 0 to 4, so reordering the members changes
        /// the stored values.
        /// </summary>
        OneSecond,
        TwoSeconds,
        FiveSeconds,
        TenSeconds,
        Infinite
    }
}
