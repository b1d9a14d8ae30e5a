using System;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>A trigger delay in seconds with the smallest step the device resolves.</summary>
    public sealed class TriggerDelayAttribute : DoubleAttribute
    {
        public TriggerDelayAttribute(Action<IAttribute> changed, double minimum, double maximum, double minimumValueChange)
            : base(changed, 0, minimum, maximum, new AttributeUnits("s", MetricPrefix.Nano, MetricPrefix.Micro, MetricPrefix.Milli, MetricPrefix.None))
        {
            MinimumValueChange = minimumValueChange;
        }

        public double MinimumValueChange { get; }
    }
}
