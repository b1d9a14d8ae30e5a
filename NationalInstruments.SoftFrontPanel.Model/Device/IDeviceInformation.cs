namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>What identifies a device before it is opened.</summary>
    public partial interface IDeviceInformation
    {
        string Name { get; }

        string SerialNumber { get; }

        /// <summary>Gets the product, e.g. "NI VB-8012".</summary>
        string ProductType { get; }

        /// <summary>Gets whether the device is a demo device.</summary>
        bool IsSimulated { get; }

        bool IsUsb { get; }

        string FirmwareVersion { get; }
    }
}
