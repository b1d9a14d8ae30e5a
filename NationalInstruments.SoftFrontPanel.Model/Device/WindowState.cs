namespace NationalInstruments.SoftFrontPanel.Model
{
    public enum WindowState
    {
    }
}
