namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>Calls on <see cref="AuthenticationController"/> what it implements of <see cref="IAuthenticationController"/>.</summary>
    internal static class AuthenticationControllerExtensions
    {
        /// <summary>Shows the credentials dialog and passes what the user enters to the model.</summary>
        public static void PromptForAuthenticationCredentials(this AuthenticationController controller)
        {
            ((IAuthenticationController)controller).PromptForAuthenticationCredentials();
        }
    }
}
