using System.Windows.Input;

namespace NationalInstruments.SoftFrontPanel.Resources
{
    /// <summary>
    /// Mouse cursors for panning a graph.
    /// </summary>
    public static class Cursors
    {
        /// <summary>Over a graph that can be panned.</summary>
        public static Cursor PanNormal => System.Windows.Input.Cursors.Hand;

        /// <summary>While the mouse button is down to pan a graph.</summary>
        public static Cursor PanMouseDown => System.Windows.Input.Cursors.ScrollAll;
    }
}
