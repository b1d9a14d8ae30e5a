using NationalInstruments.VirtualBench;

namespace NationalInstruments.SoftFrontPanel.Model
{
    internal sealed partial class DmmInstrument : Instrument, IDmmInstrument
    {
        private readonly VirtualBenchDevice hardware;

        public DmmInstrument(VirtualBenchDevice hardware)
            : base("Dmm")
        {
            this.hardware = hardware;
        }

        protected override void ApplySettings()
        {
        }
    }
}
