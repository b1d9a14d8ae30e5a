using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// Also a configuration storage observer, so implementations receive its notifications as well
    /// as exposing where saving may occur.
    /// </summary>
    internal interface IConfigurationStorageController : IConfigurationStorageObserver
    {
        /// <summary>
        /// The location of the file to which the configuration may be saved.
        /// </summary>
        StorageLocation Location { get; }

        /// <summary>
        /// The path of the file to which the configuration may be saved; the interpretation of this path is dependent upon the Location property.
        /// </summary>
        string Path { get; }
    }
}
