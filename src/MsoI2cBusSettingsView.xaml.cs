/*
 * Settings view for an I2C bus whose address-format grid column width is chosen by the current UI
 * language.
 */
using NationalInstruments.SoftFrontPanel.Model;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// Interaction logic for MsoI2cBusSettingsView.xaml
    /// </summary>
    public partial class MsoI2cBusSettingsView : UserControl
    {
        const int AddressFormatColumnWidthForGerman = 163;
        const int DefaultAddressFormatColumnWidth = 157;
        /// <summary>
        /// Built by a helper shared with the parallel bus view, from a default width of 157 and a
        /// German override of 163. The constructor indexes this dictionary directly, so a language
        /// without an entry would throw KeyNotFoundException.
        /// </summary>
        static readonly IDictionary<Language, double> AddressFormatColumnWidthForLanguage = MsoParallelBusSettingsView.CreateLanguageToDoubleDictionary(
                                                                                 DefaultAddressFormatColumnWidth, 
                                                                                 new Dictionary<Language, double>
                                                                                 {
                                                                                     { NationalInstruments.SoftFrontPanel.Model.Language.German, AddressFormatColumnWidthForGerman }
                                                                                 });

        #region Construction

        public MsoI2cBusSettingsView()
        {
            InitializeComponent();
            // This runs after InitializeComponent because the column definition comes from the
            // loaded XAML. For example, a German UI gets a 163-unit column.
            AddressFormatColumnDefinition.Width =
                new GridLength(AddressFormatColumnWidthForLanguage[LanguageUtility.CurrentUICultureLanguage]);
        }

        #endregion Construction
    }
}
