/*
 * The generic base wraps an MSO bus and builds, once at construction, a wrapper for each of its
 * digital channels. ObservableMsoBus is the plain IMsoBus case, and ObservableSoftwareBus derives
 * from the same base for software buses. Enabled and NameAlias read model attributes on each get.
 */
using System.Collections.ObjectModel;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal abstract class ObservableMsoBusBase<T> : ObservableModelObject<T> where T : IMsoBus
    {
        /// <summary>
        /// Initialised at the field, so DigitalChannels is never null, even when the model's
        /// channel list is null.
        /// </summary>
        private ObservableCollection<ObservableMsoDigitalChannel> digitalChannels = new ObservableCollection<ObservableMsoDigitalChannel>();

        public ObservableMsoBusBase(T modelObject)
            : base(modelObject)
        {
            if (modelObject.DigitalChannels != null)
            {
                foreach (IMsoDigitalChannel channel in modelObject.DigitalChannels)
                {
                    digitalChannels.Add(new ObservableMsoDigitalChannel(channel));
                }
            }
        }

        /// <summary>
        /// Virtual; ObservableSoftwareBus overrides it to read EnabledHistory.
        /// </summary>
        public virtual bool Enabled
        {
            get
            {
                return ModelObject.Enabled.CurrentValue;
            }
        }

        public string NameAlias
        {
            get
            {
                return ModelObject.NameAlias.CurrentValue;
            }
        }

        public ObservableCollection<ObservableMsoDigitalChannel> DigitalChannels
        {
            get
            {
                return digitalChannels;
            }
        }
    }

    internal sealed class ObservableMsoBus : ObservableMsoBusBase<IMsoBus>
    {
        public ObservableMsoBus(IMsoBus msoBus)
            : base(msoBus)
        {
        }
    }
}
