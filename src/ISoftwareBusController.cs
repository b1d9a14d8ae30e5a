/*
 * Adds, removes and updates software buses, with UpdateSoftwareBusLines kept apart from
 * UpdateSoftwareBus for changes to a bus's lines.
 */
using System.Windows;
using NationalInstruments.Controls.Rendering;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal interface ISoftwareBusController
    {
        void AddSoftwareBus(ISoftwareBus bus);
        void RemoveSoftwareBus(ISoftwareBus bus);
        void UpdateSoftwareBus(ISoftwareBus bus);
        void UpdateSoftwareBusLines(ISoftwareBus bus);
    }
}
