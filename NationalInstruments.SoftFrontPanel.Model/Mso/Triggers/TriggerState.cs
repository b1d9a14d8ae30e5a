/*
 * Trigger gives display names only to Stop, Run and TriggerOnce.
 */
namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>Whether the instrument acquires.</summary>
    public enum TriggerState
    {
        Stop,
        Run,
        TriggerOnce,
        Triggered,
        Auto
    }
}
