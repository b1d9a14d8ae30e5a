/*
 * Sets up the SPI settings panel and sizes its digit-picker column for the current UI language.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Model = NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    public partial class MsoSpiBusSettingsView : UserControl
    {
        const int DigitPickerColumnWidthForGerman = 135;
        const int DefaultDigitPickerColumnWidth = 131;

        /// <summary>
        /// Width map built with a default of 131 and an override of 135 for German (Germany).
        /// </summary>
        private static readonly IDictionary<Model.Language, double> DigitPickerColumnWidthForLanguage = MsoParallelBusSettingsView.CreateLanguageToDoubleDictionary(
            DefaultDigitPickerColumnWidth,
            new Dictionary<Model.Language, double>
            {
                { Model.Language.GermanGermany, DigitPickerColumnWidthForGerman },
            });

        public MsoSpiBusSettingsView()
        {
            InitializeComponent();
            // This must follow InitializeComponent, because DigitPickerColumnDefinition only
            // exists once the XAML has been loaded.
            DigitPickerColumnDefinition.Width = new GridLength(DigitPickerColumnWidthForLanguage[Model.LanguageUtility.CurrentUICultureLanguage]);
        }
    }
}
