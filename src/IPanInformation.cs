using System.Windows;
using System.Windows.Threading;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Rendering;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;
using NationalInstruments.Core;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// PanPixels is in pixels, PanRemainderInDivisions in divisions, and GetPositionChange returns
    /// plot coordinates, so convert before mixing them. PanPixels counts from the most recent
    /// GetPositionChange call.
    /// </summary>
    public interface IPanInformation
    {
        /// <summary>
        /// How many pixels the plot has been panned since the last call to GetPositionChange
        /// </summary>
        double PanPixels { get; }

        /// <summary>
        /// True if the user is currently dragging a slider or currently the mouse is being dragged on the graph
        /// </summary>
        bool IsInInteraction { get; }

        /// <summary>
        /// If something wants to pan the plot, this value can be changed. The plot will shift next time it updates.
        /// </summary>
        double PanRemainderInDivisions { get; set; }

        /// <summary>
        /// Called when the x position needs to be updated. This will pan according to any pans that have happened from
        /// user mouse drags or from a change in the horizontal PanRemainderInDivisions property.
        /// </summary>
        /// <returns>The pan position change that should be applied, in units of plot coordinates</returns>
        double GetPositionChange();
    }
}
