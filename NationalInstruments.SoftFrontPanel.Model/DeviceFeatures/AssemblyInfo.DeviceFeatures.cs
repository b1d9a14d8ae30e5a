[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("VirtualBench.Tests")]
