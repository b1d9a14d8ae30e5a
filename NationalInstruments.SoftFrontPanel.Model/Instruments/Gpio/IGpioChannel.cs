using System.Collections.ObjectModel;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>A group of GPIO lines.</summary>
    public partial interface IGpioChannel : IChannel
    {
        ReadOnlyCollection<IGpioLine> Lines { get; }
    }
}
