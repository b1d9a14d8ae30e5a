// Stand-in for NI Measurement Studio's graph axes.
using System.Windows;
using System.Windows.Controls;

namespace NationalInstruments.Controls
{
    /// <summary>An axis of a cartesian graph.</summary>
    public interface ICartesianAxis
    {
        /// <summary>Kind of the axis scale.</summary>
        RangeScaleKind ScaleKind { get; set; }
    }

    /// <summary>An axis of double values.</summary>
    public class AxisDouble : FrameworkElement, ICartesianAxis
    {
        private Range<double> range = new Range<double>(0, 10);

        /// <summary>Creates the axis.</summary>
        public AxisDouble()
        {
            ScaleKind = RangeScaleKind.Linear;
            // Adjuster is only stored: this stub never fits the range to the data, unlike
            // Measurement Studio's FitExactly.
            Adjuster = RangeAdjuster.FitExactly;
        }

        /// <inheritdoc/>
        public RangeScaleKind ScaleKind { get; set; }

        /// <summary>How the range follows the data.</summary>
        public RangeAdjuster Adjuster { get; set; }

        /// <summary>Grid lines drawn at the major divisions, or null.</summary>
        public object MajorGridLines { get; set; }

        /// <summary>Direction of the axis.</summary>
        public Orientation Orientation { get; set; }

        /// <summary>Visible range; ranges the scale cannot map are ignored.</summary>
        public Range<double> Range
        {
            get { return range; }
            set { range = CreateMapper().CoerceRange(value); }
        }

        /// <summary>Returns a mapper of the current range.</summary>
        internal IRangeDataMapper<double> CreateMapper()
        {
            var mapper = ScaleKind.CreateDataMapper<double>();
            mapper.Range = range;
            return mapper;
        }
    }

    /// <summary>The axis of the digital plots of a <see cref="MixedGraph"/>.</summary>
    public class DigitalAxis
    {
        /// <summary>Height of a group of signals, in pixels.</summary>
        public double GroupHeight { get; set; }

        /// <summary>Height of one signal, in pixels.</summary>
        public double SignalHeight { get; set; }

        /// <summary>Space between signals, in pixels.</summary>
        public double SignalPadding { get; set; }
    }
}
