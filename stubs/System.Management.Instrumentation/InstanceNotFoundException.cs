// Stand-in for .NET Framework's System.Management.Instrumentation (WMI provider API), which no NuGet package
// provides for .NET; the program uses only its exception for a missing instance.

namespace System.Management.Instrumentation
{
    /// <summary>Thrown when an instance that is looked for does not exist.</summary>
    public class InstanceNotFoundException : Exception
    {
    }
}
