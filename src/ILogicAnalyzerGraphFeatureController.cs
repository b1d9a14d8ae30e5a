using System;
using System.Windows.Input;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Rendering;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// Extends the software bus controller, so bus add, remove and update requests also reach the
    /// logic analyzer graph.
    /// </summary>
    internal interface ILogicAnalyzerGraphFeatureController : ISoftwareBusController
    {
        /// <summary>
        /// Request that the logic analyzer refresh the graph on the next dispatch
        /// </summary>
        void RequestGraphRefresh();

        /// <summary>
        /// Request that the logic analyzer refresh the layout, and the following graph rendering pass as a transitive dependency
        /// </summary>
        void RequestLayoutRefresh();

        /// <summary>
        /// Request that the plot layout be refreshed, and perform the action argument immediately after that layout occurs with the latest version of the attribute
        /// in the refresh dependency queue. It is up to the caller to guarantee that this will succeed and will not be invalidated by a further layout refresh request.
        /// </summary>
        void RequestLayoutRefreshWithAction(Action action);

        IMsoDigitalSignal SignalForHandle(Handle handle);

        /// <summary>
        /// Takes the mouse event so a drag can begin from the indicator shown while the signal's
        /// handle is off screen.
        /// </summary>
        void StartDragFromOffScreenIndicator(IMsoDigitalSignal signal, MouseEventArgs e);

        void UpdatePersistenceMode(PhosphorMode newPhosphorMode);

        /// <summary>
        /// Duration is in milliseconds here; IPlotInformation.UpdatePersistenceDuration states no
        /// unit.
        /// </summary>
        void UpdatePersistenceDuration(int newDurationInMilliseconds);

        void UpdateSignalVisibility(IMsoDigitalSignal updatedSignal);

        void UpdateSignalName(IMsoDigitalSignal updatedSignal);

        void UpdateSignalLines(IMsoDigitalSignal updatedSignal);

        void UpdateBusExpansion(IMsoDigitalSignal updatedSignal);

        void ToggleBusExpansion(IMsoDigitalSignal updatedSignal);
    }
}
