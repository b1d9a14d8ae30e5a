using System;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>A stored waveform: taken from a channel or loaded from a file, shown beside the live channels.</summary>
    public partial interface IMsoAnalogReferenceChannel : IMsoAnalogChannel
    {
        /// <summary>Gets the channel the waveform was stored from (unavailable when loaded from a file or empty).</summary>
        IEnumAttribute<AnalogChannelName> SourceChannel { get; }

        IStringAttribute SourceChannelDisplayName { get; }

        /// <summary>Gets the file the waveform was loaded from (unavailable otherwise).</summary>
        IStringAttribute SourceFileName { get; }

        IDateTimeAttribute DateTimeAtStorage { get; }

        IDoubleAttribute MsoSampleRate { get; }

        IDoubleAttribute OriginalVoltsPerDivision { get; }

        IDoubleAttribute OriginalVerticalDivisionsOffset { get; }

        void StoreFromChannel(AnalogChannelName channel, IMsoInstrument instrument);

        void SaveToUri(Uri uri);

        /// <summary>Loads a waveform saved by <see cref="SaveToUri"/>; false, and nothing changes, when the file cannot be read.</summary>
        bool LoadFromUri(Uri uri);

        void ClearReferenceChannel();
    }
}
