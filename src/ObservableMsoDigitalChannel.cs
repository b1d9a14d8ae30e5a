/*
 * Specialises the channel wrapper for MSO digital channels. It reports the enabled state from the
 * EnabledHistory attribute and adds the channel's DigitalChannelName plus whether its Enabled
 * attribute is controllable.
 */
using System.Windows;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal sealed class ObservableMsoDigitalChannel : ObservableChannelBase<IMsoDigitalChannel>
    {
        public ObservableMsoDigitalChannel(IMsoDigitalChannel channel)
            : base(channel)
        {
        }

        public override bool Enabled
        {
            get
            {
                // Enabled reports EnabledHistory, while IsEnabledControllable checks the Enabled
                // attribute, so the two properties look at different attributes.
                return ModelObject.EnabledHistory.CurrentValue;
            }
        }

        public DigitalChannelName DigitalChannelName
        {
            get
            {
                IMsoDigitalChannel digitalChannel = GetModelObject();
                // DigitalChannelName is a plain property of the model channel, not an attribute.
                return digitalChannel.DigitalChannelName;
            }
        }

        public bool IsEnabledControllable
        {
            get
            {
                return AttributeUtility.IsAttributeControllable(ModelObject.Enabled);
            }
        }
    }
}
