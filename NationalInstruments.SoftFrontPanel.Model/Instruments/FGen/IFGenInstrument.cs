using System.Collections.ObjectModel;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The function generator.</summary>
    public partial interface IFGenInstrument : IInstrument
    {
        ReadOnlyCollection<IFGenChannel> Channels { get; }

        /// <summary>Gets the file formats an arbitrary waveform is loaded from.</summary>
        ReadOnlyCollection<DataFormat> ArbitraryWaveformDataFormats { get; }

        /// <summary>Loads the arbitrary waveform of a channel from a file; an unreadable file is refused and reported.</summary>
        void LoadArbitraryWaveform(int channelIndex, string filePath);

        /// <summary>Brings the ranges that depend on other settings (e.g. the amplitude on the offset) up to date.</summary>
        void Refresh();
    }
}
