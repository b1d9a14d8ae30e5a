using NationalInstruments.VirtualBench;

namespace NationalInstruments.SoftFrontPanel.Model
{
    internal sealed partial class VpsInstrument : Instrument, IVpsInstrument
    {
        private readonly VirtualBenchDevice hardware;

        public VpsInstrument(VirtualBenchDevice hardware)
            : base("Vps")
        {
            this.hardware = hardware;
        }

        protected override void ApplySettings()
        {
        }
    }
}
