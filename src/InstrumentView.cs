using System.Windows.Controls;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// The view for a physical instrument.
    /// </summary>
    internal class InstrumentView
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="view">The view.</param>
        public InstrumentView(UserControl view)
        {
            // There is no null check; the control is stored as given, and only this class can
            // replace it.
            ViewInternal = view;
        }

        /// <summary>
        /// Gets the view.
        /// </summary>
        public UserControl ViewInternal { get; private set; }
    }
}
