using NationalInstruments.VirtualBench;

namespace NationalInstruments.SoftFrontPanel.Model
{
    internal sealed partial class MsoInstrument : Instrument, IMsoInstrument
    {
        private readonly VirtualBenchDevice hardware;

        public MsoInstrument(VirtualBenchDevice hardware)
            : base("Mso")
        {
            this.hardware = hardware;
        }

        protected override void ApplySettings()
        {
        }
    }
}
