using NationalInstruments.VirtualBench;

namespace NationalInstruments.SoftFrontPanel.Model
{
    internal sealed partial class FGenInstrument : Instrument, IFGenInstrument
    {
        private readonly VirtualBenchDevice hardware;

        public FGenInstrument(VirtualBenchDevice hardware)
            : base("FGen")
        {
            this.hardware = hardware;
        }

        protected override void ApplySettings()
        {
        }
    }
}
