namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The slope of an edge.</summary>
    public enum TriggerEdge
    {
        Rising,
        Falling
    }
}
