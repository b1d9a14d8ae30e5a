using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>Whether the user may set an attribute.</summary>
    public enum AttributeAccess
    {
        ReadOnly,
        ReadWrite
    }

    /// <summary>A setting or reading of an instrument, as the user interface sees it.</summary>
    public interface IAttribute
    {
        /// <summary>Gets whether the attribute applies in the current configuration.</summary>
        bool Available { get; }

        AttributeAccess Access { get; }
    }

    public interface IBooleanAttribute : IAttribute
    {
        bool CurrentValue { get; set; }
    }

    public interface IStringAttribute : IAttribute
    {
        string CurrentValue { get; set; }
    }

    public interface IDateTimeAttribute : IAttribute
    {
        DateTime CurrentValue { get; set; }

        string CurrentValueAsString { get; }
    }

    public interface IIntegerAttribute : IAttribute
    {
        long CurrentValue { get; set; }

        long Minimum { get; }

        long Maximum { get; }

        AttributeUnits Units { get; }
    }

    public interface IDoubleAttribute : IAttribute
    {
        double CurrentValue { get; set; }

        double Minimum { get; }

        double Maximum { get; }

        AttributeUnits Units { get; }

        /// <summary>Gets the .NET format string for <see cref="CurrentValue"/>, minimum and maximum.</summary>
        string FormatString { get; }

        /// <summary>Gets the number of significant digits of <see cref="FormattedValue"/>.</summary>
        int NumberOfDigits { get; }

        /// <summary>Gets whether a measured value is uncertain (for example too few periods acquired).</summary>
        bool CurrentValueIsUncertain { get; }

        /// <summary>Gets the value scaled by the metric prefix of <see cref="FormattedUnits"/>.</summary>
        string FormattedValue { get; }

        /// <summary>Gets the units with the metric prefix that <see cref="FormattedValue"/> uses.</summary>
        string FormattedUnits { get; }

        string FormattedValueWithUnits { get; }
    }

    /// <summary>An attribute holding one of a supported subset of the values of <typeparamref name="T"/>.</summary>
    public interface IEnumAttribute<T> : IAttribute
    {
        T CurrentValue { get; set; }

        /// <summary>Gets the supported values, each with its display name.</summary>
        ReadOnlyCollection<KeyValuePair<T, string>> SupportedEnumValuePairs { get; }

        /// <summary>Gets the display name of <see cref="CurrentValue"/>.</summary>
        string CurrentValueAsString { get; }
    }

    public interface IStringArrayAttribute : IAttribute
    {
        string[] CurrentValue { get; set; }

        int Length { get; }
    }

    public interface IIntegerArrayAttribute : IAttribute
    {
        long[] CurrentValue { get; set; }
    }

    /// <summary>Digital samples; bit n of a sample is the state of line n.</summary>
    public interface IDigitalSampleArrayAttribute : IAttribute
    {
        int Length { get; }
    }
}
