using System.Collections.ObjectModel;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The programmable power supply with its outputs +6V, +25V and -25V.</summary>
    public partial interface IVpsInstrument : IInstrument
    {
        ReadOnlyCollection<IVpsChannel> Channels { get; }

        void EnableAllChannels();

        void DisableAllChannels();
    }
}
