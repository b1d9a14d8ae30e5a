namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The languages of the user interface; <see cref="System"/> follows the operating system.</summary>
    public enum Language
    {
        System,
        SystemDefault = System,
        English,
        French,
        German,
        GermanGermany = German,
        Japanese,
        Korean,
        ChineseSimplified
    }
}
