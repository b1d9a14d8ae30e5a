using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The languages the user interface offers and their cultures.</summary>
    public static class LanguageUtility
    {
        /// <summary>The culture of each language but <see cref="Language.System"/>.</summary>
        internal static readonly IReadOnlyDictionary<Language, string> CultureNames = new Dictionary<Language, string>
        {
            { Language.English, "en-US" },
            { Language.French, "fr-FR" },
            { Language.German, "de-DE" },
            { Language.Japanese, "ja-JP" },
            { Language.Korean, "ko-KR" },
            { Language.ChineseSimplified, "zh-CN" }
        };

        /// <summary>Gets each language with its name in that language.</summary>
        public static IReadOnlyDictionary<Language, string> NativeNameForLanguage { get; } = new Dictionary<Language, string>
        {
            { Language.System, "System Default" },
            { Language.English, "English" },
            { Language.French, "Français" },
            { Language.German, "Deutsch" },
            { Language.Japanese, "日本語" },
            { Language.Korean, "한국어" },
            { Language.ChineseSimplified, "简体中文" }
        };

        /// <summary>Gets the language of the current user interface culture.</summary>
        public static Language CurrentUICultureLanguage => LanguageOf(CultureInfo.CurrentUICulture);

        public static bool OperatingSystemIsWindowsXp => OperatingSystem.IsWindows() && Environment.OSVersion.Version.Major == 5;

        /// <summary>Returns the culture of the offered language nearest to <paramref name="culture"/> (English if none is).</summary>
        public static CultureInfo CoerceCultureInfo(CultureInfo culture) => CultureInfo.GetCultureInfo(CultureNames[LanguageOf(culture)]);

        /// <summary>Returns whether this computer knows the culture of <paramref name="language"/>.</summary>
        public static bool IsCharacterSetForLanguageInstalled(Language language) =>
            language == Language.System ||
            CultureInfo.GetCultures(CultureTypes.SpecificCultures).Any(culture => culture.Name == CultureNames[language]);

        private static Language LanguageOf(CultureInfo culture) =>
            CultureNames.Where(pair => pair.Value.StartsWith(culture.TwoLetterISOLanguageName + "-", StringComparison.Ordinal))
                .Select(pair => pair.Key).DefaultIfEmpty(Language.English).First();
    }
}
