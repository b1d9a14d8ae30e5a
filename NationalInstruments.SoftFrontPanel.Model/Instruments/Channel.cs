using System;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>Base of the channels: a name, a name the user may change, and whether the channel is enabled.</summary>
    public class Channel : IChannel
    {
        /// <param name="changed">The callback of the attributes, usually the instrument's <see cref="Instrument.OnAttributeChanged"/>.</param>
        public Channel(Action<IAttribute> changed, string name, bool enabled = true)
        {
            Name = new StringAttribute(changed, name) { Access = AttributeAccess.ReadOnly };
            NameAlias = new StringAttribute(changed, name);
            Enabled = new BooleanAttribute(changed, enabled);
        }

        public StringAttribute Name { get; }

        public StringAttribute NameAlias { get; }

        public BooleanAttribute Enabled { get; }

        IStringAttribute IChannel.Name => Name;

        IStringAttribute IChannel.NameAlias => NameAlias;

        IBooleanAttribute IChannel.Enabled => Enabled;

        public virtual bool SupportsAveraging => false;

        public virtual bool SupportsPersistence => false;
    }
}
