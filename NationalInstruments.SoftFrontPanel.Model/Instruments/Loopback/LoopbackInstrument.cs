using NationalInstruments.VirtualBench;

namespace NationalInstruments.SoftFrontPanel.Model
{
    internal sealed partial class LoopbackInstrument : Instrument, ILoopbackInstrument
    {
        private readonly VirtualBenchDevice hardware;

        public LoopbackInstrument(VirtualBenchDevice hardware)
            : base("Loopback")
        {
            this.hardware = hardware;
        }

        protected override void ApplySettings()
        {
        }
    }
}
