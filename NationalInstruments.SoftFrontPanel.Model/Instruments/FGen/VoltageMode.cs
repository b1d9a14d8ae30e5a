namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>How the amplitude and offset of the function generator are entered.</summary>
    public enum VoltageMode
    {
        /// <summary>Amplitude around an offset (the amplitude/offset control is linked).</summary>
        OffsetWithCenterReference,
        /// <summary>High and low levels against ground.</summary>
        HighAndLowLevelsWithGround
    }
}
