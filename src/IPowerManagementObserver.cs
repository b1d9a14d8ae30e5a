/*
 * Observer callbacks invoked on suspend and on resume.
 */
namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal interface IPowerManagementObserver
    {
        void OnSuspend();
        void OnResume();
    }
}
