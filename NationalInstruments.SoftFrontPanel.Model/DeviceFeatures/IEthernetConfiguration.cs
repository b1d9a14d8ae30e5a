namespace NationalInstruments.SoftFrontPanel.Model
{
    public partial interface IEthernetConfiguration : INetworkConfiguration
    {
        IEthernetConfigurationObserver Observer { get; set; }

        IEthernetNetwork CurrentNetwork { get; }

        /// <summary>Checks the selected settings and writes them to the device; invalid ones are refused with OnError.</summary>
        void UpdateConfiguration();
    }
}
