// Stand-in for NI Measurement Studio's data mappers and scale kinds (linear mapping done for real).
using System;
using System.Linq;
using NationalInstruments.DataInfrastructure;
using NationalInstruments.DataInfrastructure.Descriptors;

namespace NationalInstruments.Controls
{
    /// <summary>How data maps onto a scale.</summary>
    public enum MappingType
    {
        /// <summary>Proportionally.</summary>
        Linear
    }

    /// <summary>Data of a DataMapperChanged event.</summary>
    public class DataMapperChangedEventArgs : EventArgs
    {
        /// <summary>Creates the event data.</summary>
        public DataMapperChangedEventArgs(string changeName, object restoreState)
        {
            ChangeName = changeName;
            RestoreState = restoreState;
        }

        /// <summary>What changed.</summary>
        public string ChangeName { get; private set; }

        /// <summary>State to restore the change from, if any.</summary>
        public object RestoreState { get; private set; }
    }

    /// <summary>Decides how a range follows the data.</summary>
    public sealed class RangeAdjuster
    {
        /// <summary>The range stays as set.</summary>
        public static readonly RangeAdjuster None = new RangeAdjuster();

        /// <summary>The range fits the data.</summary>
        public static readonly RangeAdjuster FitExactly = new RangeAdjuster();

        private RangeAdjuster()
        {
        }
    }

    /// <summary>Maps data values to relative positions (0 to 1) and back.</summary>
    public interface IDataMapper
    {
        /// <summary>Raised when the mapping changes.</summary>
        event EventHandler<DataMapperChangedEventArgs> DataMapperChanged;

        /// <summary>Type of the data.</summary>
        Type DataType { get; }

        /// <summary>Pans by <paramref name="panFactor"/> of the span, then zooms the span by <paramref name="zoomFactor"/>.</summary>
        void Transform(double panFactor, double zoomFactor);

        /// <summary>Restores a state given by a DataMapperChanged event.</summary>
        void Restore(object restoreState);
    }

    /// <summary>Maps values of <typeparamref name="TData"/>.</summary>
    public interface IDataMapper<TData> : IDataMapper
    {
        /// <summary>Describes the data type.</summary>
        IDataTypeDescriptor<TData> Descriptor { get; }

        /// <summary>Adjusts the mapping to the data.</summary>
        void AdjustRange(BufferCollection<TData> data, double minimumMargin, double maximumMargin);

        /// <summary>True if the value maps inside 0 to 1.</summary>
        bool Contains(TData value);

        /// <summary>Maps relative positions back to values.</summary>
        Buffer<TData> InverseMap(Buffer<double> relativeValues, Unit unit);

        /// <summary>Maps values to relative positions.</summary>
        Buffer<double> Map(Buffer<TData> values);

        /// <summary>Maps a value to a relative position.</summary>
        double Map(TData value);

        /// <summary>True if any value maps inside 0 to 1.</summary>
        bool Overlaps(BufferCollection<TData> data);

        /// <summary>Maps a relative position back to a value.</summary>
        bool TryInverseMap(double relativeValue, out TData value);
    }

    /// <summary>A data mapper that works on a range.</summary>
    public interface IRangeDataMapper
    {
        /// <summary>How the range follows the data.</summary>
        RangeAdjuster RangeAdjuster { get; set; }

        /// <summary>Returns the range.</summary>
        IRange GetRange();
    }

    /// <summary>A data mapper that works on a range of <typeparamref name="TData"/>.</summary>
    public interface IRangeDataMapper<TData> : IDataMapper<TData>, IRangeDataMapper
    {
        /// <summary>The mapped range.</summary>
        Range<TData> Range { get; set; }

        /// <summary>True if the maximum maps to 0 and the minimum to 1.</summary>
        bool IsInverted { get; set; }

        /// <summary>True if <paramref name="range"/> can be mapped.</summary>
        bool CanAcceptRange(Range<TData> range);

        /// <summary>Returns <paramref name="range"/> if it can be mapped, else the current range.</summary>
        Range<TData> CoerceRange(Range<TData> range);
    }

    /// <summary>Kind of a scale: makes its data mappers.</summary>
    public abstract class RangeScaleKind
    {
        /// <summary>The linear scale.</summary>
        public static readonly RangeScaleKind Linear = new LinearScaleKind();

        /// <summary>Name of the kind.</summary>
        public abstract string Name { get; }

        /// <summary>How the kind maps.</summary>
        public abstract MappingType Mapping { get; }

        /// <summary>Returns a new mapper for <typeparamref name="TData"/>.</summary>
        public abstract IRangeDataMapper<TData> CreateDataMapper<TData>();

        private sealed class LinearScaleKind : RangeScaleKind
        {
            public override string Name
            {
                get { return "Linear"; }
            }

            public override MappingType Mapping
            {
                get { return MappingType.Linear; }
            }

