namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The answer of the user to a request for credentials.</summary>
    public enum AuthenticationAction
    {
        Cancel,
        Ok
    }
}
