namespace NationalInstruments.SoftFrontPanel.Model
{
    public sealed partial class DeviceConfigurationOriginalName
    {
        /// <summary>Gets or sets the name of the stored configuration being renamed; empty when none is.</summary>
        public string OriginalName { get; set; } = string.Empty;
    }
}
