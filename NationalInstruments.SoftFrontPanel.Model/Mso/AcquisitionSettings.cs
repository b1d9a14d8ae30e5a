/*
 * Holds the oscilloscope's acquisition settings as attributes: sample mode, number of averages, a
 * flag to clear averaging, and the digital phosphor gamma. The sample-mode table pairs each mode
 * with its display label and is internal static so other code can reuse the same labels.
 */
using System;
using System.Linq;

namespace NationalInstruments.SoftFrontPanel.Model
{
    internal sealed partial class AcquisitionSettings : IAcquisitionSettings
    {
        internal static readonly (MsoSampleMode, string)[] SampleModes =
        {
            (MsoSampleMode.SignalSample, "Sample"), (MsoSampleMode.PeakDetect, "Peak Detect"),
            (MsoSampleMode.Averaging, "Averaging"), (MsoSampleMode.DigitalPhosphor, "Digital Phosphor")
        };

        internal AcquisitionSettings(Action<IAttribute> changed)
        {
            SampleMode = new EnumAttribute<MsoSampleMode>(changed, MsoSampleMode.SignalSample, SampleModes);
            // Written as Model.AveragingMode because the property of the same name hides the type
            // here. Each label is built from the member's underlying integer, so a member whose
            // value is 16 is listed as "16 Averages".
            AveragingMode = new EnumAttribute<AveragingMode>(changed, Model.AveragingMode.Average16,
                Enum.GetValues<AveragingMode>().Select(mode => (mode, (int)mode + " Averages")).ToArray());
            ClearAveraging = new BooleanAttribute(changed, false);
            // A percentage that starts at 50 and may range from 0 to 100.
            DigitalPhosphorGamma = new IntegerAttribute(changed, 50, 0, 100, new AttributeUnits("%"));
        }

        public EnumAttribute<MsoSampleMode> SampleMode { get; }

        public EnumAttribute<AveragingMode> AveragingMode { get; }

        public BooleanAttribute ClearAveraging { get; }

        public IntegerAttribute DigitalPhosphorGamma { get; }

        IEnumAttribute<MsoSampleMode> IAcquisitionSettings.SampleMode => SampleMode;

        IEnumAttribute<AveragingMode> IAcquisitionSettings.AveragingMode => AveragingMode;

        IBooleanAttribute IAcquisitionSettings.ClearAveraging => ClearAveraging;

        IIntegerAttribute IAcquisitionSettings.DigitalPhosphorGamma => DigitalPhosphorGamma;
    }
}
