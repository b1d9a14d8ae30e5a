namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>A range of the DMM: automatic, or a fixed full scale.</summary>
    public enum DmmRange
    {
        Auto,
        /// <summary>Automatic among the current ranges of the low-current input (up to 1 A).</summary>
        AutoLowCurrent,
        Range100mV,
        Range1V,
        Range5V,
        Range10V,
        Range100V,
        Range265V,
        Range300V,
        Range10mA,
        Range100mA,
        Range1A,
        Range10A,
        Range100Ohm,
        Range1kOhm,
        Range10kOhm,
        Range100kOhm,
        Range1MOhm,
        Range10MOhm,
        Range100MOhm
    }
}
