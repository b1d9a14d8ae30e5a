/*
 * Two aliases share values, so Enum.GetValues yields Immediate and Pattern twice.
 */
namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The kinds of trigger.</summary>
    public enum TriggerType
    {
        Immediate,
        ImmediateTrigger = Immediate,
        Edge,
        PulseWidth,
        Glitch,
        Pattern,
        MsoDigitalPattern = Pattern,
        Unknown
    }
}
