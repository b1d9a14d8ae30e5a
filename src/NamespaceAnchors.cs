// Namespaces of the program that its files import but whose types they do not use.
namespace NationalInstruments.SoftFrontPanel.Core
{
    /// <summary>
    /// An empty type keeps this namespace declared, so using directives that name it compile even
    /// where none of its types are used.
    /// </summary>
    internal static class NamespaceAnchor
    {
    }
}

namespace NationalInstruments.SoftFrontPanel.Base
{
    internal static class NamespaceAnchor
    {
    }
}

namespace NationalInstruments.SoftFrontPanel.Base.Helper
{
    internal static class NamespaceAnchor
    {
    }
}

namespace NationalInstruments.SoftFrontPanel.Properties
{
    internal static class NamespaceAnchor
    {
    }
}

namespace NationalInstruments.SoftFrontPanel.ProductSupport
{
    internal static class NamespaceAnchor
    {
    }
}

namespace NationalInstruments.SoftFrontPanel.Certificates
{
    internal static class NamespaceAnchor
    {
    }
}

namespace NationalInstruments.SoftFrontPanel.Gui.Shared
{
    internal static class NamespaceAnchor
    {
    }
}

namespace NationalInstruments.SoftFrontPanel.UserInterface.Services
{
    internal static class NamespaceAnchor
    {
    }
}
