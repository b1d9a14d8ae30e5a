namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The analog inputs a single-channel trigger can watch.</summary>
    public enum TriggerTerminalName
    {
        Ch1,
        Ch2,
        Ch3,
        Ch4
    }
}
