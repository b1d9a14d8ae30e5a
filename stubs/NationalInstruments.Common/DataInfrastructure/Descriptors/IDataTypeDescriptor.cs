// Stand-in for NI DataInfrastructure's data type descriptors.
namespace NationalInstruments.DataInfrastructure.Descriptors
{
    /// <summary>Describes a data type: how its values convert to and from double.</summary>
    public interface IDataTypeDescriptor<T>
    {
        /// <summary>Converts <paramref name="value"/> to double.</summary>
        double ToDouble(T value);

        /// <summary>Converts <paramref name="value"/> from double.</summary>
        T FromDouble(double value);
    }
}
