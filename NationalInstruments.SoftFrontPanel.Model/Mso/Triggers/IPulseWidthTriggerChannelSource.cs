namespace NationalInstruments.SoftFrontPanel.Model
{
    public partial interface IPulseWidthTriggerChannelSource : ISingleChannelTriggerSource
    {
        IEnumAttribute<PulseWidthPolarity> Polarity { get; }

        IEnumAttribute<PulseWidthComparisonMode> ComparisonMode { get; }

        /// <summary>Gets the width limit in seconds (the lower one for ranges).</summary>
        IDoubleAttribute LimitOne { get; }

        /// <summary>Gets the upper width limit of the range modes, in seconds.</summary>
        IDoubleAttribute LimitTwo { get; }
    }
}
