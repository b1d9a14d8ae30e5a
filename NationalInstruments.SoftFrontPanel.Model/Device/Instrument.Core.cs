using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>What the device does with each of its instruments.</summary>
    public abstract partial class Instrument
    {
        /// <summary>
        /// The device starts: the settings are written to the hardware and the state observer is told that the
        /// configuration is read (the first time, then all attributes). An instrument that acquires overrides this
        /// to start acquiring (calling the base).
        /// </summary>
        internal virtual void OnDeviceStart()
        {
            UpdateHardwareWithAction(() => { });
            StateObserver?.OnStart(this);
            StateObserver?.OnQueryConfiguration(this);
            TellConfigurationOnce();
        }

        internal virtual void OnDeviceStop() => StateObserver?.OnStop(this);

        internal virtual void OnDeviceClose() => StateObserver?.OnClose(this);

        private readonly Dictionary<string, IAttribute> readings = new Dictionary<string, IAttribute>();

        /// <summary>Registers <paramref name="attribute"/> as a reading the data export writes under <paramref name="key"/>.</summary>
        protected void Reading(string key, IAttribute attribute) => readings[key] = attribute;

        /// <summary>
        /// Writes the data of the instrument as CSV lines "instrument,name,value": its settings, then its readings.
        /// An instrument with acquired data overrides this to add them.
        /// </summary>
        internal virtual void WriteData(TextWriter writer)
        {
            foreach (var setting in Settings.Concat(readings))
            {
                object value = ValueProperty(setting.Value).GetValue(setting.Value);
                string text = value is IEnumerable items && !(value is string)
                    ? string.Join(";", items.Cast<object>().Select(item => Convert.ToString(item, CultureInfo.InvariantCulture)))
                    : Convert.ToString(value, CultureInfo.InvariantCulture);
                writer.WriteLine(string.Join(",", new[] { Name.CurrentValue, setting.Key, text }.Select(CsvField)));
            }
        }

        /// <summary>Gets the CurrentValue property of an attribute, which all value attributes have.</summary>
        internal static PropertyInfo ValueProperty(IAttribute attribute) => attribute.GetType().GetProperty("CurrentValue");

        internal static string CsvField(string text) =>
            text == null || text.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0 ? text : "\"" + text.Replace("\"", "\"\"") + "\"";
    }
}
