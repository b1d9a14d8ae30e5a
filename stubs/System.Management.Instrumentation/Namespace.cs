// Stand-in for .NET Framework's System.Management.Instrumentation (WMI provider API), which no NuGet package
// provides for .NET; the program imports the namespace but uses none of its types.
namespace System.Management.Instrumentation
{
    internal static class NamespaceAnchor
    {
    }
}
