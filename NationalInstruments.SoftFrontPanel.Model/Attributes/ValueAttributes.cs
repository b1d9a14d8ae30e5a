/*
 * Concrete attributes that hold plain values and arrays. The array attributes compare elements
 * instead of references, so updating to a new array with the same contents raises no change
 * notification.
 */
using System;
using System.Globalization;
using System.Linq;

namespace NationalInstruments.SoftFrontPanel.Model
{
    public class BooleanAttribute : ValueAttribute<bool>, IBooleanAttribute
    {
        public BooleanAttribute(Action<IAttribute> changed, bool value)
            : base(changed, value)
        {
        }
    }

    public class StringAttribute : ValueAttribute<string>, IStringAttribute
    {
        public StringAttribute(Action<IAttribute> changed, string value)
            : base(changed, value)
        {
        }
    }

    public class DateTimeAttribute : ValueAttribute<DateTime>, IDateTimeAttribute
    {
        public DateTimeAttribute(Action<IAttribute> changed, DateTime value)
            : base(changed, value)
        {
        }

        /// <summary>
        /// The text depends on the culture of the calling thread, so it may differ between
        /// machines.
        /// </summary>
        public string CurrentValueAsString => CurrentValue.ToString(CultureInfo.CurrentCulture);
    }

    /// <summary>An attribute holding an array; it changes when the elements differ.</summary>
    public abstract class ArrayAttribute<T> : ValueAttribute<T[]>
    {
        /// <summary>
        /// A null array given at construction is stored as an empty array. Update may still store
        /// null later.
        /// </summary>
        protected ArrayAttribute(Action<IAttribute> changed, T[] value)
            : base(changed, value ?? Array.Empty<T>())
        {
        }

        /// <summary>
        /// This reports 0 for an empty array and also for a null one.
        /// </summary>
        public int Length => CurrentValue?.Length ?? 0;

        /// <summary>
        /// Two arrays are equal when they are the same reference or hold the same elements in
        /// order. Null and an empty array count as different.
        /// </summary>
        protected override bool ValueEquals(T[] first, T[] second) =>
            first == second || (first != null && second != null && first.SequenceEqual(second));
    }

    public class StringArrayAttribute : ArrayAttribute<string>, IStringArrayAttribute
    {
        /// <summary>
        /// Because of params, calling with no values gives an empty array.
        /// </summary>
        public StringArrayAttribute(Action<IAttribute> changed, params string[] value)
            : base(changed, value)
        {
        }
    }

    public class IntegerArrayAttribute : ArrayAttribute<long>, IIntegerArrayAttribute
    {
        public IntegerArrayAttribute(Action<IAttribute> changed, params long[] value)
            : base(changed, value)
        {
        }
    }

    public class DigitalSampleArrayAttribute : ArrayAttribute<ulong>, IDigitalSampleArrayAttribute
    {
        public DigitalSampleArrayAttribute(Action<IAttribute> changed, params ulong[] value)
            : base(changed, value)
        {
        }
    }
}
