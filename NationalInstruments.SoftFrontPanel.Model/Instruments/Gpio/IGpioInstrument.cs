using System.Collections.ObjectModel;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The digital I/O lines.</summary>
    public partial interface IGpioInstrument : IInstrument
    {
        ReadOnlyCollection<IGpioChannel> Channels { get; }

        /// <summary>Gets the signal sent to the external trigger connector.</summary>
        IEnumAttribute<BncTriggerSignalSource> SignalSource { get; }
    }
}
