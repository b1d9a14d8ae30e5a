/*
 * Runs one modal dialog for exporting to, or importing from, configurations stored on the client
 * computer. ShowExportDialog and ShowImportDialog record the action, then ShowDialog builds a
 * fresh window, binds commands and events, fills the observable list from the storage information,
 * adapts the window to the action and blocks until it closes. Afterwards ResetComponents drops the
 * window, list contents and event registrations. While the dialog is open, most UI events lead to
 * SetControlsState, which recomputes button and radio enablement. The confirmed file name is
 * exposed through Path, and storage notifications rebuild the list or close the dialog.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    using Controls;
    using Model;

    internal sealed class ConfigurationStorageController : IConfigurationStorageController, IConfigurationStorageObserver
    {
        #region Constructors

        /// <summary>
        /// Registers this instance as the storage's observer so rename, delete and error
        /// notifications reach it. A null storage is tolerated here, and SetControlsState skips its
        /// work when storage is null.
        /// </summary>
        private ConfigurationStorageController(IConfigurationStorage configurationStorage, Func<string, StorageLocation, Uri> createUri)
        {
            this.configurationStorage = configurationStorage;
            this.createUri = createUri;

            if (this.configurationStorage != null)
            {
                this.configurationStorage.Observer = this;
            }
        }

        #endregion

        #region Nested Types

        private enum UserAction
        {
            ExportConfiguration,
            ImportConfiguration,
        }

        #endregion

        #region Properties

        /// <summary>
        /// Lowercased names without extension, compared with the lowercased new name so duplicates
        /// are found regardless of case; an existing "Setup" blocks a new "SETUP".
        /// </summary>
        private IEnumerable<string> ConfigurationNamesAlreadyUsed
        {
            get { return configurations.Select(configuration => configuration.Name.ToLower()); }
        }

        /// <summary>
        /// Always the client computer, the same location passed to createUri for deletes and
        /// renames.
        /// </summary>
        StorageLocation IConfigurationStorageController.Location
        {
            get { return StorageLocation.ClientComputer; }
        }

        /// <summary>
        /// Set only by HandleUserDefaultAction and not cleared by ResetComponents, so after a
        /// cancelled dialog it still holds an earlier choice, or null if none was ever confirmed.
        /// </summary>
        string IConfigurationStorageController.Path
        {
            get { return finalConfiguration; }
        }

        #endregion

        #region Public Methods

        public static IConfigurationStorageController Create(IConfigurationStorage configurationStorage, Func<string, StorageLocation, Uri> createUri)
        {
            return new ConfigurationStorageController(configurationStorage, createUri);
        }

        /// <summary>
        /// userAction must be set before ShowDialog because PrepareForUserAction reads it while the
        /// window is built.
        /// </summary>
        public bool? ShowExportDialog(Window owningWindow)
        {
            userAction = UserAction.ExportConfiguration;

            return ShowDialog(owningWindow);
        }

        public bool? ShowImportDialog(Window owningWindow)
        {
            userAction = UserAction.ImportConfiguration;

            return ShowDialog(owningWindow);
        }

        /// <summary>
        /// Rebuilds the list from the storage information so displayed names match what storage now
        /// holds.
        /// </summary>
        void IConfigurationStorageObserver.OnRenameConfiguration(IConfigurationStorage configurationStorage)
        {
            CreateDeviceConfigurationControlList();
        }

        void IConfigurationStorageObserver.OnDeleteConfiguration(IConfigurationStorage configurationStorage)
        {
            CreateDeviceConfigurationControlList();
        }

        /// <summary>
        /// Setting the result to false closes the open dialog, so ShowDialog returns false.
        /// </summary>
        void IConfigurationStorageObserver.OnError(IConfigurationStorage configurationStorage, string message)
        {
            SetDialogResult(false);
        }

        #endregion

        #region Non-public Methods

        /// <summary>
        /// window.ShowDialog blocks until DialogResult is set or the window closes, and
        /// ResetComponents must follow it so the next call starts from an empty list and no window.
        /// </summary>
        private bool? ShowDialog(Window owningWindow)
        {
            PrepareDialog(owningWindow);

            var dialogResult = window.ShowDialog();

            ResetComponents();

            return dialogResult;
        }

        /// <summary>
        /// The window must exist before handlers are registered and the list is filled.
        /// SetControlsState runs last because it reads the list count and the radio states that
        /// PrepareForUserAction sets.
        /// </summary>
        private void PrepareDialog(Window owningWindow)
        {
            InitializeComponents(owningWindow);
            InitializeEventHandlers(windowEventCommandList);
            CreateDeviceConfigurationControlList();

            PrepareForUserAction();
            SetControlsState();
        }

        /// <summary>
        /// A new window is created for each dialog. Its list box is bound to the shared
        /// configurations collection, so adding or removing items updates the UI directly.
        /// </summary>
        private void InitializeComponents(Window owningWindow)
        {
            window = new ConfigurationStorageWindow(configurationStorage)
            {
                Owner = owningWindow
            };

            window.CommandBindings.AddRange(CollectCommands());
            window.ConfigurationsListBox.ItemsSource = configurations;
        }

        /// <summary>
        /// Only the remove command is bound, with a can-execute handler that always allows it.
        /// </summary>
        private List<CommandBinding> CollectCommands()
        {
            var commandBinding = new List<CommandBinding>
            {
                new CommandBinding( SoftFrontPanelCommands.RemoveDeviceConfiguration,
                    OnRemoveDeviceConfigurationExecuted,
                    SoftFrontPanelCommands.CommandCanAlwaysExecute)
            };

            return commandBinding;
        }

        /// <summary>
        /// The command parameter is the list item to delete. After a Yes confirmation, the stored
        /// file is deleted only if its extension-bearing name is among the stored configurations.
        /// The item is then removed from the list in either case, and that removal raises
        /// CollectionChanged, which refreshes the control state.
        /// </summary>
        private void OnRemoveDeviceConfigurationExecuted(object sender, ExecutedRoutedEventArgs executedRoutedEventArgs)
        {
            var configurationStorageItem = (ConfigurationStorageItem)executedRoutedEventArgs.Parameter;
            var configurationName = configurationStorageItem.NameWithExtension;

            var shallDelete = SkinnedMessageBox.Show(
                window,
                string.Format(NationalInstruments.SoftFrontPanel.Resources.Strings.ConfirmDeleteConfigurationFormat, configurationName),
                NationalInstruments.SoftFrontPanel.Resources.Strings.ConfirmDeleteConfigurationCaption,
                MessageBoxButton.YesNo,
                true);

            if (shallDelete == MessageBoxResult.Yes)
            {
                if (configurationStorage.ConfigurationStorageInformation.StoredConfigurations.Contains(configurationName))
                {
                    var selectedConfigurationUri = createUri.Invoke(configurationName, StorageLocation.ClientComputer);
                    configurationStorage.DeleteConfiguration(selectedConfigurationUri);
                }

                configurations.Remove(configurationStorageItem);
            }
        }

        /// <summary>
        /// All registrations go into windowEventCommandList and are attached together by
        /// RegisterEvents. ResetComponents clears the list, so each dialog registers against its
        /// own new window.
        /// </summary>
        private void InitializeEventHandlers(EventCommandList windowEventCommandList)
        {
            windowEventCommandList.Add(RegisterEventCommand.CreateMouseUpEventCommand(window, OnMouseUp));

            // Button actions
            windowEventCommandList.Add(RegisterEventCommand.CreateClickEventCommand(window.cancelButton, OnCancelButtonClicked));

            // Configurations
            windowEventCommandList.Add(RegisterEventCommandInternal.CreateConfigurationChangedValidationEventCommand(window, OnConfigurationValidationChanged));
            windowEventCommandList.Add(RegisterEventCommandInternal.CreateConfigurationCreateOverwriteChangedEventCommand(window, OnConfigurationCreateOverwriteChanged));
            windowEventCommandList.Add(RegisterEventCommandInternal.CreateConfigurationRenameVisibilityChangedEventCommand(window, OnConfigurationRenameVisibilityChanged));
            windowEventCommandList.Add(RegisterEventCommandInternal.CreateConfigurationRenamedEventCommand(window, OnConfigurationStorageRenamed));
            windowEventCommandList.Add(RegisterEventCommandInternal.CreateConfigurationChosenEventCommand(window, OnConfigurationChosen));
            windowEventCommandList.Add(RegisterEventCommandInternal.CreateConfigurationRenameRejectedEventCommand(window, OnConfigurationRenameRejected));
            windowEventCommandList.Add(RegisterEventCommand.CreateSelectionChangedEventCommand(window.ConfigurationsListBox, OnConfigurationsListBoxSelectionChanged));
            windowEventCommandList.Add(RegisterEventCommand.CreateClickEventCommand(window.exportImportButton, OnExportImportButtonClicked));
            windowEventCommandList.Add(RegisterEventCommand.CreateTextChangedEventCommand(window.NewConfigurationTextBox, OnNewConfigurationTextBoxTextChanged));

            // Collections
            windowEventCommandList.Add(RegisterEventCommand.CreateCollectionChangedEventCommand<ConfigurationStorageItem>(configurations, OnConfigurationsChanged));

            windowEventCommandList.RegisterEvents();
        }

        /// <summary>
        /// This and the following handlers all re-evaluate enablement whenever validation, edit
        /// mode, text, selection or list contents change.
        /// </summary>
        private void OnConfigurationValidationChanged(object sender, EventArgs eventArgs)
        {
            SetControlsState();
        }
        private void OnConfigurationCreateOverwriteChanged(object sender, EventArgs eventArgs)
        {
            SetControlsState();
        }
        private void OnConfigurationRenameVisibilityChanged(object sender, EventArgs eventArgs)
        {
            SetControlsState();
        }
        /// <summary>
        /// Confirms as the export/import button does, but without marking a routed event as
        /// handled.
        /// </summary>
        private void OnConfigurationChosen(object sender, EventArgs eventArgs)
        {
            HandleUserDefaultAction();
        }
        private void OnNewConfigurationTextBoxTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs textChangedEventArgs)
        {
            SetControlsState();
        }
        private void OnConfigurationsChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            SetControlsState();
        }
        private void OnConfigurationsListBoxSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs selectionChangedEventArgs)
        {
            SetControlsState();
        }

        /// <summary>
        /// Discards the rejected inline edit by rebuilding every item from the storage information.
        /// </summary>
        private void OnConfigurationRenameRejected(object sender, EventArgs e)
        {
            CreateDeviceConfigurationControlList();
        }

        private void SetControlsState()
        {
            if ((window != null) && (configurationStorage != null))
            {
                // In new-configuration mode, the button is enabled only when the name is
                // non-blank, not already used, and the text box reports no validation errors.
                if (window.NewConfigurationRadio.IsChecked.Value)
                {
                    var newConfigurationName = window.NewConfigurationTextBox.Text.ToLower();
                    // Blank or whitespace-only text counts as already existing, so typing "  "
                    // keeps the button disabled.
                    var nameAlreadyExists = string.IsNullOrWhiteSpace(newConfigurationName) || ConfigurationNamesAlreadyUsed.Contains(newConfigurationName.ToLower());
                    var hasErrors = (bool)window.NewConfigurationTextBox.GetValue(System.Windows.Controls.Validation.HasErrorProperty);

                    window.exportImportButton.IsEnabled = !hasErrors && !nameAlreadyExists;
                }
                else
                {
                    // In existing mode, the button is enabled only when an item is selected and
                    // its inline name editor is hidden, so the dialog cannot be confirmed in the
                    // middle of a rename.
                    var hasItemSelected = window.ConfigurationsListBox.SelectedIndex != -1;
                    var anyItemBeingEdited = false;
                    if (hasItemSelected)
                    {
                        // Walks from the selected item's container to the first ContentPresenter
                        // beneath it, then looks up NameEditTextBox in that presenter's template.
                        // Editing is detected by the text box's visibility.
                        var listBoxItem = (System.Windows.Controls.ListBoxItem)window.ConfigurationsListBox.ItemContainerGenerator.ContainerFromItem(window.ConfigurationsListBox.SelectedItem);

                        var contentPresenter = FindVisualChild<System.Windows.Controls.ContentPresenter>(listBoxItem);
                        var contentTemplate = contentPresenter.ContentTemplate;
                        var nameEditTextBox = (System.Windows.Controls.TextBox)contentTemplate.FindName("NameEditTextBox", contentPresenter);
                        var isEditing = nameEditTextBox.Visibility == Visibility.Visible;

                        if (isEditing)
                        {
                            anyItemBeingEdited = true;
                        }
                    }

                    window.exportImportButton.IsEnabled = hasItemSelected && !anyItemBeingEdited;
                }

                // Free slots are capacity minus the items now listed; a capacity of 5 with 3 items
                // gives 2, and the result is cast to int for the window.
                var availableIndex = configurationStorage.ConfigurationStorageInformation.Capacity - configurations.Count;
                window.AvailableItems = (int)availableIndex;

                // With no free slot, creating a new configuration is impossible, so existing mode
                // is forced.
                if (availableIndex == 0)
                {
                    window.NewConfigurationRadio.IsEnabled = false;
                    window.ExistingConfigurationRadio.IsEnabled = true;
                    window.ExistingConfigurationRadio.IsChecked = true;
                }
                else
                {
                    // This checks the stored count, not the list count. With nothing stored there
                    // is nothing to pick, so new mode is forced.
                    if (configurationStorage.ConfigurationStorageInformation.Count == 0)
                    {
                        window.NewConfigurationRadio.IsChecked = true;
                        window.NewConfigurationRadio.IsEnabled = true;
                        window.ExistingConfigurationRadio.IsEnabled = false;
                    }
                    else
                    {
                        window.NewConfigurationRadio.IsEnabled = true;
                        window.ExistingConfigurationRadio.IsEnabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first search that returns the first descendant of the requested type or null. Each
        /// child is tested first, then searched recursively, before moving on to its next sibling.
        /// </summary>
        private ChildItem FindVisualChild<ChildItem>(DependencyObject obj) where ChildItem : DependencyObject
        {
            for (var index = 0; index < System.Windows.Media.VisualTreeHelper.GetChildrenCount(obj); index++)
            {
                var child = System.Windows.Media.VisualTreeHelper.GetChild(obj, index);

                if ((child != null) && (child is ChildItem))
                {
                    return (ChildItem)child;
                }
                else
                {
                    var childItem = FindVisualChild<ChildItem>(child);

                    if (childItem != null)
                    {
                        return childItem;
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// The sender is expected to be the renamed list item itself.
        /// </summary>
        private void OnConfigurationStorageRenamed(object sender, EventArgs eventArgs)
        {
            RenameConfiguration(sender as ConfigurationStorageItem);
        }

        private void PrepareForUserAction()
        {
            switch (userAction)
            {
                // Import hides ImportSection, forces existing mode and sets a Tag of Collapsed on
                // the list box. Height clamps the stored count to 3..10 rows of 28 plus 130: 0
                // stored gives 3*28+130=214, and 15 stored gives 10*28+130=410.
                case UserAction.ImportConfiguration:
                {
                    window.ImportSection.Visibility = Visibility.Collapsed;
                    window.Title = NationalInstruments.SoftFrontPanel.Resources.Strings.Import;
                    window.ConfigurationsListBox.IsEnabled = true;
                    window.ExistingConfigurationRadio.IsChecked = true;
                    window.Height = Math.Max(Math.Min(configurationStorage.ConfigurationStorageInformation.Count, 10), 3) * 28 + 130;
                    window.exportImportButton.Content = NationalInstruments.SoftFrontPanel.Resources.Strings.Import;
                    window.ConfigurationsListBox.Tag = Visibility.Collapsed;
                    break;
                }
                // Export only changes the caption and button text and sets Tag to Visible; radios
                // and height are left to the window and SetControlsState.
                case UserAction.ExportConfiguration:
                {
                    window.Title = NationalInstruments.SoftFrontPanel.Resources.Strings.Export;
                    window.exportImportButton.Content = NationalInstruments.SoftFrontPanel.Resources.Strings.Export;
                    window.ConfigurationsListBox.Tag = Visibility.Visible;
                    break;
                }
            }
        }

        /// <summary>
        /// MaximumItems and AvailableItems both start at capacity, and SetControlsState later
        /// recomputes AvailableItems from the list count. The list is cleared and refilled in
        /// stored order, one item per stored name. Once handlers are attached, each clear or add
        /// raises CollectionChanged.
        /// </summary>
        private void CreateDeviceConfigurationControlList()
        {
            window.MaximumItems = (int)configurationStorage.ConfigurationStorageInformation.Capacity;
            window.AvailableItems = (int)configurationStorage.ConfigurationStorageInformation.Capacity;

            configurations.Clear();

            for (var configurationIndex = 0; configurationIndex < configurationStorage.ConfigurationStorageInformation.Count; configurationIndex++)
            {
                var configurationName = configurationStorage.ConfigurationStorageInformation.StoredConfigurations[configurationIndex];

                var configuration = new ConfigurationStorageItem(configurationName, configurationStorage.ConfigurationStorageInformation.Capacity);

                configurations.Add(configuration);
            }
        }

        /// <summary>
        /// window is set to null before the list is cleared. If the collection handler is still
        /// attached, the resulting CollectionChanged reaches SetControlsState, which does nothing
        /// while window is null.
        /// </summary>
        private void ResetComponents()
        {
            window.CommandBindings.Clear();
            window = null;
            configurations.Clear();
            windowEventCommandList.Clear();
        }

        /// <summary>
        /// A mouse-up anywhere in the window moves focus to the confirm button.
        /// </summary>
        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            FocusOnConfirmButton();
        }

        private void FocusOnConfirmButton()
        {
            window.exportImportButton.Focus();
        }

        /// <summary>
        /// Renames in storage only when Name differs from OldName, building URIs for both
        /// extension-bearing names. For example, old "A" and new "B" rename A plus extension to B
        /// plus extension. OldName is then updated, so a repeated event without a change does
        /// nothing.
        /// </summary>
        private void RenameConfiguration(ConfigurationStorageItem configurationStorageItem)
        {
            if (configurationStorageItem.NameWithExtension != configurationStorageItem.OldNameWithExtension)
            {
                var configurationToRenameUri = createUri.Invoke(configurationStorageItem.OldNameWithExtension, StorageLocation.ClientComputer);
                var configurationFinalUri = createUri.Invoke(configurationStorageItem.NameWithExtension, StorageLocation.ClientComputer);

                configurationStorage.RenameConfiguration(configurationToRenameUri, configurationFinalUri);
                configurationStorageItem.OldName = configurationStorageItem.Name;
            }
        }

        private void OnExportImportButtonClicked(object sender, RoutedEventArgs args)
        {
            HandleUserDefaultAction(args);
        }

        private void OnCancelButtonClicked(object sender, RoutedEventArgs args)
        {
            HandleUserCancelAction(args);
        }

        /// <summary>
        /// Marking the event handled stops it from routing further up the element tree.
        /// </summary>
        private void HandleUserDefaultAction(RoutedEventArgs args)
        {
            args.Handled = true;
            HandleUserDefaultAction();
        }

        /// <summary>
        /// In new mode the trimmed text gets the data-format extension, so " Bench " becomes
        /// "Bench" plus the extension. In existing mode the selected item's extension-bearing name
        /// is used. Setting the result to true then closes the dialog.
        /// </summary>
        private void HandleUserDefaultAction()
        {
            if (window.NewConfigurationRadio.IsChecked.Value)
            {
                finalConfiguration = window.NewConfigurationTextBox.Text.Trim() + FileUtility.ExtensionForDataFormat[DataFormat.TextualOrganization];
            }
            else
            {
                finalConfiguration = ((ConfigurationStorageItem)window.ConfigurationsListBox.SelectedItem).NameWithExtension;
            }

            SetDialogResult(true);
        }

        private void HandleUserCancelAction(RoutedEventArgs args)
        {
            args.Handled = true;
            SetDialogResult(false);
        }

        /// <summary>
        /// Setting DialogResult on a window shown with ShowDialog closes it, and that value becomes
        /// ShowDialog's return value.
        /// </summary>
        private void SetDialogResult(bool dialogResult)
        {
            window.DialogResult = dialogResult;
        }

        #endregion

        #region Fields

        private readonly IConfigurationStorage configurationStorage;
        private readonly Func<string, StorageLocation, Uri> createUri;
        /// <summary>
        /// Non-null only between InitializeComponents and ResetComponents, that is, while a dialog
        /// is prepared or shown.
        /// </summary>
        private ConfigurationStorageWindow window;
        private string finalConfiguration;
        private UserAction userAction;

        /// <summary>
        /// Shared by every dialog shown by this controller; it is the list box's items source and
        /// is emptied after each dialog.
        /// </summary>
        private ObservableCollection<ConfigurationStorageItem> configurations = new ObservableCollection<ConfigurationStorageItem>();
        private readonly EventCommandList windowEventCommandList = new EventCommandList(false);

        #endregion
    }

    /// <summary>
    /// Raises PropertyChanged using the member name taken from a lambda, so () =&gt; Name yields
    /// "Name". It returns early when there are no subscribers. The lambda body must be a direct
    /// member access for the name lookup to work.
    /// </summary>
    internal abstract class NotifyPropertyChangedBase : System.ComponentModel.INotifyPropertyChanged
    {
        #region Events
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Methods
        public void NotifyPropertyChanged<TPropertyType>(System.Linq.Expressions.Expression<Func<TPropertyType>> expression)
        {
            if (PropertyChanged == null)
            {
                return;
            }

            var property = expression.Body as System.Linq.Expressions.MemberExpression;
            var propertyName = property.Member.Name;
            var args = new System.ComponentModel.PropertyChangedEventArgs(propertyName);
            PropertyChanged(this, args);
        }
        #endregion
    }
}
