namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The kinds of files the program reads and writes.</summary>
    public enum DataFormat
    {
        Configuration,
        TextualOrganization = Configuration,
        Picture,
        Image = Picture,
        MeasurementData,
        Csv = MeasurementData,
        Reference,
        WdmsFile = Reference,
        CDecimalText,
        CSignedInt16
    }
}
