using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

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

        /// <summary>Gets the settings as a configuration section; an instrument adds those that are no registered attribute (e.g. objects the user adds).</summary>
        internal virtual JsonObject SaveSettings() => SaveAttributes(Settings);

        /// <summary>Sets the settings found in a configuration section as the user would.</summary>
        internal virtual void LoadSettings(JsonObject section) => LoadAttributes(Settings, section);

        internal static JsonObject SaveAttributes(IEnumerable<KeyValuePair<string, IAttribute>> attributes)
        {
            var section = new JsonObject();
            foreach (var (key, attribute) in attributes)
            {
                var property = ValueProperty(attribute);
                section[key] = JsonSerializer.SerializeToNode(property.GetValue(attribute), property.PropertyType, Device.JsonOptions);
            }
            return section;
        }

        internal static void LoadAttributes(IEnumerable<KeyValuePair<string, IAttribute>> attributes, JsonObject section)
        {
            foreach (var (key, attribute) in attributes.Where(setting => section[setting.Key] != null))
            {
                var property = ValueProperty(attribute);
                property.SetValue(attribute, section[key].Deserialize(property.PropertyType, Device.JsonOptions));
            }
        }
    }
}
