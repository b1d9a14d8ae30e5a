using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The program's settings on this computer, kept as text values in Settings.json of <see cref="Folder"/>.</summary>
    internal static class LocalSettings
    {
        private static readonly object Gate = new object();

        /// <summary>Gets or sets the folder of the settings, the autosaved configurations and the usage records.</summary>
        internal static string Folder { get; set; } = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "National Instruments", "NI-VirtualBench");

        private static string FilePath => Path.Combine(Folder, "Settings.json");

        /// <summary>Gets the value of <paramref name="key"/>; null when it was never set.</summary>
        internal static string Get(string key)
        {
            lock (Gate)
            {
                return Read().TryGetValue(key, out string value) ? value : null;
            }
        }

        internal static void Set(string key, string value)
        {
            lock (Gate)
            {
                var settings = Read();
                settings[key] = value;
                Directory.CreateDirectory(Folder);
                File.WriteAllText(FilePath, JsonSerializer.Serialize(settings));
            }
        }

        private static Dictionary<string, string> Read()
        {
            try
            {
                return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath));
            }
            catch (Exception exception) when (exception is IOException || exception is JsonException)
            {
                return new Dictionary<string, string>();
            }
        }
    }
}
