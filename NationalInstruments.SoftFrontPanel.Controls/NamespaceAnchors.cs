// Namespaces of the program's controls that the first commit imports but whose types it does not use.
namespace NationalInstruments.SoftFrontPanel.Controls.Mso
{
    internal static class NamespaceAnchor
    {
    }
}

namespace NationalInstruments.SoftFrontPanel.Controls.Graphs
{
    internal static class NamespaceAnchor
    {
    }
}

namespace NationalInstruments.SoftFrontPanel.Controls.WaveformGraphInternal
{
    internal static class NamespaceAnchor
    {
    }
}
