namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// The part of a numeric attribute that a text control shows.
    /// </summary>
    internal enum NumericAttributeField
    {
        /// <summary>The current value in the attribute's format.</summary>
        Value,

        /// <summary>The minimum of the valid range.</summary>
        Minimum,

        /// <summary>The maximum of the valid range.</summary>
        Maximum,

        /// <summary>The units.</summary>
        Units,

        /// <summary>The units with their metric prefix.</summary>
        FormattedUnits,

        /// <summary>The value with its units and metric prefix.</summary>
        FormattedValueWithUnits,

        /// <summary>The unformatted value followed by the units.</summary>
        UnformattedValueWithUnitExponent,

        /// <summary>The value as coerced into the attribute's range: its current value.</summary>
        CoercedValue = Value,

        /// <summary>The lower bound of the attribute's range.</summary>
        LowerBound = Minimum
    }
}
