namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>A device job that may need the credentials of the device before it runs.</summary>
    public partial interface IAuthentication
    {
        IAuthenticationObserver AuthenticationObserver { get; set; }

        /// <summary>Checks the credentials the observer entered and runs the waiting job, asks again, or cancels it.</summary>
        void RetryAuthentication();
    }
}
