using NationalInstruments.VirtualBench;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The identity of a found device, read from the device itself (so a new name shows at once).</summary>
    internal sealed class DeviceInformation : IDeviceInformation
    {
        public DeviceInformation(VirtualBenchDevice hardware)
        {
            Hardware = hardware;
        }

        internal VirtualBenchDevice Hardware { get; }

        public string Name => Hardware.Name;

        public string SerialNumber => Hardware.SerialNumber;

        public string ProductType => "NI " + Hardware.ProductType;

        public bool IsSimulated => Hardware.IsSimulated;

        public bool IsUsb => Hardware.IsUsb;

        public string FirmwareVersion => Hardware.FirmwareVersion;
    }
}
