/*
 * An analog level trigger that also selects the edge and the hysteresis to use.
 */
namespace NationalInstruments.SoftFrontPanel.Model
{
    public partial interface IEdgeTriggerChannelSource : ISingleChannelTriggerSource
    {
        IEnumAttribute<TriggerEdge> Edge { get; }

        IEnumAttribute<TriggerHysteresis> EdgeHysteresis { get; }
    }
}
