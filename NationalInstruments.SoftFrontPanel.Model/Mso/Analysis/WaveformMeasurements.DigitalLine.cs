using System.Collections.Generic;

namespace NationalInstruments.SoftFrontPanel.Model
{
    internal sealed partial class WaveformMeasurements
    {
        /// <summary>Measures a digital line (low 0, high 1) from the times of its rising and falling edges.</summary>
        public WaveformMeasurements(List<double> rising, List<double> falling)
        {
            // A digital line has no analog record; its measurements come from the edge times.
            record = AnalysisRecord.Empty;
            this.rising = rising;
            this.falling = falling;
            High = 1;
            Low = 0;
        }
    }
}
