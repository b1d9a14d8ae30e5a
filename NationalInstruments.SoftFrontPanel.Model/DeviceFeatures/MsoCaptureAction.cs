namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>What smart capture does on its event.</summary>
    public enum MsoCaptureAction
    {
        /// <summary>Saves a screenshot and the data of the visible instruments.</summary>
        SaveImageAndGenerateReport,

        /// <summary>Only reports the event.</summary>
        GenerateReportOnly
    }
}
