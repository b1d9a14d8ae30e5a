namespace NationalInstruments.SoftFrontPanel.UserInterface
{
	using NationalInstruments.SoftFrontPanel.Controls;

	/// <summary>
	/// Interaction logic for ModeSelector.xaml
	/// </summary>
    public partial class ModeSelector : SettingsWindow
	{
        /// <summary>
        /// Initializes a new instance of the <see cref="ModeSelector"/> class.
        /// </summary>
        public ModeSelector()
            : base(null)
        {
            // Builds the layout from the XAML file; named controls are unavailable before this
            // call.
            this.InitializeComponent();
        }
	}
}
