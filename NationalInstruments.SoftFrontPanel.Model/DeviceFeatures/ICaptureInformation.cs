namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>A capture that smart capture made.</summary>
    public partial interface ICaptureInformation
    {
        MsoCaptureAction CaptureAction { get; }

        /// <summary>Gets the file name of the screenshot, or empty.</summary>
        string Filename { get; }
    }
}
