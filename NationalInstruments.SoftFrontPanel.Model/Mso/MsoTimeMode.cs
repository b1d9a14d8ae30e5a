namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>Whether the graph shows voltage against time or one channel against another.</summary>
    public enum MsoTimeMode
    {
        YT,
        XY,
        Main = YT,
        Normal = YT,
        Live = YT,
        Xy = XY,
        XYMode = XY
    }
}
