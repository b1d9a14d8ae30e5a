namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The country whose rules the radio follows; it sets the allowed channels.</summary>
    public enum WirelessCountryCode
    {
        Unspecified,
        UnitedStates,
        Canada,
        Germany,
        France,
        UnitedKingdom,
        Japan,
        China
    }
}
