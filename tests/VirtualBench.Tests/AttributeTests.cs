/*
 * Checks the attribute types: range clamping, supported enum values, read-only access, change
 * notification and unit formatting. Every attribute passes itself to the owner callback when it
 * changes. Each test collects those callbacks in changes, so the list shows exactly which
 * operations count as a change.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using NationalInstruments.SoftFrontPanel.Model;
using Xunit;

namespace VirtualBench.Tests
{
    public class AttributeTests
    {
        private readonly List<IAttribute> changes = new List<IAttribute>();

        /// <summary>
        /// A voltage from −10 to 10 that starts at 1, reports to changes, and formats with only the
        /// given metric prefixes.
        /// </summary>
        private DoubleAttribute Volts(params MetricPrefix[] prefixes) =>
            new DoubleAttribute(changes.Add, 1, -10, 10, new AttributeUnits("V", prefixes));

        [Fact]
        public void NumericValuesAreClampedIntoTheirRangeAndNaNIsRefused()
        {
            var volts = Volts();
            volts.CurrentValue = 12;
            Assert.Equal(10, volts.CurrentValue);
            // NaN is refused outright rather than clamped, so the value stays 10 and no change is
            // recorded.
            volts.CurrentValue = double.NaN;
            Assert.Equal(10, volts.CurrentValue);
            // Narrowing the range pulls the current 10 down to 5, and that is a change too.
            volts.SetRange(-5, 5);
            Assert.Equal(5, volts.CurrentValue);
            var count = new IntegerAttribute(changes.Add, 3, 1, 8);
            count.CurrentValue = -4;
            Assert.Equal(1, count.CurrentValue);
            // Three changes are expected: clamp to 10, shrink to 5, and the integer clamp from −4
            // to 1.
            Assert.Equal(new IAttribute[] { volts, volts, count }, changes);
        }

        [Fact]
        public void EnumRefusesUnsupportedValuesAndNamesItsValues()
        {
            var day = new EnumAttribute<DayOfWeek>(changes.Add, DayOfWeek.Monday, (DayOfWeek.Monday, "Mon"), (DayOfWeek.Friday, "Fri"));
            // Sunday is not among the supported values, so Monday stays and nothing is reported.
            day.CurrentValue = DayOfWeek.Sunday;
            Assert.Equal("Mon", day.CurrentValueAsString);
            Assert.Empty(changes);
            // Removing Monday from the supported values moves the value to Friday and reports one
            // change.
            day.SetSupportedValues((DayOfWeek.Friday, "Fri"));
            Assert.Equal(DayOfWeek.Friday, day.CurrentValue);
            Assert.Single(changes);
        }

        [Fact]
        public void ReadOnlyRefusesTheUserButNotTheOwner()
        {
            var volts = Volts();
            volts.Access = AttributeAccess.ReadOnly;
            volts.CurrentValue = 2;
            Assert.Equal(1, volts.CurrentValue);
            // Update is the owner's path; it passes a read-only attribute and here stores 20 even
            // though the range is −10 to 10.
            volts.Update(20);
            Assert.Equal(20, volts.CurrentValue);
        }

        [Fact]
        public void OwnerIsToldOfEveryChangeButNotOfSameValues()
        {
            var volts = Volts();
            var samples = new IntegerArrayAttribute(changes.Add, 1, 2);
            // Setting the value it already has, the same array contents, or Available to its
            // current true are all non-changes.
            volts.CurrentValue = 1;
            samples.Update(new long[] { 1, 2 });
            volts.Available = true;
            Assert.Empty(changes);
            volts.Available = false;
            volts.Access = AttributeAccess.ReadOnly;
            samples.Update(new long[] { 1 });
            // Availability and access changes count the same as value changes, so volts appears
            // twice.
            Assert.Equal(new IAttribute[] { volts, volts, samples }, changes);
        }

        [Theory]
        [InlineData(0.0123, "12.30 mV")]
        [InlineData(4.5, "4.500 V")]
        [InlineData(0.0, "0.000 V")]
        [InlineData(0.0000021, "0.002 mV")]
        public void FormattedValueUsesTheSupportedPrefixes(double value, string expected)
        {
            // Invariant culture fixes the decimal point, so the expected strings match on any
            // machine.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            // Only milli and none are allowed, so 0.0000021 V is shown as 0.002 mV rather than in
            // micro.
            var volts = Volts(MetricPrefix.Milli, MetricPrefix.None);
            volts.Update(value);
            Assert.Equal(expected, volts.FormattedValueWithUnits);
        }
    }
}
