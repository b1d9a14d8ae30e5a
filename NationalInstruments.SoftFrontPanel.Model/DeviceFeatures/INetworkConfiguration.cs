namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>A network interface of the device; applying settings may need the device's credentials.</summary>
    public partial interface INetworkConfiguration : IAuthentication
    {
        /// <summary>Gets whether the device has this interface.</summary>
        bool IsValid { get; }

        /// <summary>Reads the address and connection of the interface; the observer is told.</summary>
        void QueryConnectionStatus();
    }
}
