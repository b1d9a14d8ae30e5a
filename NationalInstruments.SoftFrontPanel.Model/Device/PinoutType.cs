namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The pinout diagrams of the device.</summary>
    public enum PinoutType
    {
        Mso,
        Oscilloscope = Mso,
        FGen,
        FunctionGenerator = FGen,

        /// <summary>The FGen diagram, which shows the output impedance.</summary>
        OutputImpedance = FGen,
        PowerSupply,

        /// <summary>The power supply diagram that the power supply's menu shows.</summary>
        Device = PowerSupply,
        Digital,
        GpioPinout = Digital,
        DmmDcVoltage,
        DmmDirectVoltage,
        DmmAcVoltage,
        DmmTwoWireResistance,
        DmmResistance = DmmTwoWireResistance,
        DmmCurrentAmp,
        DmmCurrentMilliAmp,
        DmmDcCurrent = DmmCurrentMilliAmp,
        DmmDiode,
        DmmTemperature
    }
}
