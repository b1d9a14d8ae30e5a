namespace NationalInstruments.SoftFrontPanel.Model
{
    public enum CursorTerminalName
    {
    }
}
