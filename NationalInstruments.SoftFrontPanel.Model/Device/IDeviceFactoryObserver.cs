using System.Collections.ObjectModel;

namespace NationalInstruments.SoftFrontPanel.Model
{
    public partial interface IDeviceFactoryObserver
    {
        /// <summary>Gets whether this program runs from the device's own drive.</summary>
        bool ApplicationIsOnDevice { get; }

        void OnChangeAvailableDevices(IDeviceFactory deviceFactory, ReadOnlyCollection<IDeviceInformation> availableDevices);

        /// <summary>The device can be opened with <see cref="DeviceFactory.CreateDevice"/>.</summary>
        void OnCommunicateWithDevice(IDeviceFactory deviceFactory, IDeviceInformation information, object userData);

        void OnCreateDevice(IDeviceFactory deviceFactory, IDevice device, object userData);

        void OnRemoveDevice(IDeviceFactory deviceFactory, IDeviceInformation information, object userData);

        void OnError(IDeviceFactory deviceFactory, string message, object userData);
    }
}
