/*
 * Declares one contract: a request to prompt for authentication credentials.
 */
namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal interface IAuthenticationController
    {
        void PromptForAuthenticationCredentials();
    }
}
