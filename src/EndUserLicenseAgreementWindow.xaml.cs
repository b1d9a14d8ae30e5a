/*
 * Modal license dialog that, on construction, loads an RTF license file from the application's
 * base directory into a RichTextBox and sends link clicks inside it to an external process launch.
 * Accepting sets a true DialogResult and closes the window, so a caller using ShowDialog can tell
 * acceptance apart from any other way of closing.
 */
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Resources;
using System;
using System.IO;
using System.Windows;
using System.Windows.Documents;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    //==========================================================================================
    /// <summary>
    /// Class responsible for the logic behind the EndUserLicenseAgreement window
    /// </summary>
    public sealed partial class EndUserLicenseAgreementWindow : SettingsWindow
    {
        #region Constructors (1)

        //==========================================================================================
        /// <summary>
        /// Initializes a new instance of the <see cref="EndUserLicenseAgreementWindow"/> class.
        /// </summary>
        /// <overloads>
        /// This constructor initializes a new instance of the EndUserLicenseAgreementWindow class.
        /// </overloads>
        public EndUserLicenseAgreementWindow()
            : base(null)
        {
            // This call must run before InitializeRichTextBox, because that method uses named
            // elements that the markup creates.
            InitializeComponent();
            InitializeRichTextBox();
        }

        //==========================================================================================
        #endregion Constructors
        #region Properties (1)

        /*------------------------------------------------------------------------------------------*/
        /// <summary>
        /// License agreement for pre-release software
        /// </summary>
        public string LicenseAgreementForPrereleaseSoftware => string.Empty;

        /*------------------------------------------------------------------------------------------*/
        #endregion Properties
        #region Methods (3)

        //==========================================================================================
        private void InitializeRichTextBox()
        {
            PrereleaseSoftwareTextBlock.Text = LicenseAgreementForPrereleaseSoftware;

            // The license path is resolved against the application's base directory, not the
            // current working directory, so the file has to sit beside the executable; if the file
            // is missing, File.OpenRead throws out of the constructor.
            string executingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            string eulaFilePath = Path.Combine(executingDirectory, Strings.EulaFileName);
            FileStream eulaStream = File.OpenRead(eulaFilePath);
            LicenseRichTextBox.Selection.Load(eulaStream, DataFormats.Rtf);

            // The RequestNavigate event raised by any Hyperlink in the loaded document bubbles up
            // to the box and is handled here.
            LicenseRichTextBox.AddHandler(Hyperlink.RequestNavigateEvent, new RoutedEventHandler(OnHyperlinkClicked));
        }


        //==========================================================================================
        private void OnAcceptedClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        //==========================================================================================
        private void OnHyperlinkClicked(object sender, RoutedEventArgs e)
        {
            // e.Source is the element that raised the event, and the cast assumes that element is
            // a Hyperlink.
            Hyperlink link = (Hyperlink)e.Source;

            CommandUtility.StartProcess(link.NavigateUri.ToString());
            // Marking the event handled stops it from bubbling further to ancestor elements.
            e.Handled = true;
        }

        //==========================================================================================
        #endregion Methods
    }
}
