namespace NationalInstruments.SoftFrontPanel.Model
{
    public enum FirmwareUpdatePriority
    {
        Normal,

        /// <summary>Offered at every connection; the user cannot turn its notice off.</summary>
        Critical
    }
}
