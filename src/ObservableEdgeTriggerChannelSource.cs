/*
 * Wraps an edge trigger source for display. It exposes the trigger edge, a color key looked up
 * from the trigger terminal, and the analog level text, which is returned only when that level
 * attribute is drawable.
 */
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal sealed class ObservableEdgeTriggerChannelSource : ObservableModelObject<IEdgeTriggerChannelSource>
    {
        public ObservableEdgeTriggerChannelSource(IEdgeTriggerChannelSource triggerChannelSource)
            : base(triggerChannelSource)
        {
        }

        public string ChannelColorKey
        {
            get
            {
                TriggerTerminalName terminalName = ModelObject.Terminal.CurrentValue;
                string key;
                // TryGetValue leaves key null when the terminal has no entry, so the getter
                // returns null instead of throwing.
                MsoEdgeTriggerFeatureController.ChannelColorKeyForTerminalName.TryGetValue(terminalName, out key);
                return key;
            }
        }

        public TriggerEdge Edge
        {
            get
            {
                return ModelObject.Edge.CurrentValue;
            }
        }

        public string LevelStringWithUnits
        {
            get
            {
                // Returns null rather than a formatted string when AttributeUtility reports the
                // level attribute as not drawable.
                if (!AttributeUtility.IsAttributeDrawable(ModelObject.AnalogTriggerLevel))
                {
                    return null;
                }
                return ModelObject.AnalogTriggerLevel.FormattedValueWithUnits;
            }
        }
    }
}
