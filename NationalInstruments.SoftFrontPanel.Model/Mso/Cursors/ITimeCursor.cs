using System.Collections.ObjectModel;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>A vertical cursor line at a time; its voltage is the waveform's value there.</summary>
    public partial interface ITimeCursor : ICursor
    {
        /// <summary>Gets the time in seconds from the trigger (the frequency in hertz on an FFT).</summary>
        IDoubleAttribute Time { get; }

        /// <summary>Gets the identifier of the software bus the cursor is on.</summary>
        IStringAttribute TerminalId { get; }

        /// <summary>Gets the states of the digital lines at the cursor.</summary>
        ReadOnlyCollection<DigitalState> DigitalStates { get; }

        void UpdateTime(double time);

        void UpdateFrequency(double frequency);

        void UpdateDigitalStates(ReadOnlyCollection<DigitalState> states);
    }
}
