using System.Collections.ObjectModel;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The analog acquisition of the oscilloscope: its channels and how they are sampled.</summary>
    public partial interface IScope
    {
        ReadOnlyCollection<IMsoAnalogChannel> AnalogChannels { get; }

        /// <summary>Gets the analog channels followed by the math and FFT channels.</summary>
        ReadOnlyCollection<IMsoAnalogChannel> AllChannels { get; }

        ReadOnlyCollection<IMsoAnalogMathChannel> AnalogMathChannels { get; }

        ReadOnlyCollection<IMsoAnalogFftChannel> AnalogFftChannels { get; }

        ReadOnlyCollection<IMsoAnalogReferenceChannel> AnalogReferenceChannels { get; }

        ReadOnlyCollection<IMsoXYChannel> XYChannels { get; }

        IAcquisitionSettings AcquisitionSettings { get; }

        /// <summary>Gets the sample rate of the analog record in samples per second.</summary>
        IDoubleAttribute SampleRate { get; }

        /// <summary>Gets the ratio of the maximum sample rate to the sample rate.</summary>
        IIntegerAttribute DecimationFactor { get; }

        IEnumAttribute<MsoInterpolationMode> InterpolationMode { get; }

        /// <summary>Gets the number of displayed points per acquired sample.</summary>
        IIntegerAttribute InterpolationScale { get; }
    }
}
