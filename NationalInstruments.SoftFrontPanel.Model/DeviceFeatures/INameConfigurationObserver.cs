/*
 * Told the new device name once it is set, or why it was refused.
 */
namespace NationalInstruments.SoftFrontPanel.Model
{
    public partial interface INameConfigurationObserver
    {
        void OnUpdateName(INameConfiguration configuration, string newName);

        void OnErrorUpdatingName(INameConfiguration configuration, string error);
    }
}
