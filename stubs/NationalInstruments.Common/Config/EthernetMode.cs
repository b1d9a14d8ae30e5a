// Stand-in for NI System Configuration's network constants.
namespace NationalInstruments.Config.Constants
{
    /// <summary>How an ethernet adapter gets its address.</summary>
    public enum EthernetMode
    {
        /// <summary>From a DHCP server (or link-local).</summary>
        Automatic,

        /// <summary>Set by hand.</summary>
        Manual
    }
}
