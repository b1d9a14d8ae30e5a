namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>Whether a search at connection tells of a firmware update.</summary>
    public enum NotificationMode
    {
        Notify,
        RemindMeLater,
        Disable
    }
}
