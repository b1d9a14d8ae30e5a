using NationalInstruments.Controls.Rendering;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal sealed partial class MsoGraphFeatureController
    {
        private sealed partial class AnalogPlotHelper
        {
            /// <summary>
            /// Brings a newly added plot up to the graph's current phosphor mode and persistence
            /// duration. The mode is applied before the duration.
            /// </summary>
            public override void OnPlotAddedToGraph(PhosphorMode phosphorMode, int persistenceDuration)
            {
                UpdatePersistenceMode(phosphorMode);
                UpdatePersistenceDuration(persistenceDuration);
            }

            /// <summary>An analog plot is made without a handle; its channel handle is the channel handle helper's.</summary>
            public override void UpdateHandleVisibility(bool visible)
            {
            }
        }
    }
}
