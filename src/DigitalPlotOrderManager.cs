/*
 * Supplies the digital signals in the order the graph shows them, with filtered views for enabled
 * channels, channels with data and enabled buses. Channels are a deferred LINQ query over the
 * analyzer's hardware buses, so every enumeration re-reads bus order and each bus's channel order.
 * Buses live in a list that starts empty and is exposed for callers to fill. The expected signal
 * count combines both sources with different rules for buses and channels.
 */
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal class DigitalPlotOrderManager : IDigitalPlotOrderManager
    {
        private readonly ILogicAnalyzer logicAnalyzer;
        private readonly IEnumerable<IMsoDigitalChannel> channelsInGraphVisualOrder;
        private readonly IList<ISoftwareBus> busesInGraphVisualOrder;

        internal DigitalPlotOrderManager(ILogicAnalyzer logicAnalyzer)
        {
            this.logicAnalyzer = logicAnalyzer;
            // Deferred SelectMany: nothing is read here; each enumeration walks the hardware buses
            // as they are at that time.
            channelsInGraphVisualOrder = this.logicAnalyzer.HardwareBuses.SelectMany(bus => bus.DigitalChannels);
            busesInGraphVisualOrder = new List<ISoftwareBus>();
        }

        public IEnumerable<IMsoDigitalChannel> ChannelsInGraphVisualOrder
        {
            get { return channelsInGraphVisualOrder; }
        }

        public IEnumerable<IMsoDigitalChannel> EnabledChannelsInGraphVisualOrder
        {
            get { return channelsInGraphVisualOrder.Where(channel => channel.Enabled.CurrentValue); }
        }

        public IEnumerable<IMsoDigitalChannel> EnabledChannelsWithDataInGraphVisualOrder
        {
            get { return EnabledChannelsInGraphVisualOrder.Where(channel => channel.Data.Length > 0); }
        }

        public IList<ISoftwareBus> BusesInGraphVisualOrder
        {
            get { return busesInGraphVisualOrder; }
        }

        public IEnumerable<ISoftwareBus> EnabledBusesInGraphVisualOrder
        {
            get { return busesInGraphVisualOrder.Where(bus => bus.Enabled.CurrentValue); }
        }

        public IEnumerable<IMsoDigitalSignal> AllEnabledSignalsInGraphVisualOrder
        {
            // Channels come first, then buses, in that fixed order.
            get { return EnabledChannelsInGraphVisualOrder.Concat<IMsoDigitalSignal>(EnabledBusesInGraphVisualOrder); }
        }

        public int ExpectedEnabledSignalCount
        {
            get
            {
                // An enabled bus counts each of its channels, regardless of data; e.g. one enabled
                // 4-channel bus plus two enabled channels with data gives 6.
                int expectedBusSignalCount = EnabledBusesInGraphVisualOrder.Sum(bus => bus.DigitalChannels.Count);
                int expectedChannelSignalCount = EnabledChannelsWithDataInGraphVisualOrder.Count();

                return expectedBusSignalCount + expectedChannelSignalCount;
            }
        }
    }
}
