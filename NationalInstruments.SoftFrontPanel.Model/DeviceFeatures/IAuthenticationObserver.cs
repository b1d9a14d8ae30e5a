namespace NationalInstruments.SoftFrontPanel.Model
{
    public partial interface IAuthenticationObserver
    {
        /// <summary>Credentials are needed: fill <paramref name="information"/>, then call <see cref="IAuthentication.RetryAuthentication"/>.</summary>
        void OnAuthenticate(IAuthentication authentication, IAuthenticationInformation information);

        void OnAuthenticationCanceled(IAuthentication authentication);

        void OnAuthenticationError(IAuthentication authentication, string message);
    }
}
