using System.Collections.Generic;
using System.Linq;
using NationalInstruments.SoftFrontPanel.SoftwareBuses;

namespace NationalInstruments.SoftFrontPanel.Model
{
    internal sealed class I2cBus : SoftwareBus, II2cBus
    {
        public I2cBus(LogicAnalyzer owner, string name)
            : base(owner, BusType.I2c, name)
        {
            Clock = new DigitalChannelSource(owner.Changed, 0);
            Data = new DigitalChannelSource(owner.Changed, 1);
            AddressDisplayFormat = NewFormatAttribute(owner.Changed);
        }

        public DigitalChannelSource Clock { get; }

        public DigitalChannelSource Data { get; }

        public IEnumAttribute<DataDisplayFormatType> AddressDisplayFormat { get; }

        IDigitalChannelSource II2cBus.Clock => Clock;

        IDigitalChannelSource II2cBus.Data => Data;

        public override IReadOnlyList<int> Lines => new[] { Clock.Line, Data.Line };

        protected override IEnumerable<KeyValuePair<string, IAttribute>> Settings => base.Settings.Concat(new Dictionary<string, IAttribute>
        {
            ["Clock"] = Clock.Terminal, ["Data"] = Data.Terminal, ["AddressDisplayFormat"] = AddressDisplayFormat
        });

        protected override IEnumerable<(long Index, string Text)> DecodeWords(ulong[] samples)
        {
            foreach (var frame in I2cDecoder.Decode(samples, Clock.Line, Data.Line))
            {
                // Acknowledged is true when data was low on the ninth clock edge, which gives "
                // ACK" here.
                string acknowledge = frame.Acknowledged ? " ACK" : " NACK";
                // An address frame carries the read/write bit as its lowest bit. For example,
                // value 0xA1 formats 0x50 as 7 bits and appends " R" because bit 0 is set.
                yield return (frame.Index, frame.Kind switch
                {
                    I2cFrameKind.Start => "Start",
                    I2cFrameKind.Stop => "Stop",
                    I2cFrameKind.Address => Format(frame.Value >> 1, 7, AddressDisplayFormat.CurrentValue)
                        + ((frame.Value & 1) != 0 ? " R" : " W") + acknowledge,
                    _ => Format(frame.Value, 8, DataDisplayFormat.CurrentValue) + acknowledge
                });
            }
        }
    }
}
