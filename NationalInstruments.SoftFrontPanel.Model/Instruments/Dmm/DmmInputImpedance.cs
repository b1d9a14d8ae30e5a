namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The input impedance of the DMM's voltage input.</summary>
    public enum DmmInputImpedance
    {
        TenMegaohms,
        TenGigaohms
    }
}
