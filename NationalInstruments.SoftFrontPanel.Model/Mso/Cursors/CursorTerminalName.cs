namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>
    /// What a cursor is placed on. Analog channels come first, in order (the value is the channel index);
    /// reference and XY channels are consecutive from their first member. The math channel is Math1, the FFT
    /// Math2 and a software bus DigitalChannel7, so that the user interface's tables by terminal hold them.
    /// </summary>
    public enum CursorTerminalName
    {
        Analog0,
        Analog1,
        Analog2,
        Analog3,
        Reference0,
        Reference1,
        Reference2,
        Reference3,
        Math0,
        Math1,
        Math2,
        XYChannel1,
        DigitalChannel0,
        DigitalChannel1,
        DigitalChannel2,
        DigitalChannel3,
        DigitalChannel4,
        DigitalChannel5,
        DigitalChannel6,
        DigitalChannel7,
        AuxiliaryName,
        CalibrationName,
        Ext,
        GPIO0,
        GPIO1,
        GPIO2,
        GPIO3,

        AnalogChannel1 = Analog0,
        AnalogChannel2 = Analog1,
        AnalogChannel3 = Analog2,
        AnalogChannel4 = Analog3,
        Ch0Name = Analog0,
        Ch1Name = Analog1,
        Ch2Name = Analog2,
        Ch3Name = Analog3,
        Ch1 = Analog0,
        Ch2 = Analog1,
        Ch3 = Analog2,
        Ch4 = Analog3,
        FirstAnalogReferenceChannel = Reference0,
        Ref1 = Reference0,
        Ref2 = Reference1,
        Ref3 = Reference2,
        Ref4 = Reference3,
        AnalogMath = Math1,
        MathFft = Math2,
        AnalogFft = MathFft,

        /// <summary>The frequency-domain (FFT) terminal.</summary>
        Math = MathFft,
        XYMath = XYChannel1,

        /// <summary>The voltage-domain terminal: the X axis of the XY channel is in volts.</summary>
        ArbFunctionGenerator = XYChannel1,
        D0 = DigitalChannel0,
        D1 = DigitalChannel1,
        D2 = DigitalChannel2,
        D3 = DigitalChannel3,
        D4 = DigitalChannel4,
        D5 = DigitalChannel5,
        D6 = DigitalChannel6,
        D7 = DigitalChannel7,
        SoftwareBus = DigitalChannel7,
        PortZero = DigitalChannel0,
        PortOne = DigitalChannel1,
        PortTwo = DigitalChannel2,
        PortThree = DigitalChannel3,
        LogicAnalyzerClocks = DigitalChannel4,
        LogicAnalyzerGeneralPurposeInputOutput = DigitalChannel5,
        LogicAnalyzerMisc = DigitalChannel6,
        DigitalBus = SoftwareBus
    }
}
