// Stand-in for NI Measurement Studio's graph render modes.
namespace NationalInstruments.Controls
{
    /// <summary>How graphs draw.</summary>
    public enum RenderMode
    {
        /// <summary>In software, to a bitmap.</summary>
        Raster,

        /// <summary>With the graphics hardware.</summary>
        Hardware
    }
}

namespace NationalInstruments.Controls.VerticalAlignment
{
    // The program aliases NationalInstruments.Controls.VerticalAlignment but uses System.Windows.VerticalAlignment
    // unqualified beside "using NationalInstruments.Controls", so it is a namespace here, not a type.
    internal static class NamespaceAnchor
    {
    }
}
