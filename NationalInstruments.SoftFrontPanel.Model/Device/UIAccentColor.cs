namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The accent colors of the user interface, by their key in the accent color resources.</summary>
    public enum UIAccentColor
    {
        Blue
    }
}
