/*
 * Builds the scope's analog inputs, named CH 1 to CH n, and its read-only acquisition indicators.
 * The math, FFT, reference and XY channel collections are assigned internally after construction.
 * AllChannels concatenates the four analog collections into a new list on each read, so they must
 * be set before it is read, since Concat throws on a null source.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace NationalInstruments.SoftFrontPanel.Model
{
    internal sealed partial class Scope : IScope
    {
        internal Scope(Action<IAttribute> changed, int channelCount)
        {
            Channels = Enumerable.Range(0, channelCount)
                .Select(i => new MsoAnalogChannel(changed, "CH " + (i + 1), AnalogChannelName.Channel1 + i, true)).ToList().AsReadOnly();
            // The same channel objects, typed as the interface.
            AnalogChannels = Channels.Cast<IMsoAnalogChannel>().ToList().AsReadOnly();
            AcquisitionSettings = new AcquisitionSettings(changed);
            // Read-only for users and shown in samples per second with kilo, mega or giga
            // prefixes.
            SampleRate = new DoubleAttribute(changed, 0, 0, double.MaxValue, new AttributeUnits("S/s", MetricPrefix.Kilo, MetricPrefix.Mega, MetricPrefix.Giga))
                { Access = AttributeAccess.ReadOnly };
            // Starts at 1 and never goes below 1, like InterpolationScale.
            DecimationFactor = new IntegerAttribute(changed, 1, 1, long.MaxValue) { Access = AttributeAccess.ReadOnly };
            InterpolationMode = new EnumAttribute<MsoInterpolationMode>(changed, MsoInterpolationMode.None,
                (MsoInterpolationMode.None, "None"), (MsoInterpolationMode.Sinc, "Sin(x)/x")) { Access = AttributeAccess.ReadOnly };
            InterpolationScale = new IntegerAttribute(changed, 1, 1, long.MaxValue) { Access = AttributeAccess.ReadOnly };
        }

        /// <summary>Gets the analog inputs.</summary>
        public ReadOnlyCollection<MsoAnalogChannel> Channels { get; }

        public ReadOnlyCollection<IMsoAnalogChannel> AnalogChannels { get; }

        /// <summary>Gets the analog, math, FFT and reference channels (the graph stacks their handles by this count).</summary>
        public ReadOnlyCollection<IMsoAnalogChannel> AllChannels =>
            AnalogChannels.Concat(AnalogMathChannels).Concat(AnalogFftChannels).Concat(AnalogReferenceChannels).ToList().AsReadOnly();

        public ReadOnlyCollection<IMsoAnalogMathChannel> AnalogMathChannels { get; internal set; }

        public ReadOnlyCollection<IMsoAnalogFftChannel> AnalogFftChannels { get; internal set; }

        public ReadOnlyCollection<IMsoAnalogReferenceChannel> AnalogReferenceChannels { get; internal set; }

        public ReadOnlyCollection<IMsoXYChannel> XYChannels { get; internal set; }

        public AcquisitionSettings AcquisitionSettings { get; }

        public DoubleAttribute SampleRate { get; }

        public IntegerAttribute DecimationFactor { get; }

        public EnumAttribute<MsoInterpolationMode> InterpolationMode { get; }

        public IntegerAttribute InterpolationScale { get; }

        IAcquisitionSettings IScope.AcquisitionSettings => AcquisitionSettings;

        IDoubleAttribute IScope.SampleRate => SampleRate;

        IIntegerAttribute IScope.DecimationFactor => DecimationFactor;

        IEnumAttribute<MsoInterpolationMode> IScope.InterpolationMode => InterpolationMode;

        IIntegerAttribute IScope.InterpolationScale => InterpolationScale;
    }
}
