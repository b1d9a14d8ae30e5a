/*
 * Runs the modal network settings dialog, which has one tab per configuration strategy, wireless
 * first and then Ethernet. ShowDialog builds a new window, hides the tabs of unsupported
 * strategies, selects the first supported tab and wires the save and tab-change handlers through
 * an event command list. It then blocks until the window closes, tells each supported strategy the
 * dialog was dismissed, and drops the window and the list. While the dialog is open, strategies
 * call back through the controller interface to refresh the Apply button and the status line.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;
using NationalInstruments.SoftFrontPanel.Resources;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
	internal sealed class NetworkConfigurationController : INetworkConfigurationController, IEventRegistrar
	{
		private readonly Window ownerWindow;
		private NetworkConfigurationWindow window;
		private EventCommandList eventCommandList;
		/// <summary>
		/// Rebuilt on each ShowDialog call; it is filtered from configurationStrategies, so it
		/// keeps tab order.
		/// </summary>
		private IList<NetworkConfigurationStrategy> supportedStrategies;
		private readonly IList<NetworkConfigurationStrategy> configurationStrategies = new List<NetworkConfigurationStrategy>();

		public NetworkConfigurationController(IDevice device, Window window)
		{
			// Add strategies in order of tabs
			configurationStrategies.Add(new WirelessNetworkConfigurationStrategy(device, this));
			configurationStrategies.Add(new EthernetNetworkConfigurationStrategy(device, this));

			// When no strategy is supported the owner is not stored, so ownerWindow stays null.
			if (!IsSupported) return;
			ownerWindow = window;
		}

		public bool IsSupported
		{
			get
			{
				return configurationStrategies.Any(strategy => strategy.IsSupported);
			}
		}

		NetworkConfigurationWindow INetworkConfigurationController.Window
		{
			get { return window; }
		}

		private NetworkConfigurationStrategy StrategyForSelectedTab
		{
			get
			{
				// Reaches tab items through the strategies, so this only means something while a
				// window exists.
				return configurationStrategies.First(strategy => strategy.TabItem.IsSelected);
			}
		}

		void INetworkConfigurationController.UpdateApplyButton()
		{
			if (StrategyForSelectedTab.HasChanges)
			{
				EnableApplyButton();
			}
			else
			{
				DisableApplyButton();
			}
		}

		void INetworkConfigurationController.UpdateStatus(string message)
		{
			window.status.Text = message;
			// Null, empty or whitespace-only messages collapse the status line, so clearing the
			// text also hides it.
			window.status.Visibility = string.IsNullOrWhiteSpace(message) ? Visibility.Collapsed : Visibility.Visible;
		}

		public void ShowDialog()
		{
			// don't show the dialog if none of the strategies are valid
			if (!configurationStrategies.Any(strategy => strategy.IsValid)) return;

			window = new NetworkConfigurationWindow();
			supportedStrategies = configurationStrategies.Where(strategy => strategy.IsSupported).ToList();
			supportedStrategies.ForEach(supportedStrategy => supportedStrategy.PrepareForPresentation());
			configurationStrategies.Except(supportedStrategies).ForEach(unsupportedStrategy => unsupportedStrategy.TabItem.Visibility = Visibility.Collapsed);
			// With a single supported strategy its tab header is collapsed too; the next line
			// still selects it, so its page is what the dialog shows.
			if (supportedStrategies.Count == 1) supportedStrategies.First().TabItem.Visibility = Visibility.Collapsed;
			supportedStrategies.First().TabItem.IsSelected = true;

			window.Owner = ownerWindow;

			// Handlers need the new window's controls, so the list is built after the window
			// exists and before ShowDialog blocks.
			eventCommandList = new EventCommandList(true);
			InitializeAttributeHandlers(eventCommandList);
			window.saveButton.IsEnabled = false;
			window.ShowDialog();

			// Runs after the modal window closes, whichever button closed it.
			supportedStrategies.ForEach(strategy => strategy.HandleDialogDismissed());
			window = null;

			eventCommandList.Clear();
			eventCommandList = null;
		}

		void IEventRegistrar.RegisterEvents()
		{
			// Forwards to the list built by ShowDialog; outside an open dialog eventCommandList is
			// null.
			eventCommandList.RegisterEvents();
		}

		void IEventRegistrar.UnregisterEvents()
		{
			eventCommandList.UnregisterEvents();
		}

		private void InitializeAttributeHandlers(EventCommandList eventCommandList)
		{
			eventCommandList.Add(RegisterEventCommand.CreateClickEventCommand(window.saveButton, HandleClickSaveSettings));
			eventCommandList.Add(RegisterEventCommand.CreateSelectionChangedEventCommand(window.tabControl, HandleTabChanged));

			// Every strategy adds its handlers, including those whose tabs are hidden.
			configurationStrategies.ForEach(strategy => strategy.InitializeAttributeHandlers(eventCommandList));
		}

		private void HandleClickSaveSettings(object sender, RoutedEventArgs e)
		{
			// Apply is turned off before saving, so it stays off until a later UpdateApplyButton
			// call finds new changes.
			DisableApplyButton();
			StrategyForSelectedTab.HandleSaveSettings();
		}

		private void HandleTabChanged(object sender, RoutedEventArgs e)
		{
			((INetworkConfigurationController)this).UpdateApplyButton();
			StrategyForSelectedTab.HandleTabSelected();
		}

		private void DisableApplyButton()
		{
			window.saveButton.IsEnabled = false;
			window.closeButton.Content = Strings.Close;
		}

		private void EnableApplyButton()
		{
			window.saveButton.IsEnabled = true;
			window.closeButton.Content = Strings.Cancel;
		}
	}
}
