namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The signal sent to the external trigger connector.</summary>
    public enum BncTriggerSignalSource
    {
        None,
        MsoTrigger,
        FGenStart
    }
}
