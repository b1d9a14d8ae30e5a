namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>Finds and opens devices; see <see cref="DeviceFactory"/>.</summary>
    public partial interface IDeviceFactory
    {
    }
}
