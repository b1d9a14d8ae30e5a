namespace NationalInstruments.SoftFrontPanel.Model
{
    public enum TriggerTerminalName
    {
    }
}
