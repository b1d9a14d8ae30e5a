namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The kinds of cursor pairs.</summary>
    public enum CursorType
    {
        /// <summary>Vertical lines on a waveform; the value of the waveform at each line is shown.</summary>
        Time,

        /// <summary>Horizontal lines at voltages.</summary>
        Voltage,

        /// <summary>Cross-hairs that follow a waveform.</summary>
        Track,

        /// <summary>Cross-hairs placed freely.</summary>
        Manual
    }
}
