namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>Changes the name of the device.</summary>
    public partial interface INameConfiguration : IAuthentication
    {
        INameConfigurationObserver Observer { get; set; }

        void UpdateName(string name);
    }
}
