using System.Collections.ObjectModel;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>A test instrument whose device echoes the value written.</summary>
    public partial interface ILoopbackInstrument : IInstrument
    {
        ReadOnlyCollection<ILoopbackChannel> Channels { get; }
    }
}
