/*
 * Keeps a value restricted to a fixed list of value/name pairs, refuses any value outside the
 * list, and names the current value from that list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>An attribute holding one of a list of values (e.g. sample rates), each with a display name.</summary>
    internal sealed class ListAttribute<T> : ValueAttribute<T>, IEnumAttribute<T>
    {
        public ListAttribute(Action<IAttribute> changed, T value, IEnumerable<(T Value, string Name)> supported)
            : base(changed, value)
        {
            SupportedEnumValuePairs = supported.Select(p => new KeyValuePair<T, string>(p.Value, p.Name)).ToList().AsReadOnly();
        }

        public ReadOnlyCollection<KeyValuePair<T, string>> SupportedEnumValuePairs { get; }

        /// <summary>
        /// Falls back to the value's own ToString when no listed pair matches the current value.
        /// </summary>
        public string CurrentValueAsString =>
            SupportedEnumValuePairs.Where(p => ValueEquals(p.Key, CurrentValue)).Select(p => p.Value).FirstOrDefault() ?? CurrentValue.ToString();

        /// <summary>
        /// Accepts a value only if it equals a listed key by ValueEquals, and never changes the
        /// value itself.
        /// </summary>
        protected override bool Coerce(ref T value)
        {
            // A ref parameter cannot be captured by a lambda, so it is copied first.
            var candidate = value;
            return SupportedEnumValuePairs.Any(p => ValueEquals(p.Key, candidate));
        }
    }
}
