/*
 * The digital multimeter, seen through its read-only list of DMM channels.
 */
using System.Collections.ObjectModel;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The digital multimeter.</summary>
    public partial interface IDmmInstrument : IInstrument
    {
        ReadOnlyCollection<IDmmChannel> Channels { get; }
    }
}
