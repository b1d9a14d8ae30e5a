using System.Collections.Generic;

namespace NationalInstruments.SoftFrontPanel.Model
{
    public abstract partial class Instrument
    {
        private readonly Dictionary<string, IAttribute> settings = new Dictionary<string, IAttribute>();

        /// <summary>The attributes a configuration saves and loads, by their key.</summary>
        internal IReadOnlyDictionary<string, IAttribute> Settings => settings;

        /// <summary>Registers <paramref name="attribute"/> as a setting saved in configurations under <paramref name="key"/>.</summary>
        protected TAttribute Setting<TAttribute>(string key, TAttribute attribute)
            where TAttribute : IAttribute
        {
            settings[key] = attribute;
            return attribute;
        }
    }
}
