/*
 * Wraps a digital glitch channel for display. Enabled comes from the glitch channel itself, while
 * NameAlias and SourceChannel come from the source digital channel it refers to.
 */
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal sealed class ObservableDigitalGlitchChannel : ObservableModelObject<IDigitalGlitchChannel>
    {
        public ObservableDigitalGlitchChannel(IDigitalGlitchChannel channel)
            : base(channel)
        {
        }

        public bool Enabled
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
                // Reads through SourceChannel, so a null source channel throws
                // NullReferenceException here.
                return ModelObject.SourceChannel.NameAlias.CurrentValue;
            }
        }

        public IMsoDigitalChannel SourceChannel
        {
            get
            {
                return ModelObject.SourceChannel;
            }
        }
    }
}
