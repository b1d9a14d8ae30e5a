// Stand-in for NI Measurement Studio's plot data descriptions: relative data and a renderer's data requirements.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using NationalInstruments.DataInfrastructure;

namespace NationalInstruments.Controls.Data
{
    /// <summary>Relative plot data, one buffer per dimension.</summary>
    public class RelativeDataCollection : ReadOnlyCollection<Buffer<double>>
    {
        /// <summary>Creates the collection.</summary>
        public RelativeDataCollection(IList<Buffer<double>> data)
            : base(data)
        {
        }
    }

    /// <summary>Which data points a renderer leaves out.</summary>
    public enum DataCulling
    {
        /// <summary>None.</summary>
        None
    }

    /// <summary>How a renderer thins out data.</summary>
    public enum DataDecimation
    {
        /// <summary>Not at all.</summary>
        None
    }

    /// <summary>Where the values of a data dimension come from.</summary>
    public enum DataDimensionSource
    {
        /// <summary>The sample indices.</summary>
        IndexData,

        /// <summary>The sample values.</summary>
        SampleData
    }

    /// <summary>Which scale a data dimension maps on.</summary>
    public enum DataDimensionScale
    {
        /// <summary>The horizontal scale.</summary>
        IndependentScale,

        /// <summary>The vertical scale.</summary>
        DependentScale
    }

    /// <summary>A dimension of the data a renderer needs.</summary>
    public sealed class DataDimension
    {
        /// <summary>Creates the dimension.</summary>
        public DataDimension(DataDimensionSource source, DataDimensionScale scale)
        {
            Source = source;
            Scale = scale;
        }

        /// <summary>Where the values come from.</summary>
        public DataDimensionSource Source { get; private set; }

        /// <summary>Scale they map on.</summary>
        public DataDimensionScale Scale { get; private set; }
    }

    /// <summary>The data a renderer needs.</summary>
    public sealed class DataRequirements
    {
        /// <summary>Creates the requirements.</summary>
        public DataRequirements(DataCulling culling, DataDecimation decimation, IList<DataDimension> dimensions)
        {
            Culling = culling;
            Decimation = decimation;
            Dimensions = new ReadOnlyCollection<DataDimension>(dimensions);
        }

        /// <summary>Points left out.</summary>
        public DataCulling Culling { get; private set; }

        /// <summary>Thinning out.</summary>
        public DataDecimation Decimation { get; private set; }

        /// <summary>The dimensions, in the order of the relative data.</summary>
        public ReadOnlyCollection<DataDimension> Dimensions { get; private set; }
    }
}
