/*
 * Read-only view-model wrappers over channel model objects. Each property reads the CurrentValue
 * of the matching model attribute on every get. The generic base lets derived wrappers expose a
 * more specific channel type, and ObservableChannel is the plain IChannel case.
 */
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal abstract class ObservableChannelBase<T> : ObservableModelObject<T> where T : IChannel
    {
        public ObservableChannelBase(T modelObject)
            : base(modelObject)
        {
        }

        /// <summary>
        /// Virtual so that subclasses can read a different attribute; ObservableMsoDigitalChannel
        /// reads EnabledHistory instead.
        /// </summary>
        public virtual bool Enabled
        {
            get
            {
                return ModelObject.Enabled.CurrentValue;
            }
        }

        public string Name
        {
            get
            {
                return ModelObject.Name.CurrentValue;
            }
        }

        public string NameAlias
        {
            get
            {
                return ModelObject.NameAlias.CurrentValue;
            }
        }
    }

    internal sealed class ObservableChannel : ObservableChannelBase<IChannel>
    {
        public ObservableChannel(IChannel channel)
            : base(channel)
        {
        }
    }
}
