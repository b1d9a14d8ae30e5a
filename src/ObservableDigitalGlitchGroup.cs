/*
 * Wraps a digital glitch group and, once at construction, builds an ObservableDigitalGlitchChannel
 * for each model channel. The collection is a snapshot taken at that moment; NameAlias is read
 * from the model on each get.
 */
using System.Collections.ObjectModel;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal sealed class ObservableDigitalGlitchGroup : ObservableModelObject<IDigitalGlitchGroup>
    {
        public ObservableDigitalGlitchGroup(IDigitalGlitchGroup glitchGroup)
            : base(glitchGroup)
        {
            DigitalGlitchChannels = new ObservableCollection<ObservableDigitalGlitchChannel>();
            // A null channel list yields an empty collection instead of an exception.
            if (glitchGroup.DigitalGlitchChannels != null)
            {
                foreach (IDigitalGlitchChannel channel in glitchGroup.DigitalGlitchChannels)
                {
                    DigitalGlitchChannels.Add(new ObservableDigitalGlitchChannel(channel));
                }
            }
        }

        public ObservableCollection<ObservableDigitalGlitchChannel> DigitalGlitchChannels
        {
            get;
            private set;
        }

        public string NameAlias
        {
            get
            {
                // NameAlias is a plain model value here, not an attribute, so it has no
                // CurrentValue.
                return ModelObject.NameAlias;
            }
        }
    }
}
