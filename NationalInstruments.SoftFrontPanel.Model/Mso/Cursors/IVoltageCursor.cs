namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>A horizontal cursor line at a voltage of a channel.</summary>
    public partial interface IVoltageCursor : ICursor
    {
    }
}
