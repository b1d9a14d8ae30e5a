using NationalInstruments.VirtualBench;

namespace NationalInstruments.SoftFrontPanel.Model
{
    internal sealed partial class GpioInstrument : Instrument, IGpioInstrument
    {
        private readonly VirtualBenchDevice hardware;

        public GpioInstrument(VirtualBenchDevice hardware)
            : base("Gpio")
        {
            this.hardware = hardware;
        }

        protected override void ApplySettings()
        {
        }
    }
}
