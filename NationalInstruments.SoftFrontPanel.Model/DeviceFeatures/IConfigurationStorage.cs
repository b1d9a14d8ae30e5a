using System;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The configurations stored on the device.</summary>
    public partial interface IConfigurationStorage
    {
        IConfigurationStorageObserver Observer { get; set; }

        /// <summary>Gets the stored configurations as they are now.</summary>
        ConfigurationStorageInformation ConfigurationStorageInformation { get; }

        void DeleteConfiguration(Uri configuration);

        /// <summary>Renames a configuration; an invalid or used name is refused with <see cref="IConfigurationStorageObserver.OnError"/>.</summary>
        void RenameConfiguration(Uri configuration, Uri newConfiguration);
    }
}
