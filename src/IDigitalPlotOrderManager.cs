/*
 * Exposes digital channels, software buses and signals in the order they appear on the graph.
 * Narrower views give only the enabled items, or only the enabled channels that have data, and a
 * count gives how many enabled signals are expected.
 */
using System.Collections.Generic;
using System.Windows;
using NationalInstruments.Controls;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal interface IDigitalPlotOrderManager
    {
        IEnumerable<IMsoDigitalChannel> ChannelsInGraphVisualOrder { get; }
        IEnumerable<IMsoDigitalChannel> EnabledChannelsInGraphVisualOrder { get; }
        IEnumerable<IMsoDigitalChannel> EnabledChannelsWithDataInGraphVisualOrder { get; }
        /// <summary>
        /// Unlike the other sequences, the buses are an IList, so callers can index into them and
        /// count them directly.
        /// </summary>
        IList<ISoftwareBus> BusesInGraphVisualOrder { get; }
        IEnumerable<ISoftwareBus> EnabledBusesInGraphVisualOrder { get; }
        IEnumerable<IMsoDigitalSignal> AllEnabledSignalsInGraphVisualOrder { get; }
        int ExpectedEnabledSignalCount { get; }
    }
}
