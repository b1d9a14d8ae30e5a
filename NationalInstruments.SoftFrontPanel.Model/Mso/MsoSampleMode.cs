namespace NationalInstruments.SoftFrontPanel.Model
{
    public enum MsoSampleMode
    {
        /// <summary>Plain sampling.</summary>
        SignalSample,

        /// <summary>The minimum and maximum of each sample interval.</summary>
        PeakDetect,

        Averaging,

        /// <summary>Plain sampling drawn with intensity.</summary>
        DigitalPhosphor
    }
}
