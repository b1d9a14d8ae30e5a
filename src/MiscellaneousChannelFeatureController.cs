/*
 * Base for MSO channel features that expose advanced channel settings and can register or remove
 * their own settings handlers with the instrument controller on demand.
 */
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal abstract class MiscellaneousChannelFeatureController : FeatureController<IMsoInstrument>
    {
        internal MiscellaneousChannelFeatureController(InstrumentController<IMsoInstrument> instrumentController)
            : base(instrumentController)
        {
        }
        internal abstract AdvancedChannelSettingsInformation AdvancedSettingsInformation { get; }
        internal void AddSettingsHandlers()
        {
            // Passes itself, so the settings lists filled by InitializeHandlers are the ones
            // registered.
            NotifyAddSettingsHandlers(this);
        }
        internal void RemoveSettingsHandlers()
        {
            NotifyRemoveSettingsHandlers(this);
        }
    }
}
