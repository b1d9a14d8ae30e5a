namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>A channel computed sample by sample from two analog channels.</summary>
    public partial interface IMsoAnalogMathChannel : IMsoAnalogChannel
    {
        IAnalogChannelSource FirstSource { get; }

        IAnalogChannelSource SecondSource { get; }

        IEnumAttribute<MathOperation> MathOperation { get; }
    }
}
