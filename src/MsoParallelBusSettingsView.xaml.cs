/*
 * Sizes the last grid column of the parallel bus settings view according to the current UI
 * language, using a width table that is built once and covers every Language value.
 */
namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using NationalInstruments.SoftFrontPanel.Model;
    using Strings = NationalInstruments.SoftFrontPanel.Resources.Strings;

    /// <summary>
    /// Interaction logic for MsoParallelBusSettingsView.xaml
    /// </summary>
    public partial class MsoParallelBusSettingsView
    {
        /// <summary>
        /// German gets the wider last column, and every other language uses the default width.
        /// </summary>
        private const int LastColumnWidthForGerman = 163;
        private const int DefaultLastColumnWidth = 157;

        /// <summary>
        /// Built once as a static field and shared by every instance of the view.
        /// </summary>
        private static readonly IDictionary<Language, double> LastColumnGridLengthForLanguage =
            CreateLanguageToDoubleDictionary(
                DefaultLastColumnWidth, new Dictionary<Language, double>()
                {
                    { NationalInstruments.SoftFrontPanel.Model.Language.German, LastColumnWidthForGerman }
                });

        /// <summary>
        /// Initializes a new instance of the MsoParallelBusSettingsView class.
        /// </summary>
        public MsoParallelBusSettingsView()
        {
            this.InitializeComponent();
            // Because the table has an entry for each Language enum value, the lookup finds any
            // defined language; German gives a width of 163 and any other language gives 157.
            this.LastColumnDefinition.Width = new GridLength(LastColumnGridLengthForLanguage[LanguageUtility.CurrentUICultureLanguage]);
        }

        /// <summary>
        /// Makes one entry per value of the Language enum, using the exceptions value where one
        /// exists and defaultValue otherwise; when exceptions is null, every language gets
        /// defaultValue.
        /// </summary>
        internal static IDictionary<Language, double> CreateLanguageToDoubleDictionary(
            double defaultValue,
            IDictionary<Language, double> exceptions = null)
        {
            return (from Language language in Enum.GetValues(typeof(Language))
                    select language).ToDictionary(
                        language => language,
                        language => exceptions != null && exceptions.ContainsKey(language)
                            ? exceptions[language]
                            : defaultValue);
        }
    }
}
