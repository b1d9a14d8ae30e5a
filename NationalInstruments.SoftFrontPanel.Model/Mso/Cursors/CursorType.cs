namespace NationalInstruments.SoftFrontPanel.Model
{
    public enum CursorType
    {
    }
}
