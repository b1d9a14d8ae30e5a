/*
 * Told when a stored configuration was renamed or deleted, or, with a message, why a rename was
 * refused.
 */
namespace NationalInstruments.SoftFrontPanel.Model
{
    public partial interface IConfigurationStorageObserver
    {
        void OnRenameConfiguration(IConfigurationStorage configurationStorage);

        void OnDeleteConfiguration(IConfigurationStorage configurationStorage);

        void OnError(IConfigurationStorage configurationStorage, string message);
    }
}
