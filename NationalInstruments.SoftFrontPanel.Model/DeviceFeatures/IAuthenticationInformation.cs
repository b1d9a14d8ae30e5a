namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The request for credentials and the answer of the user.</summary>
    public partial interface IAuthenticationInformation
    {
        IStringAttribute Username { get; }

        IStringAttribute Password { get; }

        /// <summary>Gets why the credentials are needed.</summary>
        IStringAttribute Reason { get; }

        /// <summary>Gets the result of the last attempt (e.g. a wrong password).</summary>
        IStringAttribute Status { get; }

        IEnumAttribute<AuthenticationAction> Action { get; }
    }
}
