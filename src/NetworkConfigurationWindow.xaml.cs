/*
 * Code-behind for the network settings window, which is its own data context, so XAML bindings
 * resolve against the four Ethernet text properties registered here. On the first layout pass
 * where the adorner layer exists, it adds IP, subnet, gateway and DNS validation rules to the Text
 * bindings of the entry boxes and validates them once. Later calls to ValidateEthernetTextBoxes
 * rerun those rules. Validation error events from the boxes are raised again as
 * EthernetTextBoxValidationChanged, and the dismiss button closes the modal window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Navigation;
using NationalInstruments.SoftFrontPanel.Controls;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
	public partial class NetworkConfigurationWindow
	{
		/// <summary>
		/// Each property holds one Ethernet field as text and defaults to an empty string; bindings
		/// refer to the registered name, not the field name.
		/// </summary>
		public static readonly DependencyProperty EthernetIpAddressEntryProperty = DependencyProperty.Register(
			"EthernetIpAddress",
			typeof(string),
			typeof(NetworkConfigurationWindow),
			new PropertyMetadata(string.Empty)
			);

		public static readonly DependencyProperty EthernetSubnetEntryProperty = DependencyProperty.Register(
			"EthernetSubnet",
			typeof(string),
			typeof(NetworkConfigurationWindow),
			new PropertyMetadata(string.Empty)
			);

		public static readonly DependencyProperty EthernetGatewayEntryProperty = DependencyProperty.Register(
			"EthernetGateway",
			typeof(string),
			typeof(NetworkConfigurationWindow),
			new PropertyMetadata(string.Empty)
			);

		public static readonly DependencyProperty EthernetDnsServerEntryProperty = DependencyProperty.Register(
			"EthernetDnsServer",
			typeof(string),
			typeof(NetworkConfigurationWindow),
			new PropertyMetadata(string.Empty)
			);

		public NetworkConfigurationWindow()
			: base(null)
		{
			DataContext = this;
			InitializeComponent();
			ethernetIpAddress.LayoutUpdated += OnLayoutUpdated;
		}

		internal event EventHandler<ValidationErrorEventArgs> EthernetTextBoxValidationChanged;

		internal void ValidateEthernetTextBoxes()
		{
			ValidateTextBox(ethernetIpEntry);
			ValidateTextBox(ethernetSubnetEntry);
			ValidateTextBox(ethernetGatewayEntry);
			ValidateTextBox(ethernetDnsEntry);
		}

		private static void ValidateTextBox(TextBox textBox)
		{
			// Pushing the current text to its bound property makes the binding run its validation
			// rules.
			textBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
		}

		private static void AddValidationBinding(TextBox textBox, ValidationRule validationRule)
		{
			Binding binding = BindingOperations.GetBinding(textBox, TextBox.TextProperty);
			// Adds the rule to the Text binding already declared in the XAML, so each box passed
			// in needs one.
			binding.ValidationRules.Add(validationRule);
		}

		private void OnLayoutUpdated(object sender, EventArgs e)
		{
			AdornerLayer layer = AdornerLayer.GetAdornerLayer(ethernetIpAddress);
			if (layer != null)
			{
				// The following bindings will cause the TextBoxes to have red borders when their contents are invalid.
				// Setting the bindings requires that the AdornerLayer not be null.
				// For some reason, the AdornerLayer is not instantiated until the first time that the ethernetIpAddress TextBox's LayoutUpdated event is raised.
				ethernetIpAddress.LayoutUpdated -= OnLayoutUpdated;
				AddValidationBinding(ethernetIpEntry, IpAddressValidationRuleBase.CreateIpAddressValidationRule());
				AddValidationBinding(ethernetSubnetEntry, IpAddressValidationRuleBase.CreateSubnetValidationRule());
				AddValidationBinding(ethernetGatewayEntry, IpAddressValidationRuleBase.CreateGatewayValidationRule());
				AddValidationBinding(ethernetDnsEntry, IpAddressValidationRuleBase.CreateDnsValidationRule());
				// Validating right away marks boxes whose initial values already break the new
				// rules.
				ValidateEthernetTextBoxes();
			}
		}

		private void OnDismissButtonClicked(object sender, RoutedEventArgs e)
		{
			// Setting DialogResult closes a window opened with ShowDialog and makes that call
			// return true.
			DialogResult = true;
		}

		private void OpenInstallerPage(object sender, RequestNavigateEventArgs e)
		{
			// Opens the link target as a process; marking the event handled keeps the window from
			// navigating to it itself.
			CommandUtility.StartProcess(e.Uri.AbsoluteUri);
			e.Handled = true;
		}

		private void OnEthernetTextBoxValidationChanged(object sender, ValidationErrorEventArgs e)
		{
			// Raised only when there is a subscriber.
			if (EthernetTextBoxValidationChanged != null)
			{
				EthernetTextBoxValidationChanged(sender, e);
			}
		}
	}
}
