/*
 * Wraps a digital pattern group. At construction it builds an ObservableDigitalPatternChannel for
 * each model channel, and the resulting collection is a snapshot taken at that moment. The group's
 * names and its unignored-channel flag are plain model values, read on each get.
 */
using System.Collections.ObjectModel;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal sealed class ObservableDigitalPatternGroup : ObservableModelObject<IDigitalPatternGroup>
    {
        public ObservableDigitalPatternGroup(IDigitalPatternGroup patternGroup)
            : base(patternGroup)
        {
            DigitalPatternChannels = new ObservableCollection<ObservableDigitalPatternChannel>();
            // A null channel list yields an empty collection instead of an exception.
            if (patternGroup.DigitalPatternChannels != null)
            {
                foreach (IDigitalPatternChannel channel in patternGroup.DigitalPatternChannels)
                {
                    DigitalPatternChannels.Add(new ObservableDigitalPatternChannel(channel));
                }
            }
        }

        public ObservableCollection<ObservableDigitalPatternChannel> DigitalPatternChannels
        {
            get;
            private set;
        }

        public string GroupName
        {
            get
            {
                return ModelObject.GroupName;
            }
        }

        public string ShortGroupName
        {
            get
            {
                return ModelObject.ShortGroupName;
            }
        }

        /// <summary>
        /// Passes the model's flag through unchanged.
        /// </summary>
        public bool GroupContainsUnignoredChannels
        {
            get
            {
                return ModelObject.GroupContainsUnignoredChannels;
            }
        }
    }
}
