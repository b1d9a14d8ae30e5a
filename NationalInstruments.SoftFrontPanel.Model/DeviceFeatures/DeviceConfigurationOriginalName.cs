namespace NationalInstruments.SoftFrontPanel.Model
{
    public sealed partial class DeviceConfigurationOriginalName
    {
    }
}
