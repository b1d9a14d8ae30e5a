using System.Collections.ObjectModel;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The file names of the configurations stored on the device and how many it can hold.</summary>
    public sealed class ConfigurationStorageInformation
    {
        internal ConfigurationStorageInformation(uint capacity, ReadOnlyCollection<string> storedConfigurations)
        {
            Capacity = capacity;
            StoredConfigurations = storedConfigurations;
        }

        public uint Capacity { get; }

        public ReadOnlyCollection<string> StoredConfigurations { get; }

        public int Count => StoredConfigurations.Count;
    }
}
