using NationalInstruments.Controls.Rendering;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    public partial class MsoInstrumentView
    {
        /// <summary>Gets the renderers of a new digital signal plot.</summary>
        internal DigitalPlotRendererPair DefaultDigitalPlotRendererPair
        {
            // The resource stored under this key must be a DigitalPlotRendererPair; any other type
            // makes the cast throw.
            get { return (DigitalPlotRendererPair)Resources["DefaultDigitalPlotRendererPair"]; }
        }

        /// <summary>Gets the renderers of a new software bus plot.</summary>
        internal DigitalPlotRendererPair DefaultBusPlotRendererPair
        {
            // The same cast rule applies to the bus plot key.
            get { return (DigitalPlotRendererPair)Resources["DefaultBusPlotRendererPair"]; }
        }
    }
}
