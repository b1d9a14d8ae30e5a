namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>Auto acquires without a trigger too; Normal waits for one.</summary>
    public enum TriggerMode
    {
        Auto,
        Normal
    }
}
