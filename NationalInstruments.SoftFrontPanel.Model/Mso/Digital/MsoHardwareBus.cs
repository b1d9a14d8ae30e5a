/*
 * Groups a fixed set of digital channels as a device port. The port has a read-only name, an
 * editable alias that starts as that name, a read-only Enabled flag and an advanced marker.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>A port of the device: a fixed group of digital lines.</summary>
    internal sealed class MsoHardwareBus : IMsoBus
    {
        public MsoHardwareBus(Action<IAttribute> changed, string name, IEnumerable<MsoDigitalChannel> channels, bool advanced)
        {
            Name = new StringAttribute(changed, name) { Access = AttributeAccess.ReadOnly };
            NameAlias = new StringAttribute(changed, name);
            // Starts false and is read-only. It is public as the concrete BooleanAttribute so
            // model code can update it, while IMsoBus exposes only IBooleanAttribute.
            Enabled = new BooleanAttribute(changed, false) { Access = AttributeAccess.ReadOnly };
            // ToList copies the channels, so later changes to the passed sequence do not alter the
            // port.
            DigitalChannels = channels.ToList<IMsoDigitalChannel>().AsReadOnly();
            Advanced = advanced;
        }

        public IStringAttribute Name { get; }

        public IStringAttribute NameAlias { get; }

        /// <summary>Gets whether any line of the port is enabled.</summary>
        public BooleanAttribute Enabled { get; }

        IBooleanAttribute IMsoBus.Enabled => Enabled;

        public ReadOnlyCollection<IMsoDigitalChannel> DigitalChannels { get; }

        public bool Advanced { get; }
    }
}
