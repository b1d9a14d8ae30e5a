using System;
using System.Linq;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The user's theme and language; they persist on this computer and are loaded at first use.</summary>
    public sealed class Personalization
    {
        private static Personalization instance;

        private readonly EnumAttribute<UITheme> theme =
            new EnumAttribute<UITheme>(null, UITheme.Dark, (UITheme.Dark, "Dark"), (UITheme.Light, "Light"));

        private readonly EnumAttribute<UIAccentColor> accentColor =
            new EnumAttribute<UIAccentColor>(null, UIAccentColor.Blue, (UIAccentColor.Blue, "Blue"));

        /// <summary>The language, with the culture name of each language as its text (empty for the system's).</summary>
        private readonly EnumAttribute<Language> language = new EnumAttribute<Language>(null, Model.Language.System,
            LanguageUtility.CultureNames.Select(pair => (pair.Key, pair.Value)).Prepend((Model.Language.System, string.Empty)).ToArray());

        private Personalization()
        {
            Load();
        }

        public static Personalization Instance => instance ??= new Personalization();

        public IEnumAttribute<UITheme> Theme => theme;

        public IEnumAttribute<UIAccentColor> AccentColor => accentColor;

        public IEnumAttribute<Language> Language => language;

        public void UpdateTheme(UITheme value) => Update(theme, value);

        public void UpdateLanguage(Language value) => Update(language, value);

        /// <summary>Reads the persisted values again (e.g. after the settings folder changed).</summary>
        internal void Load()
        {
            theme.Update(Read(theme, UITheme.Dark));
            language.Update(Read(language, Model.Language.System));
        }

        private static T Read<T>(EnumAttribute<T> attribute, T fallback)
            where T : struct, Enum =>
            Enum.TryParse(LocalSettings.Get(typeof(T).Name), out T value) && attribute.SupportedEnumValuePairs.Any(pair => pair.Key.Equals(value))
                ? value : fallback;

        private static void Update<T>(EnumAttribute<T> attribute, T value)
            where T : struct, Enum
        {
            attribute.CurrentValue = value;
            LocalSettings.Set(typeof(T).Name, attribute.CurrentValue.ToString());
        }
    }
}
