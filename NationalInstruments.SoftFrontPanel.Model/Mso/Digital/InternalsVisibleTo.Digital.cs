using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("VirtualBench.Tests")]
