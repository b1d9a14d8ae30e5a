// Stand-in for an NI VirtualBench device and its driver: a simulated device that keeps the settings it is sent
// and returns data computed from them.
namespace NationalInstruments.VirtualBench
{
    public sealed partial class VirtualBenchDevice
    {
    }
}