            public override IRangeDataMapper<TData> CreateDataMapper<TData>()
            {
                return new DataVisualization.Primitives.LinearDataMapper<TData>();
            }
        }
    }
}

namespace NationalInstruments.Controls.DataVisualization.Primitives
{
    /// <summary>Maps a range linearly onto 0 to 1.</summary>
    internal sealed class LinearDataMapper<TData> : IRangeDataMapper<TData>
    {
        private Range<TData> range;

        internal LinearDataMapper()
        {
            Descriptor = new ConvertibleDescriptor();
            range = new Range<TData>(Descriptor.FromDouble(0), Descriptor.FromDouble(10));
            RangeAdjuster = RangeAdjuster.None;
        }

        public event EventHandler<DataMapperChangedEventArgs> DataMapperChanged;

        public Type DataType
        {
            get { return typeof(TData); }
        }

        public IDataTypeDescriptor<TData> Descriptor { get; private set; }

        public RangeAdjuster RangeAdjuster { get; set; }

        public bool IsInverted { get; set; }

        public Range<TData> Range
        {
            get
            {
                return range;
            }

            set
            {
                var coerced = CoerceRange(value);
                if (!coerced.Equals(range))
                {
                    var old = range;
                    range = coerced;
                    DataMapperChanged?.Invoke(this, new DataMapperChangedEventArgs("Range", old));
                }
            }
        }

        private double Min
        {
            get { return Descriptor.ToDouble(range.Minimum); }
        }

        private double Span
        {
            get { return Descriptor.ToDouble(range.Maximum) - Min; }
        }

        public void AdjustRange(BufferCollection<TData> data, double minimumMargin, double maximumMargin)
        {
            var values = data.SelectMany(b => Enumerable.Range(0, b.Size).Select(i => Descriptor.ToDouble(b[i])))
                .Where(v => !double.IsNaN(v) && !double.IsInfinity(v)).ToList();
            if (RangeAdjuster == RangeAdjuster.None || values.Count == 0)
            {
                return;
            }

            double min = values.Min(), max = values.Max(), span = max - min;
            Range = new Range<TData>(Descriptor.FromDouble(min - (span * minimumMargin)), Descriptor.FromDouble(max + (span * maximumMargin)));
        }

        public bool CanAcceptRange(Range<TData> value)
        {
            if (value == null)
            {
                return false;
            }

            double min = Descriptor.ToDouble(value.Minimum), max = Descriptor.ToDouble(value.Maximum);
            return max > min && !double.IsInfinity(max - min) && !double.IsNaN(max - min);
        }

        public Range<TData> CoerceRange(Range<TData> value)
        {
            return CanAcceptRange(value) ? value : range;
        }

        public bool Contains(TData value)
        {
            double relative = Map(value);
            return relative >= 0 && relative <= 1;
        }

        public IRange GetRange()
        {
            return range;
        }

        public Buffer<TData> InverseMap(Buffer<double> relativeValues, Unit unit)
        {
            var values = new TData[relativeValues.Size];
            for (int i = 0; i < values.Length; i++)
            {
                TryInverseMap(relativeValues[i], out values[i]);
            }

            return BufferPool.Default.GetBuffer(values, unit);
        }

        public Buffer<double> Map(Buffer<TData> values)
        {
            return BufferPool.Default.GetBuffer(Enumerable.Range(0, values.Size).Select(i => Map(values[i])).ToArray(), Unit.None);
        }

        public double Map(TData value)
        {
            double relative = (Descriptor.ToDouble(value) - Min) / Span;
            return IsInverted ? 1 - relative : relative;
        }

        public bool Overlaps(BufferCollection<TData> data)
        {
            return data.Any(b => Enumerable.Range(0, b.Size).Any(i => Contains(b[i])));
        }

        public void Transform(double panFactor, double zoomFactor)
        {
            double center = Min + (Span * (0.5 + panFactor)), halfSpan = Span * zoomFactor / 2;
            Range = new Range<TData>(Descriptor.FromDouble(center - halfSpan), Descriptor.FromDouble(center + halfSpan));
        }

        public bool TryInverseMap(double relativeValue, out TData value)
        {
            double relative = IsInverted ? 1 - relativeValue : relativeValue;
            double result = Min + (relative * Span);
            value = Descriptor.FromDouble(result);
            return !double.IsNaN(result) && !double.IsInfinity(result);
        }

        public void Restore(object restoreState)
        {
            var state = restoreState as Range<TData>;
            if (state != null)
            {
                Range = state;
            }
        }

        private sealed class ConvertibleDescriptor : IDataTypeDescriptor<TData>
        {
            public double ToDouble(TData value)
            {
                return Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);
            }

            public TData FromDouble(double value)
            {
                return (TData)Convert.ChangeType(value, typeof(TData), System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }
}
