// Stand-in for NI Measurement Studio's Range<T> value type.
using System;
using System.Collections.Generic;

namespace NationalInstruments.Controls
{
    /// <summary>A range of values.</summary>
    public interface IRange
    {
    }

    /// <summary>Creates ranges (also reachable as NationalInstruments.Range, see there).</summary>
    public static class Range
    {
        /// <summary>Returns the range from <paramref name="minimum"/> to <paramref name="maximum"/>.</summary>
        public static Range<T> Create<T>(T minimum, T maximum)
        {
            return new Range<T>(minimum, maximum);
        }
    }

    /// <summary>An immutable range from <see cref="Minimum"/> to <see cref="Maximum"/>.</summary>
    public sealed class Range<T> : IRange, IEquatable<Range<T>>
    {
        /// <summary>Creates the range; the bounds are put in order.</summary>
        public Range(T minimum, T maximum)
        {
            bool inOrder = Comparer<T>.Default.Compare(minimum, maximum) <= 0;
            Minimum = inOrder ? minimum : maximum;
            Maximum = inOrder ? maximum : minimum;
        }

        /// <summary>Lower bound.</summary>
        public T Minimum { get; private set; }

        /// <summary>Upper bound.</summary>
        public T Maximum { get; private set; }

        /// <inheritdoc/>
        public bool Equals(Range<T> other)
        {
            return other != null
                && EqualityComparer<T>.Default.Equals(Minimum, other.Minimum)
                && EqualityComparer<T>.Default.Equals(Maximum, other.Maximum);
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return Equals(obj as Range<T>);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return HashCode.Combine(Minimum, Maximum);
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return Minimum + ", " + Maximum;
        }
    }
}

namespace NationalInstruments
{
    /// <summary>
    /// Creates ranges. The program calls Range.Create in files that import both System and NationalInstruments.Controls;
    /// since .NET has System.Range, only a type in an enclosing namespace of the callers resolves without ambiguity.
    /// </summary>
    public static class Range
    {
        /// <summary>Returns the range from <paramref name="minimum"/> to <paramref name="maximum"/>.</summary>
        public static Controls.Range<T> Create<T>(T minimum, T maximum)
        {
            return Controls.Range.Create(minimum, maximum);
        }
    }
}
