using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>
    /// An attribute holding one of its supported values, each with a display name given by its creator.
    /// Setting an unsupported value is refused (the value stays).
    /// </summary>
    public class EnumAttribute<T> : ValueAttribute<T>, IEnumAttribute<T>
        where T : struct, Enum
    {
        public EnumAttribute(Action<IAttribute> changed, T value, params (T Value, string Name)[] supported)
            : base(changed, value)
        {
            SupportedEnumValuePairs = ToPairs(supported);
        }

        public ReadOnlyCollection<KeyValuePair<T, string>> SupportedEnumValuePairs { get; private set; }

        public string CurrentValueAsString =>
            SupportedEnumValuePairs.Where(pair => pair.Key.Equals(CurrentValue)).Select(pair => pair.Value).FirstOrDefault()
            ?? CurrentValue.ToString();

        /// <summary>Changes the supported values; an unsupported current value becomes the first supported one.</summary>
        public void SetSupportedValues(params (T Value, string Name)[] supported)
        {
            var pairs = ToPairs(supported);
            bool listChanged = !pairs.SequenceEqual(SupportedEnumValuePairs);
            SupportedEnumValuePairs = pairs;
            var value = CurrentValue;
            if (!Coerce(ref value) && supported.Length > 0)
            {
                Update(supported[0].Value);
            }
            else if (listChanged)
            {
                OnChanged();
            }
        }

        protected override bool Coerce(ref T value)
        {
            var candidate = value;
            return SupportedEnumValuePairs.Any(pair => pair.Key.Equals(candidate));
        }

        private static ReadOnlyCollection<KeyValuePair<T, string>> ToPairs((T Value, string Name)[] supported) =>
            supported.Select(item => new KeyValuePair<T, string>(item.Value, item.Name)).ToList().AsReadOnly();
    }
}
