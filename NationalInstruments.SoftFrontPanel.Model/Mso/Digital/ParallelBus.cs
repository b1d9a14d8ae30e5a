using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>A bus whose value is read at every sample; a value is shown each time it changes.</summary>
    internal sealed class ParallelBus : SoftwareBus, IParallelBus
    {
        /// <summary>
        /// Position in the list is significance: index 0 becomes bit 0 of the gathered value.
        /// </summary>
        private readonly List<int> lines = Enumerable.Range(0, 4).ToList();

        public ParallelBus(LogicAnalyzer owner, string name)
            : base(owner, BusType.Parallel, name)
        {
        }

        public IParallelBusObserver Observer { get; set; }

        /// <summary>
        /// ToArray hands out a copy, so callers cannot edit the bus through this view.
        /// </summary>
        public override IReadOnlyList<int> Lines => lines.ToArray();

        internal override JsonObject Save()
        {
            var entry = base.Save();
            entry["Lines"] = new JsonArray(lines.Select(line => (JsonNode)line).ToArray());
            return entry;
        }

        internal override void Load(JsonObject entry)
        {
            base.Load(entry);
            // A missing or non-array "Lines" entry leaves the current lines alone and sends no
            // notification.
            if (entry["Lines"] is JsonArray saved)
            {
                lines.Clear();
                // Out-of-range lines and repeats are dropped, e.g. [2, 2, 99, 0] loads as [2, 0]
                // when 99 is not below LineCount.
                lines.AddRange(saved.Deserialize<int[]>(Device.JsonOptions).Where(line => line >= 0 && line < LogicAnalyzer.LineCount).Distinct());
                Observer?.OnDigitalChannelsChanged(this);
            }
        }

        public void AddDataChannel(IMsoDigitalChannel channel) => InsertDataChannel(channel, lines.Count);

        public void InsertDataChannel(IMsoDigitalChannel channel, int index)
        {
            int line = ((MsoDigitalChannel)channel).Line;
            // A line already on the bus is ignored, so no line appears twice.
            if (!lines.Contains(line))
            {
                // The index is clamped, e.g. 10 on a 4-line bus appends at 4 and -1 inserts at 0.
                lines.Insert(System.Math.Clamp(index, 0, lines.Count), line);
                Observer?.OnDigitalChannelsChanged(this);
            }
        }

        public void RemoveDataChannel(IMsoDigitalChannel channel)
        {
            if (lines.Remove(((MsoDigitalChannel)channel).Line))
            {
                Observer?.OnDigitalChannelsChanged(this);
            }
        }

        public void ReverseDataChannels()
        {
            // The first line becomes the most significant bit.
            lines.Reverse();
            Observer?.OnDigitalChannelsChanged(this);
        }

        protected override IEnumerable<(long Index, string Text)> DecodeWords(ulong[] samples)
        {
            var bus = Lines;
            ulong previous = 0;
            for (int i = 0; i < samples.Length; i++)
            {
                ulong value = Gather(samples[i], bus);
                // Gathered values 3, 3, 5, 5, 3 give words at indexes 0, 2 and 4.
                if (i == 0 || value != previous)
                {
                    yield return (i, Format(value, bus.Count, DataDisplayFormat.CurrentValue));
                }
                previous = value;
            }
        }
    }
}
