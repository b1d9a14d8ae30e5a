// Namespaces of the program's controls that its files import but whose types they do not use.
namespace NationalInstruments.SoftFrontPanel.Controls.Mso
{
    /// <summary>
    /// Empty; it only makes the namespace exist, so using directives that name it compile.
    /// </summary>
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
