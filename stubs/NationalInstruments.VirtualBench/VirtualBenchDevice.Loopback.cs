// Stand-in for the loopback test channel of an NI VirtualBench driver: what is written is read back.
namespace NationalInstruments.VirtualBench
{
    public sealed partial class VirtualBenchDevice
    {
        private double loopbackValue;

        public void WriteLoopback(double value) => loopbackValue = value;

        public double ReadLoopback() => loopbackValue;
    }
}
